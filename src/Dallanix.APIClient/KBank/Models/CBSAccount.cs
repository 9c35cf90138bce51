using System;

namespace Dallanix.APIClient.KBank.Models
{
    public class CBSAccount
    {
        public string AcctId { get; set; }
        public DateTime TrnStartDt { get; set; }
        public DateTime TrnStopDt { get; set; }
        public TrnsObj trnsObj { get; set; }
    }
}
