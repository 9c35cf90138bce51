/*
 * Grid row for a journal entry, implementing IJournalResult, with its document, amounts, status,
 * contact and book-of-account lines.
 */
using Dallanix.Data;
using Dallanix.Logic.Interfaces.GeneralLedger;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Dallanix.Logic.Models.Grids
{
    public class JournalResult : IJournalResult
    {
        /// <summary>
        /// Explicit parameterless constructor; it does nothing beyond default initialisation.
        /// </summary>
        public JournalResult()
        {

        }
        /// <summary>
        /// Written to JSON as RecordId rather than Id.
        /// </summary>
        [JsonProperty(PropertyName = "RecordId")]
        public long Id { get; set; }
        public string DocumentSerial { get; set; }
        public string Description { get; set; }
        public DateTime DocumentDate { get; set; }
        public DocumentTypes DocumentType { get; set; }
        public decimal Debit { get; set; }
        public decimal Credit { get; set; }
        public decimal Value { get; set; }
        public string Remarks { get; set; }
        public JournalEntryStatus Status { get; set; }
        public long TransactionNo { get; set; }
        public string Note { get; set; }
        public string Reference { get; set; }
        public long ContactId { get; set; }
        public string ContactName { get; set; }
        /// <summary>
        /// Stays null unless assigned; no list is created here.
        /// </summary>
        public List<BookOfAccount> BookOfAccounts { get; set; }
        public bool IsSystemDocument { get; set; }
        public RuleCompileStatus RuleCompileStatus { get; set; }
    }
}
