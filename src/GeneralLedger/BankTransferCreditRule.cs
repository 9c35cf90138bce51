/*
 * Posts the credit side of a transfer, crediting the source channel's account with the transfer
 * amount. It also stamps the book service with the MoveMoney journal type and the transfer's
 * document date; the two debit rules for transfers do not set these themselves. The source id is
 * looked up only among petty cash records. When a record is found, it is attached to the document
 * as FromBankingChannel before the credit is posted.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Logic.GeneralLedger;
using Dallanix.Logic.GeneralLedger.Interfaces;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dallanix.Logic.GeneralLedger
{
    public class BankTransferCreditRule : IRuleEngine<BankTransfer, Data.Models.Mongo.MongoDocument>
    {
        private IBookOfAccountService<BankTransfer, Data.Models.Mongo.MongoDocument> _bookService;
        private List<Rule> rules;
        private IDataHandler<PettyCash> _pettyCashHandler;

        public BankTransferCreditRule(IBookOfAccountService<BankTransfer, Data.Models.Mongo.MongoDocument> bookService, IDataHandler<PettyCash> pettyCashHandler)
        {
            _bookService = bookService;
            _pettyCashHandler = pettyCashHandler;
            // There is only one condition and no MethodPayment check, so this rule fires for both
            // the Transfer and TransferPettyCash methods matched by the debit rules.
            rules = new List<Rule>()
            {
                new Rule("Current.BankTransferType", System.Linq.Expressions.ExpressionType.Equal, ((int)BankTransferType.Transfer).ToString())
            };
        }

        public void Compile(IDocumentModel<BankTransfer, Data.Models.Mongo.MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            if (RuleEngine.CompileRule<IDocumentModel<BankTransfer, Data.Models.Mongo.MongoDocument>>(rules).All(rule => rule(document)))
            {
                _bookService.GLdocumentType = DocumentTypes.MoveMoney;
                _bookService.DocumentDate = document.Current.DocumentDate;
                // FromBankingChannelId must hold a value, because .Value on an empty id throws
                // before anything is posted.
                var TransferBankId = Convert.ToInt64(document.Current.FromBankingChannelId.Value);
                var pettyCash = _pettyCashHandler.Find(
                    b => b.Id == TransferBankId,
                    c => c.ChartOfAccount);
                long chartOfAccountId;
                if ( pettyCash != null)
                {
                    // The found record is attached to the document in memory, so later code that
                    // reads FromBankingChannel sees it.
                    document.Current.FromBankingChannel = pettyCash;
                    // System key 156 is the fallback both here, when the record has no chart of
                    // account, and in the else branch, when no petty cash record matches the id.
                    chartOfAccountId = (pettyCash.ChartOfAccount != null ? pettyCash.ChartOfAccount.Id : _systemChartOfAccounts[156]);
                }
                else
                {
                    chartOfAccountId = _systemChartOfAccounts[156];
                }
                _bookService.AddCredit(document,
                    chartOfAccountId,
                    document.Current.Amount); 

            }
        }
    }
}
