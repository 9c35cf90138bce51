using System;
using Dallanix.Data.Model;

namespace Dallanix.Data
{
    /// <summary>
    /// A contact's bank account. CompanyId holds the id of the contact that owns the account.
    /// </summary>
    public partial class ContactBankAccount
    {
        public long Id { get; set; }
        public long CompanyId { get; set; }
        public long ContactId { get; set; }
        public int BankId { get; set; }
        public string AccountName { get; set; }
        public string AccountNumber { get; set; }
        public BankAccountType AccountType { get; set; }
        public string Branch { get; set; }
        public bool IsDelete { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime ModifiedOn { get; set; }
    }
}
