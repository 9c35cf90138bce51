/*
 * A single row of an accounting report: an account code, local and foreign names, three sets of
 * value, debit and credit figures, optional source-document details, and links for placing the row
 * in a tree. The properties marked JsonIgnore (journal entry and account ids, parent id, category,
 * Left, Right and Depth) can be set and read in memory but are dropped when the row is serialized
 * with Newtonsoft.Json.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using Dallanix.Logic.GeneralLedger;

namespace Dallanix.Logic.GeneralLedger.Models
{
    public class AccountingReportModel
    {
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
        public long? DocumentId { get; set; }
        public int DocumentStatus { get; set; }
        public string DocumentStatusString { get; set; }
        public string DocumentSerial { get; set; }
        public DocumentTypes? DocumentType { get; set; }
        public DateTime DocumentCreatedOn { get; set; }
        public int DocumentCreatedMonth { get; set; }
        public string DocumentCreatedMonthName { get; set; }

        [JsonIgnore]
        public long JournalEntryId { get; set; }

        [JsonIgnore]
        public long ChartOfAccountId { get; set; }
        public bool IsFolder { get; set; }

        [JsonIgnore]
        public int? ParentId { get; set; }

        [JsonIgnore]
        public ChartOfAccountCategory Category { get; set; }

        /// <summary>
        /// Left, Right and Depth are plain stored integers; nothing in this class computes or
        /// checks them.
        /// </summary>
        [JsonIgnore]
        public int Left { get; set; }

        [JsonIgnore]
        public int Right { get; set; }

        [JsonIgnore]
        public int Depth { get; set; }

        /// <summary>
        /// Omitted from JSON only when null; an empty list still serializes as an empty array, so
        /// leaf rows have no Children key only if it is left unset.
        /// </summary>
        [JsonProperty(NullValueHandling =  NullValueHandling.Ignore)]
        public List<AccountingReportModel> Children { get; set; }
    }
}
