/*
 * Maps one payment channel of a company, with its name, channel and type, status, soft-delete flag
 * and timestamps. BankId and ChartOfAccountId are nullable, so a channel can have neither link,
 * and the linked Bank and ChartOfAccount are exposed as virtual properties.
 */
using System;
using Dallanix.Logic.Models;

namespace Dallanix.Data.Models
{
    public partial class OtherChannels
    {
        public long Id { get; set; }
        public long CompanyId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public PaymentChannelsType Channel { get; set; }
        public OtherChannelsType Type { get; set; }
        public int? BankId { get; set; }
        public string BankName { get; set; }
        public long? ChartOfAccountId { get; set; }
        public BankingChannelsStatus Status { get; set; }
        public bool IsDelete { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime ModifiedOn { get; set; }

        public virtual Bank Bank { get; set; }
        public virtual ChartOfAccount ChartOfAccount { get; set; }
    }
}
