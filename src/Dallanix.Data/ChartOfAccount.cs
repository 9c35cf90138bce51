/*
 * An account in a company's chart, with its code, local and foreign names and descriptions,
 * category, balance value and status flags. Through optional navigations it can hang a bank
 * account, petty cash, cheque, credit card, other channel or system chart entry off the account,
 * one of each.
 */
using System;
using Dallanix.Data.Models;

namespace Dallanix.Data
{
    /// <summary>
    /// Account of a company's chart, stored as a nested set: every descendant's Left lies between
    /// the account's Left and Right.
    /// </summary>
    public partial class ChartOfAccount
    {
        public long Id { get; set; }
        public long CompanyId { get; set; }
        /// <summary>
        /// Nullable, so an account can stand with no parent.
        /// </summary>
        public long? ParentId { get; set; }
        public string Code { get; set; }
        public string NameLocal { get; set; }
        public string NameForeign { get; set; }
        public string DescriptionLocal { get; set; }
        public string DescriptionForeign { get; set; }
        public ChartOfAccountCategory Category { get; set; }
        public int Left { get; set; }
        public int Right { get; set; }
        public decimal Value { get; set; }
        /// <summary>
        /// IsFolder sits alongside Left and Right. A folder account is a node that other accounts
        /// can lie under.
        /// </summary>
        public bool IsFolder { get; set; }
        public bool IsBank { get; set; }
        public bool IsReceivable { get; set; }
        public bool IsLock { get; set; }
        public bool IsDefault { get; set; }
        public bool IsDelete { get; set; }
        public DateTime Createdon { get; set; }
        public DateTime Modifiedon { get; set; }
        public long Modifiedby { get; set; }

        /// <summary>
        /// These six navigations are single references, so each account carries at most one detail
        /// row of each kind.
        /// </summary>
        public virtual BankAccount BankAccount { get; set; }
        public virtual PettyCash PettyCash { get; set; }
        public virtual Cheque Cheque { get; set; }
        public virtual CreditCard CreditCard { get; set; }
        public virtual OtherChannels OtherChannels { get; set; }
        public virtual SystemChartOfAccount SystemChartOfAccount { get; set; }
    }
}
