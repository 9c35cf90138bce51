/*
 * Imports a pipe-delimited statement history file, named by a path in the FTP response, into one
 * MongoDB bank statement per account and business date. The trailer count is checked first, then
 * the header date, then detail rows are mapped to KBankStatmentHistoryCSVLine objects. Stored
 * statements for that date and the file's accounts are loaded together; each account's statement
 * is created or reused, gets only transactions the comparer does not already find, and is inserted
 * or replaced by Id.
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

namespace Dallanix.Logic.Adapters
{
    public class KBankStatmentHistoryAdapter : IBankAdapter<FTPResponsetModel, bool>
    {
        private StatementMongoDataHandler _statementMongoHandler;

        public const string BankCode = "KBANK";

        public KBankStatmentHistoryAdapter(StatementMongoDataHandler statementMongoHandler)
        {
            _statementMongoHandler = statementMongoHandler;
        }

        public bool Import(FTPResponsetModel _response, long _companyId)
        {

            // Output is a file path here; ReadAllLines splits on CR, LF or CRLF and keeps blank
            // lines as empty strings, so a blank line between records counts toward lines.Length.
            String[] lines = File.ReadAllLines(_response.Output);
            // Trailer field 1 is the expected detail count; lines.Length - 2 removes header and
            // trailer, so a 12-line file must carry 10 in the trailer.
            int counted = int.Parse(lines[lines.Length - 1].Split('|')[1].ToString());
            if (lines.Length - 2 != counted)
            {
                throw new FlowDataException(BankExceptionCode.IncorrectCountedFile, "Count mismatched, counted:" + counted.ToString() + ", came:" + (lines.Length - 2).ToString());
            }
            // Header field 2 gives the business date; DateTime.Parse uses the current culture, so
            // the accepted formats depend on the host.
            var _bussinessDate = DateTime.Parse(lines[0].Split('|')[2].ToString());

            // Maps only detail rows, dropping the first and last lines. Columns 6 and 8 must be
            // exactly eight digits, year first; column 7 must parse as a TimeSpan. TrnSeq is left
            // unset, and the deferred mapping reruns on each enumeration.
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



            // One entry per account number, duplicates removed, in order of first appearance.
            var _accounts = _statmentList.Select(a => a.AcctId).Distinct().ToList();



            var query = Builders<MongoBankStatement>.Filter.Eq(eq => eq.StartDate, _bussinessDate) &
                        Builders<MongoBankStatement>.Filter.Eq(eq => eq.EndDate, _bussinessDate) &
                        Builders<MongoBankStatement>.Filter.Where(eq => _accounts.Contains(eq.AccountNumber));

            // Loaded once before the loop, so processing each account needs no further query.
            var _statements = _statementMongoHandler.FindDocument(query).ToList();

            _accounts.ForEach(acct =>
            {
                // If several stored statements match an account, later ones are ignored; null
                // means a new statement will be inserted.
                var _existing = _statements.Where(st => st.AccountNumber == acct).FirstOrDefault();
                CreateUpdateMode _mode = CreateUpdateMode.Pass;
                if (_existing == null)
                {
                    // A new statement is live, not reconciled, spans the single business date and
                    // belongs to the _companyId argument.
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

                
                // Rows for this account only, in file order. A non-"+" sign stores the balance
                // times -1; a row with debit 0 and credit 250 gets Amount 250.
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
                // A statement with no transactions takes every row without any comparison.
                if (_existing.Transactions.Count == 0)
                {
                    _existing.Transactions.AddRange(_existingTransactions);
                }
                else
                {

                    // Otherwise the comparer decides which new rows already exist; those are
                    // excluded and the rest appended after the stored transactions.
                    var _commonTransactions = _existingTransactions.Intersect(_existing.Transactions,
                                                                    new MongoStatementTransactionEqualityComparer()).ToList();

                    _existing.Transactions.AddRange(_existingTransactions.Except(_commonTransactions).ToList());
                }

                // Mode Save inserts through the handler; any other mode replaces the stored
                // document by Id.
                if (_mode == CreateUpdateMode.Save)
                {
					_statementMongoHandler.SaveDocument(_existing);
                }
                else
                {
                    var _replaceFilter = Builders<MongoBankStatement>.Filter
                                    .Eq(s => s.Id, _existing.Id);
                    // Sends the whole statement, stored and appended transactions together,
                    // blocking on the async call from a thread-pool task.
                    var _result = Task.Run(() => _statementMongoHandler.GetCollection().ReplaceOneAsync(_replaceFilter, _existing)).Result;
                    // A replace must match exactly one document, otherwise the import stops with
                    // ReplaceFailed.
                    if (_result.MatchedCount != 1)
                        throw new FlowDataException(BankExceptionCode.ReplaceFailed);

                }

            });


            // The only return value; errors surface as exceptions instead.
            return true;
        }

    }
}
