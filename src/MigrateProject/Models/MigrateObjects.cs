/*
 * Maps chart-of-account system codes to account ids held in a COA list, including picking the
 * account for a payment method.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dallanix.Logic.MigrateProject.Models
{
    public class COA
    {
        public long Id { get; set; }
        public ChartOfAccountId SystemCode { get; set; }
    }

    public static class COAExtension
    {
        /// <summary>
        /// Returns the id of the first entry with that code, or 0 when none matches.
        /// </summary>
        public static long GetId(this List<COA> list, ChartOfAccountId @enum) => list
            .Where(c => c.SystemCode == @enum)
            .Select(s => s.Id)
            .FirstOrDefault();

        /// <summary>
        /// Methods not listed fall back to Cash. For cheques and cards, only
        /// FinancialActions.Purchase picks the paying account and any other action picks the
        /// receiving one; for example, Cheque with Purchase gives PaymentCheque.
        /// </summary>
        public static long GetIdByPaymentMethod(this List<COA> list, PaymentMethod paymentMethod, FinancialActions financialActions)
        {
            var systemCode = ChartOfAccountId.Cash;
            switch (paymentMethod)
            {
                case PaymentMethod.Cash:
                    systemCode = ChartOfAccountId.Cash;
                    break;
                case PaymentMethod.Other:
                    systemCode = ChartOfAccountId.OtherPayment;
                    break;
                case PaymentMethod.Cheque:
                    systemCode = financialActions == FinancialActions.Purchase ? ChartOfAccountId.PaymentCheque : ChartOfAccountId.ReceiveCheque;
                    break;
                case PaymentMethod.CreditCard:
                    systemCode = financialActions == FinancialActions.Purchase ? ChartOfAccountId.CreditCardPayment : ChartOfAccountId.CreditCardReceive;
                    break;
            }
            return GetId(list, systemCode);
        }
    }
}
