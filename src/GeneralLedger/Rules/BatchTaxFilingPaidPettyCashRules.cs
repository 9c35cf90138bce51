/*
 * Books the ledger lines for a batch tax filing paid from petty cash. When the status is Paid,
 * Value is positive and the method is PettyCash, Compile sets up the shared book service and
 * resolves the petty cash fund's account, falling back to the system entry keyed 156. It then
 * credits the collected amount to that account. A non-zero Charge adds a debit to the entry keyed
 * 114 and a matching credit to the same petty cash account.
 */
using Dallanix.Data;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Logic.GeneralLedger.Rules
{
    public class BatchTaxFilingPaidPettyCashRules : IRuleEngine<BatchTaxFiling, MongoDocument>
    {
        private IBookOfAccountService<BatchTaxFiling, MongoDocument> _bookService;
        private List<Rule> rules;

        private IDataHandler<Data.Models.PettyCash> _pettyCashHandler;
        private IContactService _contactService;
        public BatchTaxFilingPaidPettyCashRules(IBookOfAccountService<BatchTaxFiling, MongoDocument> bookService
            , IDataHandler<Data.Models.PettyCash> pettyCashHandler
            , IContactService contactService
            )
        {
            _bookService = bookService;
            _pettyCashHandler = pettyCashHandler;
            _contactService = contactService;
            rules = new List<Rule> {
                                        new Rule("Current.Status",ExpressionType.Equal,((int)BatchTaxFilingStatus.Paid).ToString()),
                                        new Rule("Current.Value",ExpressionType.GreaterThan,"0"),
                                        new Rule("Current.MethodPayment.Value",ExpressionType.Equal,((int)BillPaymentMethods.PettyCash).ToString())
                                    };
        }

        public void Compile(IDocumentModel<BatchTaxFiling, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            var allow = RuleEngine.CompileRule<IDocumentModel<BatchTaxFiling, MongoDocument>>(rules).All(rule => rule(document));

            if (allow)
            {
                _bookService.IsPurchaseVATExtra = true;
                _bookService.DocumentDate = document.Current.DatePayment.Value;
                _bookService.GLdocumentType = DocumentTypes.GL;
                // A null PettyCashId converts to 0 and is still passed to the lookup.
                var pettyCashId = Convert.ToInt64(document.Current.PettyCashId);
                var pettyCash = _pettyCashHandler.Find((b) => b.Id == pettyCashId, c => c.ChartOfAccount);
                // Falls back to 156 when the fund is not found or has no ChartOfAccount. Both the
                // collected credit and any charge credit reuse this account.
                long pettyCashChartId = pettyCash != null ? pettyCash.ChartOfAccount != null ? pettyCash.ChartOfAccount.Id : _systemChartOfAccounts[156] : _systemChartOfAccounts[156];
                _bookService.AddCredit(document, pettyCashChartId, document.Current.Collected.ToRounding(2));

                // A null or zero Charge skips the pair. For example, a Charge of 12.50 debits
                // 12.50 to the entry keyed 114 and credits 12.50 to the fund, unrounded.
                if (document.Current.Charge != null && document.Current.Charge != 0)
                {
                    _bookService.AddDebit(document, _systemChartOfAccounts[114], document.Current.Charge.Value);
                    _bookService.AddCredit(document, pettyCashChartId, document.Current.Charge.Value);
                }
            }
        }
    }
}
