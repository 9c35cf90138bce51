/*
 * Holds the shapes used for monthly chart data. The nested form lists years, each with per-month
 * items carrying an amount and VAT. The flat form is one row per month, with one decimal for each
 * document kind and measure. The chart logic builds the nested form from document lists and writes
 * values into flat rows located by Year and Month.
 */
using System.Collections.Generic;

namespace Dallanix.Logic.Logics.Charts
{
    #region MonthlyViewModel
    public class MonthlyItemViewModel
    {
        /// <summary>
        /// Holds the month number, taken from PublishedOn.Month by the chart logic, so it ranges
        /// from 1 to 12 and also serves as the grouping and sort key.
        /// </summary>
        public int Name { get; set; }
        public decimal Value { get; set; }
        public decimal Vat { get; set; }
    }
    public class MonthlyViewModel
    {
        public int Year { set; get; }
        /// <summary>
        /// Contains one entry per month that had matching documents, sorted by month number; months
        /// without documents are not filled in with zeros.
        /// </summary>
        public List<MonthlyItemViewModel> Months { get; set; }
    }
    public class DocumentTotalMonthlyModel
    {
        public int Year { get; set; }
        public int Month { get; set; }

        public decimal TotalBillingNote { get; set; }
        public decimal TotalInvoice { get; set; }
        /// <summary>
        /// For months present in the void-invoice results, ManageMigrateMonthly replaces this value
        /// instead of adding to it.
        /// </summary>
        public decimal CollectedInvoice { get; set; }
        public decimal TotalCashInvoice { get; set; }
        public decimal CollectedCashInvoice { get; set; }

        public decimal TotalReceipt { get; set; }
        public decimal CollectedReceipt { get; set; }

        public decimal TotalExpense { get; set; }
        public decimal CollectedExpense { get; set; }

        public decimal CollectedPurchaseOrder { get; set; }
        public decimal CollectedPushPayPurchaseOrder { get; set; }

        public decimal TotalPurchase { get; set; }
        public decimal CollectedPurchase { get; set; }

        public decimal CollectedPushPayPurchase { get; set; }

        public decimal TotalWithholdingTax { get; set; }

        public decimal TotalCreditNote { get; set; }

        public decimal TotalDebitNote { get; set; }
        public decimal CollectedDebitNote { get; set; }

        public decimal CollectedCreditNote { get; set; }

        public decimal TotalExpensesPayroll { get; set; }
        public decimal CollectedExpensesPayroll { get; set; }
        public decimal TotalIncomesPayroll { get; set; }

        public decimal VatBillingNote { get; set; }
        public decimal VatInvoice { get; set; }
        public decimal VatCashInvoice { get; set; }
        public decimal VatPurchase { get; set; }
        public decimal VatExpense { get; set; }
        public decimal VatCreditNote { get; set; }
        public decimal VatDebitNote { get; set; }
        public decimal VatReceipt { get; set; }

        /// <summary>
        /// Decimal properties already default to zero. The explicit assignments therefore leave
        /// these properties with the same value as the ones not listed, such as TotalBillingNote or
        /// the VAT fields.
        /// </summary>
        public DocumentTotalMonthlyModel(int Year,int Month)
        {
            this.Year = Year;
            this.Month = Month;
            this.TotalInvoice = decimal.Zero;
            this.CollectedInvoice = decimal.Zero;
            this.CollectedPurchaseOrder = decimal.Zero;
            this.CollectedPushPayPurchaseOrder = decimal.Zero;
            this.TotalPurchase = decimal.Zero;
            this.CollectedPushPayPurchase = decimal.Zero;
            this.TotalExpense = decimal.Zero;
            this.TotalWithholdingTax = decimal.Zero;
            this.TotalCreditNote = decimal.Zero;
            this.TotalDebitNote = decimal.Zero;
            this.CollectedReceipt = decimal.Zero;
            this.CollectedDebitNote = decimal.Zero;
            this.CollectedCreditNote = decimal.Zero;
            this.TotalExpensesPayroll = decimal.Zero;
            this.TotalIncomesPayroll = decimal.Zero;
        }
    }
    #endregion
}
