using System;

namespace Dallanix.Logic.Models
{
    /// <summary>
    /// A document paid by cheque, with the cheque account it was paid from.
    /// </summary>
    public class ChequePayment
    {
        public long NumericalId { get; set; }
        public string DocumentSerial { get; set; }
        public long ChequeId { get; set; }
        public long VendorId { get; set; }
        public DateTime DocumentDate { get; set; }
        public DateTime? DueDate { get; set; }
        public decimal Amount { get; set; }
        public decimal? BankFeeAmount { get; set; }
        public decimal? VatAmount { get; set; }
        public decimal WhtAmount { get; set; }
        public decimal OutstandingAmount { get; set; }
        public ChequePaymentBankAccount BankAccount { get; set; }
        public int? BankId { get; set; }
        public long? BankAccountId { get; set; }
        public string ChequeNo { get; set; }
        public DateTime? ChequeDate { get; set; }
        public DateTime CreatedAt { get; set; }
        public int Status { get; set; }
    }

    /// <summary>
    /// The bank account behind a cheque account.
    /// </summary>
    public class ChequePaymentBankAccount
    {
        public string Number { get; set; }
        public string Name { get; set; }
        public ChequePaymentChartOfAccount ChartOfAccount { get; set; }
    }

    /// <summary>
    /// The chart-of-accounts node of a cheque account.
    /// </summary>
    public class ChequePaymentChartOfAccount
    {
        public string AccountCode { get; set; }
        public string Name { get; set; }
        public AccountCycle? Cycle { get; set; }
    }
}
