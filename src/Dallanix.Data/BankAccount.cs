using System;
using Dallanix.Logic.Models;

namespace Dallanix.Data
{
    public partial class BankAccount
    {
        public long Id { get; set; }
        public long CompanyId { get; set; }
        /// <summary>
        /// An int, to match Bank.Id, which the Bank navigation resolves.
        /// </summary>
        public int BankId { get; set; }
        public string BankName { get; set; }
        public string AccountName { get; set; }
        public string AccountNumber { get; set; }
        public int AccountType { get; set; }
        public string Branch { get; set; }
        public bool IsDefault { get; set; }
        public string QRCode { get; set; }
        /// <summary>
        /// Nullable; when it is null the account has no chart entry and ChartOfAccount has nothing
        /// to load.
        /// </summary>
        public long? ChartOfAccountId { get; set; }
        public BankingChannelsStatus Status { get; set; }
        public bool IsDelete { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime ModifiedOn { get; set; }

        public virtual Bank Bank { get; set; }
        public virtual ChartOfAccount ChartOfAccount { get; set; }
    }
}
