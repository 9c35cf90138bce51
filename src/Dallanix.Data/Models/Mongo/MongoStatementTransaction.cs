/*
 * Holds one row of an imported bank statement, with the bank's own codes and descriptions as
 * strings and the money figures as decimals. MongoStatementTransactionEqualityComparer compares
 * every field but Id to spot rows imported twice.
 */
using System;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace Dallanix.Data.Models.Mongo
{
    /// <summary>One transaction of a bank statement; Amount is unsigned.</summary>
    [BsonIgnoreExtraElements]
    public class MongoStatementTransaction
    {
        public ObjectId Id { get; set; }
        public string Channel { get; set; }

        /// <summary>
        /// Date and ValueDate are read back as local time, while the time of day is kept apart in
        /// Time.
        /// </summary>
        [BsonDateTimeOptions(Kind = DateTimeKind.Local)]
        public DateTime Date { get; set; }

        [BsonDateTimeOptions(Kind = DateTimeKind.Local)]
        public DateTime ValueDate { get; set; }

        public TimeSpan Time { get; set; }
        public string ShortDescription { get; set; }
        public string Description { get; set; }
        public string BranchId { get; set; }
        public string BranchDescription { get; set; }
        public string ChequeNum { get; set; }
        public string AppId { get; set; }
        public string FromAccount { get; set; }
        public string TerminalId { get; set; }
        public string OriginCode { get; set; }
        public string MnemonicCode { get; set; }
        /// <summary>
        /// Amount has no sign, so the direction of a row is not held in this figure.
        /// </summary>
        public decimal Amount { get; set; }
        public decimal EndingAccountBal { get; set; }
    }
}
