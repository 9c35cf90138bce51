/*
 * Holds one imported bank statement as a single Mongo document: the company and account it belongs
 * to, its date range, its reconcile and live flags, and every transaction, so a statement is read
 * and written whole.
 */
using System;
using System.Collections.Generic;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace Dallanix.Data.Models.Mongo
{
    /// <summary>The transactions of one bank account between StartDate and EndDate, as imported from the bank.</summary>
    [BsonIgnoreExtraElements]
    public class MongoBankStatement
    {
        /// <summary>
        /// The constructor starts Transactions as an empty list, so a statement built in code can
        /// take rows at once.
        /// </summary>
        public MongoBankStatement()
        {
            Transactions = new List<MongoStatementTransaction>();
        }

        public ObjectId Id { get; set; }
        public long CompanyId { get; set; }
        public string AccountNumber { get; set; }

        /// <summary>
        /// Mongo keeps dates in UTC, and this option turns StartDate back into local time when it
        /// is read.
        /// </summary>
        [BsonDateTimeOptions(Kind = DateTimeKind.Local)]
        public DateTime StartDate { get; set; }

        [BsonDateTimeOptions(Kind = DateTimeKind.Local)]
        public DateTime EndDate { get; set; }

        public int TotalRecords { get; set; }
        public bool Live { get; set; }
        public bool Reconciled { get; set; }
        public List<MongoStatementTransaction> Transactions { get; set; }
    }
}
