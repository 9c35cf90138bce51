/*
 * Defines the tree node shape for a chart of accounts, and a pairing of such a node with its
 * BookOfAccount.
 */
using Dallanix.Data;
using Dallanix.Logic.GeneralLedger.Logics.AccountingReportLogics;
using Dallanix.Logic.GeneralLedger.Models;
using Dallanix.Logic.Helpers;
using MongoDB.Driver;
using Dallanix.Logic.Extensions;
using Newtonsoft.Json;
using StackExchange.Redis;
using System.Collections.Generic;
using System.Data.Entity;

namespace Dallanix.Logic.GeneralLedger.Logics.AccountingReportLogics
{
    public class ChartWithBookAccounts
    {
        public Node ChartOfAccount { get; set; }

        public BookOfAccount BookOfAccount { get; set; }
    }

    /// <summary>
    /// One chart-of-accounts entry with its nested Children. Depth, Left and Right are left out of
    /// JSON output, and Children is omitted when null rather than written as null.
    /// </summary>
    public class Node
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        [JsonIgnore]
        public int Depth { get; set; }

        [JsonIgnore]
        public int Left { get; set; }

        [JsonIgnore]
        public int Right { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<Node> Children { get; set; }
        public ChartOfAccountCategory Category { get; set; }
        public bool IsControlAccount { get; set; }

        public bool IsDefalut { get; set; }
    }
}
