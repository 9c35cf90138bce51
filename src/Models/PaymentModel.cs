using Dallanix.Data;
using System;

namespace Dallanix.Logic.Models
{
    /// <summary>
    /// Raw input For Payment.
    /// </summary>
    public class PaymentModel
    {
        /// <summary>
        /// local text.
        /// </summary>
        public string CashRemarks { get; set; }
        /// <summary>
        /// This is a double while the other amounts here are decimal. Converting between them can
        /// lose exact decimal digits.
        /// </summary>
        public double ExcludeVat { get; set; }
        /// <summary>
        /// legacy no longer in used.
        /// </summary>
        public int CashTax { get; set; }
        /// <summary>
        /// credit cart bank account number.
        /// </summary>
        public string CreditCardNumber { get; set; }
        /// <summary>
        /// current company Vat rate.
        /// </summary>
        public int CompanyVatRate { get; set; }
        /// <summary>
        /// total price of full amount.
        /// </summary>
        public decimal Net { get; set; }
        /// <summary>
        /// bank account number.
        /// </summary>
        public string BankAccountNumber { get; set; }
        /// <summary>
        /// bank account id.
        /// </summary>
        public long? BankAccountId { get; set; }
        /// <summary>
        /// Payment Method enum.0 = Not choosen , 1 = Transfer , 2 = Creit Card , 4 = cheque , 8 = O , 16 = Cash , 32 = Withheld , 64 = Deduction , 128 = Other
        /// </summary>
        public PaymentMethod PaymentMethod { get; set; }
        /// <summary>
        /// Current Date.
        /// </summary>
        public DateTime DateNow { get; set; }
        /// <summary>
        /// Amount Collected.
        /// </summary>
        public decimal AmountCollected { get; set; }
        /// <summary>
        /// Amount WithHeld.
        /// </summary>
        public decimal AmountWithheld { get; set; }
        /// <summary>
        /// WithholdingTax
        /// </summary>
        public decimal? WithholdingTax { get; set; }
        /// <summary>
        /// Remarks.
        /// </summary>
        public string Remarks { get; set; }
        /// <summary>
        /// Transfer Bank Accout Id.local sql id.
        /// </summary>
        public int? TransferBankAccountId { get; set; }
        /// <summary>
        /// Select Bank Credit Id.
        /// </summary>
        public int? BankAccountCreditCardId { get; set; }
        /// <summary>
        /// Charge.
        /// </summary>
        public decimal Charge { get; set; }
        /// <summary>
        /// Cheque Date.
        /// </summary>
        public DateTime? ChequeDate { get; set; }
        /// <summary>
        /// Cheque Number.
        /// </summary>
        public string ChequeNumber { get; set; }
        /// <summary>
        /// New Cheque Bank Account to be created.
        /// </summary>
        public string ChequeBankAccountId { get; set; }
        /// <summary>
        /// New Credit Card Bank Account to be created.
        /// </summary>
        public string CreditCardBankAccountId { get; set; }
        /// <summary>
        /// Selected Current Remaining Collected .eg , 20 percent.
        /// </summary>
        public decimal? RemainingCollected { get; set; }
        /// <summary>
        /// Remaining Collected Value Enum represents percent or Absolute Value.Percent = 1 , Absolute = 2 , Unspecified = 0
        /// </summary>
        public RemainingCollectedType? RemainingCollectedType { get; set; }
        /// <summary>
        /// Value of Deduction.
        /// </summary>
        public decimal? DeductionAmount { get; set; }
        /// <summary>
        /// Deduction Prepaid or A/P. CashOnAccount = 0 , AccountAgainstInvoice = 1 , PrepaidExpense = 2 , AuntitionFee = 3
        /// </summary>
        public DeductionType? PaymentDeductionType { get; set; }
        /// <summary>
        /// Petty cash name.
        /// </summary>
        public string PettyCashName { get; set; }
        /// <summary>
        /// selected Petty Cash Id.
        /// </summary>
        public long? PettyCashId { get; set; }


        /// <summary>
        /// Selected Cheque Channel Id.
        /// </summary>
        public long? ChequeId { get; set; }

        /// <summary>
        /// Selected Credit Card Related Bank Account Id.
        /// </summary>
        public long? CreditCardId { get; set; }


        /// <summary>
        /// Selected Other Channel ID.id=0(cash) 1-10 channel. >= 1000000 bank id.1000000-4000000 petty id
        /// </summary>
        public long? OtherChannelId { get; set; }
    }
}
