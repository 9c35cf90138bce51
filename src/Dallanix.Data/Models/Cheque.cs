/*
 * Entity row for a company's cheque book tied to one bank account, with an optional ledger account
 * link, a status, a soft-delete flag and creation and modification times.
 */
using System;
using Dallanix.Logic.Models;

namespace Dallanix.Data.Models
{
    public partial class Cheque
    {
        public long Id { get; set; }
        public long CompanyId { get; set; }
        public long BankAccountId { get; set; }
        public long? ChartOfAccountId { get; set; }
        public BankingChannelsStatus Status { get; set; }
        public bool IsDelete { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime ModifiedOn { get; set; }

        public virtual BankAccount BankAccount { get; set; }
        public virtual ChartOfAccount ChartOfAccount { get; set; }
    }
}
