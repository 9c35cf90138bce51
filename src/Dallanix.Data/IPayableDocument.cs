/*
 * Adds payment data to the shared document members: method and date, charge and tax, collected,
 * withheld, outstanding and remaining amounts, deductions, and bank, cheque and transfer details.
 * The optional ones are nullable so documents without them can leave them null.
 */
using System;

namespace Dallanix.Data
{
    /// <summary>
    /// A document that records a payment received or made on it.
    /// </summary>
    public interface IPayableDocument : IDocument
    {
        PaymentMethod? MethodPayment { get; set; }
        DateTime? DatePayment { get; set; }
        decimal? Charge { get; set; }
        decimal? Tax { get; set; }
        decimal Collected { get; set; }
        decimal PaymentWithHeld { get; set; }
        decimal Outstanding { get; set; }
        decimal? RemainingCollected { get; set; }
        RemainingCollectedType? RemainingCollectedType { get; set; }
        decimal? DeductionAmount { get; set; }
        DeductionType? PaymentDeductionType { get; set; }
        DeductionType? DocumentDeductionType { get; set; }
        long? BankAccountId { get; set; }
        string BankAccountNumber { get; set; }
        string CheckNumber { get; set; }
        string CheckBankId { get; set; }
        DateTime? CheckDatePaid { get; set; }
        string TransferBankId { get; set; }
        /// <summary>
        /// Invoice marks this member and the string below NotMapped, so their values live only in
        /// memory and are not saved.
        /// </summary>
        int RefDocumentStatus { get; set; }
        string RefDocumentStatusString { get; set; }
    }
}
