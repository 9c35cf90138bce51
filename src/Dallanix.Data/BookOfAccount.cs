using System;
using System.Collections.Generic;
using Dallanix.Data.Mongo;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace Dallanix.Data
{
    /// <summary>
    /// One line of a journal entry as posted to the book of account (GL Mongo database).
    /// </summary>
    [BsonIgnoreExtraElements]
    public class BookOfAccount : ISimpleMongoDocument
    {
        public ObjectId Id { get; set; }
        public long CompanyId { get; set; }
        public long JournalEntryId { get; set; }
        public JournalEntry JournalEntry { get; set; }
        public long ChartOfAccountId { get; set; }
        public ChartOfAccount ChartOfAccount { get; set; }
        public string ChartOfAccountName { get; set; }
        public int RowNumber { get; set; }
        public FinancialTransactionType DebitCredit { get; set; }
        // Money is stored as a number (not the driver's default text) so the server can add it up.
        [BsonRepresentation(BsonType.Decimal128)]
        public decimal Value { get; set; }
        [BsonRepresentation(BsonType.Decimal128)]
        public decimal Balance { get; set; }
        public decimal ExcludeVoidBalance { get; set; }
        public string Description { get; set; }
        public string DescriptionForeign { get; set; }
        public BookOfAccountStatus BookOfAccountStatus { get; set; }
        public DateTime? PostedDate { get; set; }
        public DateTime? ApprovedOn { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime ModifiedOn { get; set; }
        public IList<BookOfAccountIndex> BookOfAccountIndex { get; set; }
    }
}
