/*
 * Books the ledger lines for a batch tax filing paid by bank transfer. Once the Paid,
 * positive-Value and Transfer-method rules all hold, Compile sets the payment date, GL document
 * type and VAT flag on the shared book service. It then resolves the paying bank's ledger account,
 * falling back to the system entry keyed 111, and credits the collected amount there. A non-zero
 * Charge is then booked as a debit to the entry keyed 114 and an equal credit to the same bank
 * account.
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
    public class BatchTaxFilingPaidTransferRules : IRuleEngine<BatchTaxFiling, MongoDocument>
    {
        private IBookOfAccountService<BatchTaxFiling, MongoDocument> _bookService;
        private List<Rule> rules;

        private IDataHandler<BankAccount> _bankAccountHandler;
        private IContactService _contactService;
        public BatchTaxFilingPaidTransferRules(IBookOfAccountService<BatchTaxFiling, MongoDocument> bookService
            , IDataHandler<BankAccount> bankAccountHandler
            , IContactService contactService
            )
        {
            _bookService = bookService;
            rules = new List<Rule> {
                                        new Rule("Current.Status",ExpressionType.Equal,((int)BatchTaxFilingStatus.Paid).ToString()),
                                        new Rule("Current.Value",ExpressionType.GreaterThan,"0") ,
                                        new Rule("Current.MethodPayment.Value",ExpressionType.Equal,((int)BillPaymentMethods.Transfer).ToString())
                                    };
            _contactService = contactService;
            _bankAccountHandler = bankAccountHandler;
        }

        public void Compile(IDocumentModel<BatchTaxFiling, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            var allow = RuleEngine.CompileRule<IDocumentModel<BatchTaxFiling, MongoDocument>>(rules).All(rule => rule(document));

            if (allow)
            {
                _bookService.IsPurchaseVATExtra = true;
                _bookService.DocumentDate = document.Current.DatePayment.Value;
                _bookService.GLdocumentType = DocumentTypes.GL;
                // A null BankAccountId converts to 0 and is looked up anyway. A bank that is not
                // found, or lacks a ChartOfAccount, falls back to 111.
                var TransferBankId = Convert.ToInt64(document.Current.BankAccountId);
                var bank = _bankAccountHandler.Find((b) => b.Id == TransferBankId, c => c.ChartOfAccount);
                long bankId = bank != null ? bank.ChartOfAccount != null ? bank.ChartOfAccount.Id : _systemChartOfAccounts[111] : _systemChartOfAccounts[111];
                _bookService.AddCredit(document, bankId, document.Current.Collected.ToRounding(2));

                // Only non-null, non-zero charges post. With Collected 500 and Charge 5, the bank
                // account receives two credits, 500 and 5, and the entry keyed 114 receives a
                // debit of 5.
                if (document.Current.Charge != null && document.Current.Charge != 0)
                {
                    _bookService.AddDebit(document, _systemChartOfAccounts[114], document.Current.Charge.Value);
                    _bookService.AddCredit(document, bankId, document.Current.Charge.Value);
                }
            }
        }
    }
}
