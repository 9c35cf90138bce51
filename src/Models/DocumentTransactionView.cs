/*
 * Holds the data behind IDocumentTransactionView. It has no behaviour of its own: every member is
 * an auto-property that its users fill and read.
 */
using System;
using Dallanix.Logic.Interfaces;

namespace Dallanix.Logic.Models
{
    /// <summary>
    /// One money movement of a document as the cheque book list shows it: the amounts of the
    /// payment and the bank account and cheque it went through.
    /// </summary>
    public class DocumentTransactionView : IDocumentTransactionView
    {
        public long Id { get; set; }
        public DateTime CreatedAt { get; set; }
        public long RootDocumentId { get; set; }
        /// <summary>
        /// Read together with ReferenceType. For ReferenceType.Cheque,
        /// ReferenceConverter.FromCheque returns the cheque id unchanged, so the two are equal.
        /// </summary>
        public long ReferenceId { get; set; }
        public string ReferenceDocumentNo { get; set; }
        public ReferenceType ReferenceType { get; set; }
        public decimal? ReferenceAmount { get; set; }
        public decimal? BankFeeAmount { get; set; }
        public decimal? VatAmount { get; set; }
        public decimal? WhtAmount { get; set; }
        public decimal? Adjustments { get; set; }
        public decimal? OverpaidAmount { get; set; }
        public decimal? PaymentAmount { get; set; }
        public decimal? DepositAmount { get; set; }
        public decimal? WithdrawalAmount { get; set; }
        public decimal? GoodsBillAmount { get; set; }
        public decimal? EPaymentFee { get; set; }
        public DateTime DocumentDate { get; set; }
        /// <summary>
        /// This is an int, not the EvenType enum, so a value such as EvenType.WithdrawOut must be
        /// cast when it is stored or compared.
        /// </summary>
        public int EvenType { get; set; }
        public string AccountCode { get; set; }
        public string AccountName { get; set; }
        /// <summary>
        /// Nullable, like ChequePaymentChartOfAccount.Cycle.
        /// </summary>
        public AccountCycle? AccountCycle { get; set; }
        public int? BankId { get; set; }
        public long? BankAccountId { get; set; }
        public string BankAccountNumber { get; set; }
        public string BankAccountName { get; set; }
        public string ChequeNo { get; set; }
        public DateTime? ChequeDate { get; set; }
        public decimal? OutstandingAmount { get; set; }
        public string DocumentStatus { get; set; }
        public DateTime? DueDate { get; set; }
    }
}
