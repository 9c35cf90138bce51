/*
 * Entity row describing a company's credit card: the issuing bank (kept both as BankId with its
 * Bank navigation and as a stored BankName), card type, card details, cash limit, the DueDate and
 * StatementDate integers, an optional ledger account link, a status, a soft-delete flag and
 * timestamps.
 */
using System;
using Dallanix.Logic.Models;

namespace Dallanix.Data.Models
{
    public partial class CreditCard
    {
        public long Id { get; set; }
        public long CompanyId { get; set; }
        public int BankId { get; set; }
        public string BankName { get; set; }
        public CreditCardType Type { get; set; }
        public int DueDate { get; set; }
        public int StatementDate { get; set; }
        public decimal CashLimit { get; set; }
        public string CardName { get; set; }
        public string CardHolderName { get; set; }
        public string CardNumber { get; set; }
        public long? ChartOfAccountId { get; set; }
        public BankingChannelsStatus Status { get; set; }
        public bool IsDelete { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime ModifiedOn { get; set; }

        public virtual Bank Bank { get; set; }
        public virtual ChartOfAccount ChartOfAccount { get; set; }
    }
}
