/*
 * Posts the debit side of a bank-to-bank transfer. It fires only when the document's
 * BankTransferType and MethodPayment both equal Transfer. It then finds the destination bank
 * account and debits that account's chart-of-account entry with the transfer amount through the
 * book service. The conditions are built once in the constructor, compiled into predicates on
 * every Compile call, and must all hold. The mode, summary and previous-status arguments are not
 * used.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dallanix.Logic.GeneralLedger
{
    public class BankTransferBankAccountRule : IRuleEngine<BankTransfer, Data.Models.Mongo.MongoDocument>
    {
        private IBookOfAccountService<BankTransfer, Data.Models.Mongo.MongoDocument> _bookService;
        private List<Rule> rules;
        private IDataHandler<BankAccount> _bankAccountHandler;

        public BankTransferBankAccountRule(IBookOfAccountService<BankTransfer, Data.Models.Mongo.MongoDocument> bookService, IDataHandler<BankAccount> bankAccountHandler)
        {
            _bookService = bookService;
            _bankAccountHandler = bankAccountHandler;
            // Each condition is a property path on the document model, compared for equality with
            // an enum's integer value written as a string.
            rules = new List<Rule>()
            {
                new Rule("Current.BankTransferType", System.Linq.Expressions.ExpressionType.Equal, ((int)BankTransferType.Transfer).ToString()),
                new Rule("Current.MethodPayment", System.Linq.Expressions.ExpressionType.Equal, ((int)BankTransferMethodPayment.Transfer).ToString()),
            };
        }


        public void Compile(Data.Models.DocumentModels.IDocumentModel<BankTransfer, Data.Models.Mongo.MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, Logic.Models.DocumentSummary documentSummary, int previouseStatus)
        {
            if (RuleEngine.CompileRule<Data.Models.DocumentModels.IDocumentModel<BankTransfer, Data.Models.Mongo.MongoDocument>>(rules).All(rule => rule(document)))
            {
                var TransferBankId = Convert.ToInt64(document.Current.ToBankingChannelId);
                // The chart of account is loaded with the bank account so its Id can be read
                // below.
                var to_bank = _bankAccountHandler.Find(
                    b => b.Id == TransferBankId,
                    c => c.ChartOfAccount);
                // System key 111 is the fallback when no bank account matches the id or the
                // account has no chart of account attached. The dictionary indexer throws
                // KeyNotFoundException if key 111 is absent.
                long chartOfAccountId = (to_bank != null ? (to_bank.ChartOfAccount != null ? to_bank.ChartOfAccount.Id : _systemChartOfAccounts[111]) : _systemChartOfAccounts[111]);
                _bookService.AddDebit(document,
                    chartOfAccountId,
                    document.Current.Amount);
            }
        }
    }
}
