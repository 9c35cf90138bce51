/*
 * Result that pairs a bank menu grouping with a summary amount and its accounts. Accounts stays
 * null until it is assigned.
 */
using System.Collections.Generic;

namespace Dallanix.Logic.Models.BankMenu
{
    public class BankMenuItemResult
    {
        public BankMenuGrouping BankMenuGrouping { get; set; }
        public decimal SummaryAmount { get; set; }
        public List<BankMenuItem> Accounts { get; set; }
    }
}
