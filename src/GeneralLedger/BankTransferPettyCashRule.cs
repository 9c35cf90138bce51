/*
 * Posts the debit side of a transfer into petty cash. It fires when BankTransferType is Transfer
 * and MethodPayment is TransferPettyCash. It then finds the destination petty cash record by
 * ToBankingChannelId and debits its account with the transfer amount. Apart from the method value
 * matched, the handler queried and the fallback key, it follows the same steps as
 * BankTransferBankAccountRule.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dallanix.Logic.GeneralLedger
{
    public class BankTransferPettyCashRule : IRuleEngine<Data.Models.BankTransfer, Data.Models.Mongo.MongoDocument>
    {
        private IBookOfAccountService<BankTransfer, Data.Models.Mongo.MongoDocument> _bookService;
        private List<Rule> rules;
        private IDataHandler<PettyCash> _pettyCashHandler;

        public BankTransferPettyCashRule(IBookOfAccountService<BankTransfer, Data.Models.Mongo.MongoDocument> bookService, IDataHandler<PettyCash> pettyCashHandler)
        {
            _bookService = bookService;
            _pettyCashHandler = pettyCashHandler;
            rules = new List<Rule>()
            {
                new Rule("Current.BankTransferType", System.Linq.Expressions.ExpressionType.Equal, ((int)BankTransferType.Transfer).ToString()),
                new Rule("Current.MethodPayment", System.Linq.Expressions.ExpressionType.Equal, ((int)BankTransferMethodPayment.TransferPettyCash).ToString()),
            };
        }

        public void Compile(Data.Models.DocumentModels.IDocumentModel<BankTransfer, Data.Models.Mongo.MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, Logic.Models.DocumentSummary documentSummary, int previouseStatus)
        {
            if (RuleEngine.CompileRule<Data.Models.DocumentModels.IDocumentModel<BankTransfer, Data.Models.Mongo.MongoDocument>>(rules).All(rule => rule(document)))
            {
                var TransferBankId = Convert.ToInt64(document.Current.ToBankingChannelId);
                var pettyCash = _pettyCashHandler.Find(
                    b => b.Id == TransferBankId,
                    c => c.ChartOfAccount);
                // A missing record and a record with no chart of account both fall back to system
                // key 156. BankTransferCreditRule uses the same key for an unmatched source.
                long chartOfAccountId = (pettyCash != null ? (pettyCash.ChartOfAccount != null ? pettyCash.ChartOfAccount.Id : _systemChartOfAccounts[156]) : _systemChartOfAccounts[156]);
                _bookService.AddDebit(document,
                    chartOfAccountId,
                    document.Current.Amount);
            }
        }
    }
}
