/*
 * Shows the pattern each document kind follows for numbering its serials. Each kind has a prefix,
 * a starting number, an optional starting month and year, and for most kinds the time its running
 * number was last changed. The voucher kinds at the end carry only a prefix. Two RunningNumberType
 * values and flags for printing and for features sit below.
 */
using System;

namespace Dallanix.Data
{
    /// <summary>
    /// The document settings of one company (titles, serial prefixes and starting numbers, print options).
    /// One row per company, keyed by CompanyId.
    /// </summary>
    public partial class CompanyPreferences
    {
        public long CompanyId { get; set; }

        public string QuotationTitleEN { get; set; }
        public string QuotationTitleTH { get; set; }
        public string BillingNoteTitleEN { get; set; }
        public string BillingNoteTitleTH { get; set; }
        public string InvoiceTitleEN { get; set; }
        public string InvoiceTitleTH { get; set; }
        public string ReceiptTitleEN { get; set; }
        public string ReceiptTitleTH { get; set; }
        public string PurchaseOrderTitleEN { get; set; }
        public string PurchaseOrderTitleTH { get; set; }
        public string CreditNoteTitleEN { get; set; }
        public string CreditNoteTitleTH { get; set; }
        public string DebitNoteTitleEN { get; set; }
        public string DebitNoteTitleTH { get; set; }

        public string QuotationPrefix { get; set; }
        /// <summary>
        /// An int, so it reads 0 when never set. The month and year beside it are nullable and stay
        /// null until set.
        /// </summary>
        public int QuotationStartingNumber { get; set; }
        public int? QuotationStartingMonth { get; set; }
        public int? QuotationStartingYear { get; set; }
        /// <summary>
        /// Nullable, so this stays null for a document kind whose running number has never been
        /// changed.
        /// </summary>
        public DateTime? QuotationRunningNumberModifiedOn { get; set; }

        public string BillingNotePrefix { get; set; }
        public int BillingNoteStartingNumber { get; set; }
        public int? BillingNoteStartingMonth { get; set; }
        public int? BillingNoteStartingYear { get; set; }
        public DateTime? BillingNoteRunningNumberModifiedOn { get; set; }

        public string InvoicePrefix { get; set; }
        public int InvoiceStartingNumber { get; set; }
        public int? InvoiceStartingMonth { get; set; }
        public int? InvoiceStartingYear { get; set; }
        public DateTime? InvoiceRunningNumberModifiedOn { get; set; }

        public string ReceiptPrefix { get; set; }
        public int ReceiptStartingNumber { get; set; }
        public int? ReceiptStartingMonth { get; set; }
        public int? ReceiptStartingYear { get; set; }
        public DateTime? ReceiptRunningNumberModifiedOn { get; set; }

        public string PurchaseOrderPrefix { get; set; }
        public int PurchaseOrderStartingNumber { get; set; }
        public int? PurchaseOrderStartingMonth { get; set; }
        public int? PurchaseOrderStartingYear { get; set; }
        public DateTime? PurchaseOrderRunningNumberModifiedOn { get; set; }

        /// <summary>
        /// Purchase has its own prefix and numbering, apart from the PurchaseOrder fields above.
        /// </summary>
        public string PurchasePrefix { get; set; }
        public int PurchaseStartingNumber { get; set; }
        public int? PurchaseStartingMonth { get; set; }
        public int? PurchaseStartingYear { get; set; }
        public DateTime? PurchaseRunningNumberModifiedOn { get; set; }

        public string CashInvoicePrefix { get; set; }
        public int CashInvoiceStartingNumber { get; set; }
        public int? CashInvoiceStartingMonth { get; set; }
        public int? CashInvoiceStartingYear { get; set; }
        public DateTime? CashInvoiceRunningNumberModifiedOn { get; set; }

        public string CreditNotePrefix { get; set; }
        public int CreditNoteStartingNumber { get; set; }
        public int? CreditNoteStartingMonth { get; set; }
        public int? CreditNoteStartingYear { get; set; }
        public DateTime? CreditNoteRunningNumberModifiedOn { get; set; }

        public string DebitNotePrefix { get; set; }
        public int DebitNoteStartingNumber { get; set; }
        public int? DebitNoteStartingMonth { get; set; }
        public int? DebitNoteStartingYear { get; set; }
        public DateTime? DebitNoteRunningNumberModifiedOn { get; set; }

        public string ReceivableInvoicePrefix { get; set; }
        public int ReceivableInvoiceStartingNumber { get; set; }
        public int? ReceivableInvoiceStartingMonth { get; set; }
        public int? ReceivableInvoiceStartingYear { get; set; }
        public DateTime? ReceivableInvoiceRunningNumberModifiedOn { get; set; }

        /// <summary>
        /// Expense and WithHoldingTax have no RunningNumberModifiedOn field, unlike the kinds above
        /// them.
        /// </summary>
        public string ExpensePrefix { get; set; }
        public int ExpenseStartingNumber { get; set; }
        public int? ExpenseStartingMonth { get; set; }
        public int? ExpenseStartingYear { get; set; }

        public string WithHoldingTaxPrefix { get; set; }
        public int WithHoldingTaxStartingNumber { get; set; }
        public int? WithHoldingTaxStartingMonth { get; set; }
        public int? WithHoldingTaxStartingYear { get; set; }

        /// <summary>
        /// The six voucher and conversion-balance kinds hold only a prefix here. They have no
        /// starting number, month or year.
        /// </summary>
        public string JournalVoucherPrefix { get; set; }
        public string SalesVoucherPrefix { get; set; }
        public string PurchaseVoucherPrefix { get; set; }
        public string ReceivedVoucherPrefix { get; set; }
        public string PaymentVoucherPrefix { get; set; }
        public string ConversionBalancePrefix { get; set; }

        /// <summary>
        /// Two separate settings: RunningNumberType applies to the documents and
        /// GeneralLedgerRunningNumberType to the general ledger numbering.
        /// </summary>
        public RunningNumberType RunningNumberType { get; set; }
        public RunningNumberType GeneralLedgerRunningNumberType { get; set; }
        /// <summary>
        /// A bool, so it is false on a row that has never had it set.
        /// </summary>
        public bool SettingsInitiated { get; set; }
        /// <summary>
        /// Nullable, so it is null until a value is written.
        /// </summary>
        public DateTime? RunningNumberSettingsModifiedOn { get; set; }

        public bool ShowWithHolding { get; set; }
        public bool PrintColor { get; set; }
        public bool PrintOneInvoice { get; set; }
        public bool UsePartialReceipt { get; set; }
        /// <summary>
        /// UseCashInvoice and UseShortCashInvoice are separate flags; each one can be on while the
        /// other is off.
        /// </summary>
        public bool UseCashInvoice { get; set; }
        public bool UseShortCashInvoice { get; set; }
        public bool UseBillingNoteAccountingRule { get; set; }

        public DocumentTemplates DocumentTemplates { get; set; }
        public string RubberStampUrl { get; set; }
        public string EmailMessageTemplate { get; set; }
        /// <summary>
        /// DefaultRemarks and Remarks are two separate text fields.
        /// </summary>
        public string DefaultRemarks { get; set; }
        public string Remarks { get; set; }
    }
}
