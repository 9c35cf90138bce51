/*
 * Holds a bank account's details with no behaviour; its nine properties match ChequeModel's one
 * for one, and the using directive brings in BankAccountType, the type of AccountType.
 */
using Dallanix.Data.Model;

namespace Dallanix.Data
{
    /// <summary>
    /// Bank account details attached to a chart-of-accounts tree node.
    /// </summary>
    public class BankAccountModel
    {
        public long Id { get; set; }
        public long BankAccountId { get; set; }
        public int BankId { get; set; }
        public string BankName { get; set; }
        public bool IsCustomBank { get; set; }
        public string AccountName { get; set; }
        public string AccountNumber { get; set; }
        public string Branch { get; set; }
        public BankAccountType AccountType { get; set; }
    }
}
