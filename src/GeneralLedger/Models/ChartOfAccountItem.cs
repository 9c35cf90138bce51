/*
 * A node of the chart-of-accounts tree as used by the trial balance: an id, a code, names, three
 * sets of value, debit and credit figures, a folder flag, and child nodes. When they are null,
 * Code and the child list are left out of the JSON.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dallanix.Logic.GeneralLedger.Models
{
    public class ChartOfAccountItem
    {
        public long Id { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Code { get; set; }
        public string NameLocal { get; set; }
        public string NameForeign { get; set; }
        public decimal Value { get; set; }
        public decimal DebitValue { get; set; }
        public decimal CreditValue { get; set; }
        public decimal Value2 { get; set; }
        public decimal DebitValue2 { get; set; }
        public decimal CreditValue2 { get; set; }
        public decimal Value3 { get; set; }
        public decimal DebitValue3 { get; set; }
        public decimal CreditValue3 { get; set; }
        public bool IsFolder { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<ChartOfAccountItem> ChartOfAccounts { get; set; }
    }
}
