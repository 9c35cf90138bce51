/*
 * One saved batch tax filing, together with its ticked buy and sell items. It holds the buy and
 * sell totals and VAT totals, the brought-forward amount and the resulting value. It also carries
 * status, payment, deduction and channel details (bank account, cheque or petty cash). A second
 * group of payment fields has internal setters.
 */
using Dallanix.Logic.Interfaces;
using System;
using System.Collections.Generic;

namespace Dallanix.Logic.Models
{
    /// <summary>
    /// Most payment fields here are nullable, so an unpaid filing can leave them empty.
    /// </summary>
    public class BatchTaxFilingResult
    {
        public long Id { get; set; }
        public long CompanyId { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime ModifiedOn { get; set; }
        public long CreatedBy { get; set; }
        public DateTime ClaimDate { get; set; }
        public decimal TotalBuyValue { get; set; }
        public decimal TotalBuyVatValue { get; set; }
        public decimal TotalSellValue { get; set; }
        public decimal TotalSellVatValue { get; set; }
        public decimal BroughtForward { get; set; }
        public decimal Value { get; set; }
        public BatchTaxFilingStatus Status { get; set; }
        public DateTime? DatePayment { get; set; }
        public decimal? Charge { get; set; }
        public decimal? Collected { get; set; }
        public decimal? Tax { get; set; }
        public string Remarks { get; set; }
        public bool AllowDelete { get; set; }
        public int No { get; set; }
        public decimal PaymentWithHeld { get; set; }
        /// <summary>
        /// RemainingCollected pairs with RemainingCollectedType, and DeductionAmount pairs with
        /// PaymentDeductionType.
        /// </summary>
        public decimal? RemainingCollected { get; set; }
        public RemainingCollectedType? RemainingCollectedType { get; set; }
        public decimal? DeductionAmount { get; set; }
        public DeductionType? PaymentDeductionType { get; set; }
        public long? BankAccountId { get; set; }
        public string CheckNumber { get; set; }
        public string CheckBankId { get; set; }
        public string TransferBankId { get; set; }
        public string BankAccountNumber { get; set; }
        public DateTime? CheckDatePaid { get; set; }
        public PaymentMethod? MethodPayment { get; set; }
        public List<BatchTaxFilingItem> BuyItems { get; set; }
        public List<BatchTaxFilingItem> SellItems { get; set; }
        /// <summary>
        /// These setters are internal, so only code in this assembly can assign them; to outside
        /// callers they are read-only.
        /// </summary>
        public DateTime PaymentDate { get; internal set; }
        public PaymentMethod PaymentMethod { get; internal set; }
        public string ChequeNumber { get; internal set; }
        public string PaymentRemarks { get; internal set; }
        public string PaymentChannel { get; internal set; }
        public string BankName { get; internal set; }
        public int BankAccountType { get; internal set; }
        public string PettyCashName { get; set; }
        public long? PettyCashId { get; set; }

    }

    /// <summary>
    /// One document line in a filing, identified by document id and type, with its serial and VAT
    /// amount.
    /// </summary>
    public class BatchTaxFilingItem
    {
        public long DocumentId { get; set; }
        public DocumentTypes DocumentType { get; set; }
        public string DocumentSerial { get; set; }
        public decimal VatValue { get; set; }
        /// <summary>
        /// Whether the item is ticked on the filing.
        /// </summary>
        public bool CheckAble { get; set; }
    }
}
