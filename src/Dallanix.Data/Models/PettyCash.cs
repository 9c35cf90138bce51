/*
 * Maps a company's petty-cash fund: its holder, cash limit, remaining balance, optional
 * chart-of-account link, status and delete flag. RemainingBalance is nullable, so an unset balance
 * differs from zero. CashHolder and ChartOfAccount are exposed as virtual linked objects.
 */
using System;
using Dallanix.Logic.Models;

namespace Dallanix.Data.Models
{
    public partial class PettyCash
    {
        public long Id { get; set; }
        public long CompanyId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public long CashHolderId { get; set; }
        public string CashHolderName { get; set; }
        public decimal CashLimit { get; set; }
        public decimal? RemainingBalance { get; set; }
        public long? ChartOfAccountId { get; set; }
        public BankingChannelsStatus Status { get; set; }
        public bool IsDelete { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime ModifiedOn { get; set; }

        public virtual User CashHolder { get; set; }
        public virtual ChartOfAccount ChartOfAccount { get; set; }
    }
}
