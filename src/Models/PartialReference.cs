using Dallanix.Data;
using Dallanix.Data.Models.Mongo;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Dallanix.Logic.Models
{
    /// <summary>
    /// Set Partial Doc Ref Type.
    /// </summary>
    public class PartialReference
    {
        /// <summary>
        /// Current Doc Ref.
        /// </summary>
        public long DocumentId { get; set; }
        /// <summary>
        /// Doc Serial.
        /// </summary>
        public string DocumentSerial { get; set; }
        /// <summary>
        /// Doc Date.
        /// </summary>
        public DateTime DocumentDate { get; set; }
        /// <summary>
        /// value of Document Status.
        /// </summary>
        public int DocumentStatus { get; set; }
        /// <summary>
        /// Exempt from Tax Value
        /// </summary>
        public decimal ExemptAmount { get; set; }
        /// <summary>
        /// Non-Exempt from Tax.
        /// </summary>
        public decimal VatableAmount { get; set; }
        /// <summary>
        /// Total Vat.
        /// </summary>
        public decimal VatValue { get; set; }
        /// <summary>
        /// Total Amount.
        /// </summary>
        public decimal Grandtotal { get; set; }
        /// <summary>
        /// The Method of Partial Payment.PartialPaymentMethod. AmountWise = 0 , PercentWise = 1
        /// </summary>
        public PartialPaymentMethod PartialPaymentMethod { get; set; }
        /// <summary>
        /// Value of Partial Payment.
        /// </summary>
        public decimal PartialPaymentAmount { get; set; }
        /// <summary>
        /// Percentage of Partial Payment.
        /// </summary>
        public decimal PartialPaymentPercent { get; set; }
        /// <summary>
        /// Ref Doc Id.
        /// </summary>
        public long RefDocumentId { get; set; }
        /// <summary>
        /// bool Manual set
        /// </summary>
        public bool? IsManual { get; set; }
        /// <summary>
        /// is Document From Migration.
        /// </summary>
        public bool IsMigrate { get; set; }
        /// <summary>
        /// PM Type in Enum from Constants.cs
        /// </summary>
        public PaymentMethod? PaymentMethod { get; set; }
        /// <summary>
        /// Payment Date.
        /// </summary>
        public DateTime PaymentDate { get; set; }
        /// <summary>
        /// Charge Amount.
        /// </summary>
        public decimal? Charge { get; set; }
        /// <summary>
        /// Payment Amount.
        /// </summary>
        public decimal Collected { get; set; }
        /// <summary>
        /// tax.
        /// </summary>
        public decimal PaymentWithHeld { get; set; }
        /// <summary>
        /// Outstanding Amount.
        /// </summary>
        public decimal Outstanding { get; set; }
        /// <summary>
        /// Cheque Number.
        /// </summary>
        public string ChequeNumber { get; set; }
        /// <summary>
        /// Cheque Payment Date.
        /// </summary>
        public DateTime? CheckDatePaid { get; set; }
        /// <summary>
        /// no long use. depricate.
        /// </summary>
        public string Tax { get; set; }
        /// <summary>
        /// Payment Remark
        /// </summary>
        public string PaymentRemarks { get; set; }
        /// <summary>
        /// Deduction Amount.
        /// </summary>
        public decimal? DeductionAmount { get; set; }
        /// <summary>
        /// no long in used.
        /// </summary>
        public DeductionType? DocumentDeductionType { get; set; }
        /// <summary>
        /// no long in used.
        /// </summary>
        public DeductionType? PaymentDeductionType { get; set; }
        /// <summary>
        /// Remaining Collected.
        /// </summary>
        public decimal? RemainingCollected { get; set; }
        /// <summary>
        ///  Remaining Type percent or Value. Enum 
        /// </summary>
        public RemainingCollectedType? RemainingCollectedType { get; set; }
        /// <summary>
        /// Payment Channel name.
        /// </summary>
        public string PaymentChannel { get; set; }
        /// <summary>
        /// Bank Account Name.
        /// </summary>
        public string BankName { get; set; }
        /// <summary>
        /// Bank Account Type . Popup Choice.
        /// </summary>
        public int BankAccountType { get; set; }
        /// <summary>
        /// Bank Account Number.
        /// </summary>
        public string BankAccountNumber { get; set; }
        /// <summary>
        /// Update Inventory from Partial Payment.
        /// </summary>
        public bool IsPartialWithUpdateInventory { get; set; }
        /// <summary>
        /// Maintaing Product Item from original Document.
        /// </summary>
        [JsonIgnore]
        public List<ProductItem> ProductItems { get; set; }
        /// <summary>
        /// Remaining Payment Amount from selected partial doc.
        /// </summary>
        public decimal RemainingPaymentAmount { get; set; }
        /// <summary>
        /// Deposit When Doc Type [Payable] and [SPO]
        /// </summary>
        public decimal DepositAmount { get; set; }
        /// <summary>
        /// Partial Type , Is Partial or Deposit.0 = Partial , 1 = Deposit
        /// </summary>
        public DocumentReferenceTypes Type { get; set; }
        /// <summary>
        /// Deposit When Doc Type [Payable]
        /// </summary>
        public bool DepositFirstIsVat { get; set; }
        /// <summary>
        /// Deposit When Doc Type [Payable]
        /// </summary>
        public decimal DepositFirstVatValue { get; set; }
    }
}
