/*
 * Imports a KBank account activity response into a MongoDB bank statement. The statement is looked
 * up by start date, end date and account number. If none exists, a new unreconciled statement is
 * built for the company; otherwise new transactions are merged into the stored one. Each response
 * transaction becomes a MongoStatementTransaction with a freshly generated id, and any that match
 * a stored transaction under MongoStatementTransactionEqualityComparer are skipped. A new
 * statement is inserted, an existing one is replaced whole, and the statement's id is returned.
 */
using Dallanix.Data.Exceptions;
using Dallanix.Data.Handlers;
using Dallanix.Data.Models;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Helpers;
using MongoDB.Bson;
using MongoDB.Driver;
using Dallanix.APIClient.KBank.Models;
using System.Collections.Generic;
using System.Linq;
using Mongocollections = Dallanix.Data.Mongo;

namespace Dallanix.Logic.Adapters
{
    public class KBankAdapter : IBankAdapter<APIClient.KBank.Models.ActivityResponse, ObjectId>
    {
        private StatementMongoDataHandler _statementMongoHandler;

        public const string BankCode = "KBANK";

        public KBankAdapter(StatementMongoDataHandler statementMongoHandler)
        {
            _statementMongoHandler = statementMongoHandler;
        }

        public ObjectId Import(APIClient.KBank.Models.ActivityResponse _resp, long _companyId)
        {

            var statement = _resp.doServiceResponse.CBS1192I01Response;

            FilterDefinition<MongoBankStatement> findStatementFilter =
                    Builders<MongoBankStatement>.Filter.Eq(eq => eq.StartDate, statement.CBSAccount.TrnStartDt)
                & Builders<MongoBankStatement>.Filter.Eq(eq => eq.EndDate, statement.CBSAccount.TrnStopDt)
                & Builders<MongoBankStatement>.Filter.Where(eq => statement.CBSAccount.AcctId == eq.AccountNumber);

            CreateUpdateMode _createupdmode = CreateUpdateMode.Update;
            // If several statements match the same period and account, only the first one returned
            // is updated.
            var current_statement = _statementMongoHandler.FindDocument(findStatementFilter).FirstOrDefault();

            if (current_statement == null)
            {
                current_statement = new MongoBankStatement();
                current_statement.Id = new ObjectId();
                current_statement.Live = true;
                current_statement.CompanyId = _companyId;
                current_statement.StartDate = statement.CBSAccount.TrnStartDt;
                current_statement.EndDate = statement.CBSAccount.TrnStopDt;
                // TotalRecords is set only when the statement is created; later imports append
                // transactions without changing it.
                current_statement.TotalRecords = statement.CBSNavCntrl.NumRec;
                current_statement.Reconciled = false;
                current_statement.AccountNumber = statement.CBSAccount.AcctId;
                _createupdmode = CreateUpdateMode.Add;
            }
            List<MongoStatementTransaction> statementTransactions = new List<MongoStatementTransaction>();

            statement.CBSAccount.trnsObj.trnsVect.CBSTransaction.ForEach((trn) =>
            {
                var trnItem = new MongoStatementTransaction();
                trnItem.Id = ObjectId.GenerateNewId();
                trnItem.Channel = trn.UserId;
                trnItem.Date = trn.ValueDt;
                trnItem.Time = trn.TrnTime;
                trnItem.ShortDescription = trn.TrnShortDesc;
                trnItem.Description = trn.TrnLongDesc;
                trnItem.BranchId = trn.TrnBranchId;
                trnItem.BranchDescription = trn.TrnBranchDesc;
                trnItem.ChequeNum = trn.ChkNum;
                trnItem.AppId = trn.AppId;
                trnItem.FromAccount = trn.FromAcctId;
                trnItem.TerminalId = trn.TerminalId;
                trnItem.OriginCode = trn.OriginCode;
                trnItem.EndingAccountBal = trn.EndingAcctBal;
                trnItem.MnemonicCode = trn.MnemonicCode;
                // A non-zero deposit is taken as the amount; otherwise the withdrawal amount is
                // used, even when it is also zero.
                if (trn.DepositAmt != 0.00M)
                {
                    trnItem.Amount = trn.DepositAmt;
                }
                else
                {
                    trnItem.Amount = trn.WithdrawalAmt;
                }
                statementTransactions.Add(trnItem);
            }
            );

            if(current_statement.Transactions.Count == 0)
            {
                current_statement.Transactions.AddRange(statementTransactions);
            }
            else
            {
                // Intersect yields the incoming objects that the comparer matches to stored ones,
                // and Except then removes exactly those objects, so only unmatched incoming
                // transactions are appended.
                var duplicate_transaction = statementTransactions.Intersect(current_statement.Transactions, new MongoStatementTransactionEqualityComparer()).ToList();

                var add_transaction = statementTransactions.Except(duplicate_transaction).ToList();

                current_statement.Transactions.AddRange(add_transaction);
            }

            if (_createupdmode == CreateUpdateMode.Add)
            {
                _statementMongoHandler.SaveDocument(current_statement);
            }
            else
            {
                var filter = Builders<MongoBankStatement>.Filter.Eq(s => s.Id, current_statement.Id);
                // The async replace runs on the thread pool and is blocked on with .Result, so a
                // driver error surfaces wrapped in an AggregateException.
                var result = System.Threading.Tasks.Task.Run(() => _statementMongoHandler.GetCollection().ReplaceOneAsync(filter, current_statement)).Result;
                // The replace must match exactly one document with this id; otherwise the import
                // is reported as not complete.
                if (result.MatchedCount != 1)
                {
                    throw new FlowDataException(BankExceptionCode.ImportBankStatementNotComplete);
                }
            }
            return current_statement.Id;
        }
    }
}
