/*
 * Imports a pipe-delimited statement history file, read from a response stream, into one MongoDB
 * bank statement per account for a single business date. Import checks the trailer's record count,
 * reads the business date from the header, parses the detail lines into
 * KBankStatmentHistoryCSVLine rows and loads any stored statements for that date and those
 * accounts in one query. Each account then gets a new or stored statement, receives only
 * transactions the comparer does not find on it, and is inserted or replaced through the handler
 * passed to the constructor.
 */
using Dallanix.APIClient.Models;
using Dallanix.Data;
using Dallanix.Data.Exceptions;
using Dallanix.Data.Handlers;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Models;
using Dallanix.Data.Models.Mongo;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using MongoDB.Bson.Serialization.IdGenerators;
using MongoDB.Bson;

namespace Dallanix.Logic.Adapters
{
    public class KBankStatmentHistoryAPIAdapter : IBankAdapter<StreamResponseModel, bool>
    {
        private StatementMongoDataHandler _statementMongoHandler;

        public const string BankCode = "KBANK";

        public KBankStatmentHistoryAPIAdapter(StatementMongoDataHandler statementMongoHandler)
        {
            _statementMongoHandler = statementMongoHandler;
        }

        /// <summary>
        /// Failures come back as exceptions, not through the return value: FlowDataException for a
        /// count mismatch or a replace that matches nothing, and parse exceptions for malformed
        /// fields.
        /// </summary>
        public bool Import(StreamResponseModel _response, long _companyId)
        {
            // Splits on each character of Environment.NewLine and drops empty pieces, so blank
            // lines never count as records and lines[0] is the header.
            var lines = new StreamReader(_response.Output).ReadToEnd().Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            // The trailer's second pipe field holds the detail count without header and trailer: a
            // header, three details and a trailer give 5 lines, and 5 - 2 = 3 must equal that
            // field. An empty input fails here, indexing lines[-1].
            int counted = int.Parse(lines[lines.Length - 1].Split('|')[1].ToString());
            if (lines.Length - 2 != counted)
            {
                throw new FlowDataException(BankExceptionCode.IncorrectCountedFile, "Count mismatched, counted:" + counted.ToString() + ", came:" + (lines.Length - 2).ToString());
            }
            // The header's third pipe field is the business date, parsed with the current culture;
            // it keys both the lookup and any new statement.
            var _bussinessDate = DateTime.Parse(lines[0].Split('|')[2].ToString());

            // Skip(1) drops the header and Reverse/Skip(1)/Reverse drops the trailer. The query is
            // deferred, so every line is re-split and re-parsed each time _statmentList is
            // enumerated: once for the account list and once per account. An empty debit or credit
            // column becomes 0.
            var _statmentList =
                lines.Skip(1)
                .Reverse()
                .Skip(1)
                .Reverse()
                .Select(line => new
                {
                    line,
                    columns = line.Split('|')
                })
                .Select(
                    a =>
                        new KBankStatmentHistoryCSVLine
                        {
                            AcctId = a.columns[1],
                            SvcBranchId = a.columns[4],
                            BranchName = a.columns[5],
                            TrnEntryDt = DateTime.ParseExact(a.columns[6], "yyyyMMdd", null),
                            TrnEntryTime = TimeSpan.Parse(a.columns[7]),
                            TrnValueDt = DateTime.ParseExact(a.columns[8], "yyyyMMdd", null),
                            MnmcCode = a.columns[9],
                            TrnDesc = a.columns[10],
                            DebitAmt = (a.columns[11].ToString() != null && a.columns[11].ToString() != string.Empty) ? decimal.Parse(a.columns[11].ToString()) : 0.0M,
                            CreditAmt = (a.columns[12].ToString() != null && a.columns[12].ToString() != string.Empty) ? decimal.Parse(a.columns[12].ToString()) : 0.0M,
                            ChkNum = a.columns[13],
                            OutstandingBalSign = a.columns[14],
                            OutstandingAcctBal = decimal.Parse(a.columns[15].ToString()),
                            UserId = a.columns[16]
                        });

            var _accounts = _statmentList.Select(a => a.AcctId).Distinct().ToList();



            // Matches stored statements whose start and end dates both equal the business date,
            // for any account found in the file.
            var query = Builders<MongoBankStatement>.Filter.Eq(eq => eq.StartDate, _bussinessDate) &
                        Builders<MongoBankStatement>.Filter.Eq(eq => eq.EndDate, _bussinessDate) &
                        Builders<MongoBankStatement>.Filter.Where(eq => _accounts.Contains(eq.AccountNumber));

            // All candidates are fetched once, before the per-account loop, so the loop itself
            // never queries.
            var _statements = _statementMongoHandler.FindDocument(query).ToList();

            _accounts.ForEach(acct =>
            {
                // Only the first stored statement for an account is used; Pass marks it for
                // replacement, Save for insertion.
                var _existing = _statements.Where(st => st.AccountNumber == acct).FirstOrDefault();
                CreateUpdateMode _mode = CreateUpdateMode.Pass;
                if (_existing == null)
                {
                    // TotalRecords takes the trailer count for the whole file, so with two
                    // accounts in a file whose trailer says 10, each new statement records 10.
                    _existing = new MongoBankStatement
                    {
                        Id = new MongoDB.Bson.ObjectId(),
                        Live = true,
                        CompanyId = _companyId,
                        StartDate = _bussinessDate,
                        EndDate = _bussinessDate,
                        TotalRecords = counted,
                        Reconciled = false,
                        AccountNumber = acct,
                    };
                    _mode = CreateUpdateMode.Save;
                }



                // A fresh ObjectId per row. Any sign other than "+" negates the balance: "-" with
                // 1500.00 stores -1500.00. Amount is the debit when non-zero, else the credit, so
                // it carries no direction; the user id column fills both Channel and TerminalId.
                var _existingTransactions = _statmentList
                                                .Where(trn => trn.AcctId == acct)
                                                .Select(trn => new MongoStatementTransaction
                                                {
                                                    Id = MongoDB.Bson.ObjectId.GenerateNewId(),
                                                    Channel = trn.UserId,
                                                    ValueDate = trn.TrnValueDt,
                                                    Date = trn.TrnEntryDt,
                                                    Time = trn.TrnEntryTime,
                                                    ShortDescription = trn.TrnDesc,
                                                    Description = trn.TrnDesc,
                                                    BranchId = trn.SvcBranchId,
                                                    BranchDescription = trn.BranchName,
                                                    ChequeNum = trn.ChkNum,
                                                    TerminalId = trn.UserId,
                                                    EndingAccountBal = (trn.OutstandingBalSign == "+") ? trn.OutstandingAcctBal : -1.0M * trn.OutstandingAcctBal,
                                                    MnemonicCode = trn.MnmcCode,
                                                    Amount = (trn.DebitAmt != 0.0M) ? trn.DebitAmt : trn.CreditAmt
                                                })
                                                .ToList();
                if (_existing.Transactions.Count == 0)
                {                    
                    _existing.Transactions.AddRange(_existingTransactions);
                }
                else
                {

                    // Intersect returns the new rows that the comparer finds among the stored
                    // ones; removing exactly those with Except leaves only unmatched rows to
                    // append.
                    var _commonTransactions = _existingTransactions.Intersect(_existing.Transactions,
                                                                    new MongoStatementTransactionEqualityComparer()).ToList();

                    _existing.Transactions.AddRange(_existingTransactions.Except(_commonTransactions).ToList());
                }

                if (_mode == CreateUpdateMode.Save)
                {
                    _statementMongoHandler.SaveDocument(_existing);
                }
                else
                {
                    var _replaceFilter = Builders<MongoBankStatement>.Filter
                                    .Eq(s => s.Id, _existing.Id);
                    // Task.Run with .Result blocks until the async replace completes without
                    // waiting on the caller's synchronization context; its exceptions arrive
                    // wrapped in AggregateException.
                    var _result = Task.Run(() => _statementMongoHandler.GetCollection().ReplaceOneAsync(_replaceFilter, _existing)).Result;
                    // Zero matches means the stored statement is gone; accounts written earlier in
                    // the loop stay written.
                    if (_result.MatchedCount != 1)
                        throw new FlowDataException(BankExceptionCode.ReplaceFailed);

                }

            });

            return true;
        }

    }

}
