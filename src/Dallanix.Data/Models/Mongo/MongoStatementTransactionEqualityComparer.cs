/*
 * Matches statement transactions by content rather than by Id, so the same bank row stored twice
 * under different ObjectIds counts as one. GetHashCode mixes only part of the compared fields.
 */
using System;
using System.Collections.Generic;

namespace Dallanix.Data.Models.Mongo
{
    /// <summary>
    /// Two statement transactions are the same when every field but Id matches, so a transaction
    /// imported again (with a new Id) is recognised.
    /// </summary>
    public class MongoStatementTransactionEqualityComparer : IEqualityComparer<MongoStatementTransaction>
    {
        public bool Equals(MongoStatementTransaction x, MongoStatementTransaction y)
        {
            // The same reference, two nulls included, is equal.
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            // One null and one non-null are never equal.
            if (x == null || y == null)
            {
                return false;
            }
            return x.Channel == y.Channel
                && x.Date == y.Date
                && x.ValueDate == y.ValueDate
                && x.Time == y.Time
                && x.ShortDescription == y.ShortDescription
                && x.Description == y.Description
                && x.BranchId == y.BranchId
                && x.BranchDescription == y.BranchDescription
                && x.ChequeNum == y.ChequeNum
                && x.AppId == y.AppId
                && x.FromAccount == y.FromAccount
                && x.TerminalId == y.TerminalId
                && x.OriginCode == y.OriginCode
                && x.MnemonicCode == y.MnemonicCode
                && x.Amount == y.Amount
                && x.EndingAccountBal == y.EndingAccountBal;
        }

        public int GetHashCode(MongoStatementTransaction obj)
        {
            // A null transaction hashes to 0.
            if (obj == null)
            {
                return 0;
            }
            // All eight hashed fields are also compared in Equals, so equal transactions always
            // get equal hashes. Rows that differ only in, for example, ChequeNum collide and are
            // settled by Equals. HashCode is seeded per process, so these values must not be
            // stored.
            var hash = new HashCode();
            hash.Add(obj.Channel);
            hash.Add(obj.Date);
            hash.Add(obj.ValueDate);
            hash.Add(obj.Time);
            hash.Add(obj.Description);
            hash.Add(obj.MnemonicCode);
            hash.Add(obj.Amount);
            hash.Add(obj.EndingAccountBal);
            return hash.ToHashCode();
        }
    }
}
