using System;
using Dallanix.Logic.Models;

namespace Dallanix.Data.Models
{
    /// <summary>
    /// Movement of money between banking channels (top-up, transfer, withdrawal). Which table the
    /// channel ids point at depends on MethodPayment and BankTransferType.
    /// </summary>
    public partial class BankTransfer
    {
        public long Id { get; set; }
        public long CompanyId { get; set; }
        public BankTransferType BankTransferType { get; set; }
        public PaymentMethod MethodPayment { get; set; }
        public decimal Amount { get; set; }
        public DateTime DocumentDate { get; set; }
        public long? FromBankingChannelId { get; set; }
        public int? ToBankingChannelId { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime ModifiedOn { get; set; }
        public bool IsDelete { get; set; }

        public object FromBankingChannel { get; set; }
        public object ToBankingChannel { get; set; }
    }
}
