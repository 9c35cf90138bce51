using Dallanix.Data;
using Dallanix.Logic.Interfaces.Document;
using System;
using System.Collections.Generic;

namespace Dallanix.Logic.Models
{
    /// <summary>
    /// combination of payable document and its related payment receipt.
    /// </summary>
    public class PayableDocumentResult : DocumentResult
    {
        /// <summary>
        /// Paimnet / Receipt Id
        /// </summary>
        public long ReceiptId { get; set; }
        /// <summary>
        /// Paimnet / Receipt Serial eg : CA-12
        /// </summary>
        public string ReceiptSerial { get; set; }
        /// <summary>
        /// Paimnet / Receipt Status from Setting Status in Constants.cs. ie [0 : Draft], [1 : unpaid], [2 : Paid], [4 : Overdue],[8 : Credit applied]
        /// </summary>
        public int ReceiptStatus { get; set; }
        /// <summary>
        /// string text status from Constants.cs.
        /// </summary>
        public string ReceiptStatusString { get; set; }
        /// <summary>
        /// set carried payment method to use.
        /// </summary>
        public PaymentMethod PaymentMethod { get; set; }
        /// <summary>
        /// payment datetime.
        /// </summary>
        public DateTime PaymentDate { get; set; }
        /// <summary>
        /// remark.
        /// </summary>
        public string PaymentRemarks { get; set; }
        /// <summary>
        /// not in used.
        /// </summary>
        public string PaymentChannel { get; set; }
        /// <summary>
        /// value of collected.
        /// </summary>
        public decimal Collected { get; set; }
        /// <summary>
        /// outstanding balance.
        /// </summary>
        public decimal Outstanding { get; set; }
        /// <summary>
        /// charge.
        /// </summary>
        public decimal Charge { get; set; }
        /// <summary>
        /// not in used.
        /// </summary>
        public string Bank { get; set; }
        /// <summary>
        /// not in used
        /// </summary>
        public string BankName { get; set; }
        /// <summary>
        /// not in used
        /// </summary>
        public int BankAccountType { get; set; }
        /// <summary>
        /// not in used
        /// </summary>
        public string BankAccountNumber { get; set; }
        /// <summary>
        /// Cheque Number.
        /// </summary>
        public string ChequeNumber { get; set; }
        /// <summary>
        /// not in used.
        /// </summary>
        public string Tax { get; set; }
        /// <summary>
        /// payment withheld
        /// </summary>
        public decimal PaymentWithHeld { get; set; }
        /// <summary>
        /// Read according to RemainingCollectedType, as either a percent or an absolute amount.
        /// Example: 20 with Percent means 20 percent.
        /// </summary>
        public decimal RemainingCollected { get; set; }
        /// <summary>
        /// Type of Remaining Collected used.
        /// </summary>
        public RemainingCollectedType? RemainingCollectedType { get; set; }
        /// <summary>
        /// Payment Detail.
        /// </summary>
        public string PaymentDetail { get; set; }
        /// <summary>
        /// Payment Datetime.
        /// </summary>
        public DateTime? CheckDatePaid { get; set; }
        /// <summary>
        /// no longer in used.
        /// </summary>
        public DeductionType? PaymentDeductionType { get; set; }
        /// <summary>
        /// In Cumulative Payment Mode return the summary by combine Payment and Receipt.
        /// </summary>
        public List<DocumentReference> CumulativeItems { get; set; }
        /// <summary>
        /// Petty Cash Name.
        /// </summary>
        public string PettyCashName { get; set; }
        /// <summary>
        /// Petty Cash Id.
        /// </summary>
        public long? PettyCashId { get; set; }
        /// <summary>
        /// CreditCard Id.
        /// </summary>
        public long? CreditCardId { get; set; }
        /// <summary>
        /// creditcard Name.
        /// </summary>
        public string CreditCardNumber { get; set; }
        /// <summary>
        /// Selected Other Channel ID.id=0(cash) 1-10 channel. >= 1000000 bank id.1000000-4000000 petty id
        /// </summary>
        public long? OtherChannelId { get; set; }
        /// <summary>
        /// Other Channel Name.
        /// </summary>
        public string OtherChannelName { get; set; }
        /// <summary>
        /// Other Channel Type
        /// </summary>
        public PaymentChannelsType OtherChannelPaymentChannel { get; set; }
        /// <summary>
        /// OtherChannels Type
        /// </summary>
        public OtherChannelsType OtherChannelsType { get; set; }
        /// <summary>
        /// Cheque Id if Any.
        /// </summary>
        public long ChequeId { get; set; }
    }
}
