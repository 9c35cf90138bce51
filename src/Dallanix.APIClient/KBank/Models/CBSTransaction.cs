using System;

namespace Dallanix.APIClient.KBank.Models
{
    /// <summary>One transaction of a statement; one of DepositAmt and WithdrawalAmt is zero.</summary>
    public class CBSTransaction
    {
        public string UserId { get; set; }
        public DateTime ValueDt { get; set; }
        public TimeSpan TrnTime { get; set; }
        public string TrnShortDesc { get; set; }
        public string TrnLongDesc { get; set; }
        public string TrnBranchId { get; set; }
        public string TrnBranchDesc { get; set; }
        public string ChkNum { get; set; }
        public string AppId { get; set; }
        public string FromAcctId { get; set; }
        public string TerminalId { get; set; }
        public string OriginCode { get; set; }
        public decimal EndingAcctBal { get; set; }
        public string MnemonicCode { get; set; }
        public decimal DepositAmt { get; set; }
        public decimal WithdrawalAmt { get; set; }
    }
}
