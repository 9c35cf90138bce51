/*
 * Holds one parsed detail row of the statement history file: account, branch, entry and value
 * dates, entry time, mnemonic, description, debit and credit, cheque number and signed balance.
 */
using System;

namespace Dallanix.Logic.Adapters
{
    public class KBankStatmentHistoryCSVLine
    {
        public string AcctId { get; set; }
        public string SvcBranchId { get; set; }
        public string BranchName { get; set; }
        public DateTime TrnEntryDt { get; set; }
        public TimeSpan TrnEntryTime { get; set; }
        public DateTime TrnValueDt { get; set; }
        public string MnmcCode { get; set; }
        public string TrnDesc { get; set; }
        /// <summary>
        /// Neither import adapter assigns TrnSeq.
        /// </summary>
        public string TrnSeq { get; set; }
        public decimal DebitAmt { get; set; }
        public decimal CreditAmt { get; set; }
        public string ChkNum { get; set; }
        public string OutstandingBalSign { get; set; }
        public decimal OutstandingAcctBal { get; set; }
        public string UserId { get; set; }
    }
}
