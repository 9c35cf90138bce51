/*
 * Books the ledger lines for a batch tax filing paid by cheque. Once the Paid, positive-Value and
 * Cheque-method rules all hold, Compile takes the account to credit from the filing's cheque
 * record, falling back to the system entry keyed 125, and credits the collected amount to it. When
 * the filing also carries a non-zero Charge, Compile resolves a bank account in the same way, with
 * fallback 111. It then debits the charge to the entry keyed 114 and credits the same sum to that
 * bank account.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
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
    public class BatchTaxFilingPaidChequeRules : IRuleEngine<BatchTaxFiling, MongoDocument>
    {
        private IBookOfAccountService<BatchTaxFiling, MongoDocument> _bookService;
        private List<Rule> rules;

        private IDataHandler<Data.Models.Cheque> _chequeHandler;
        private IDataHandler<BankAccount> _bankAccountHandler;
        private IContactService _contactService;
        public BatchTaxFilingPaidChequeRules(IBookOfAccountService<BatchTaxFiling, MongoDocument> bookService
            , IDataHandler<BankAccount> bankAccountHandler
            , IDataHandler<Data.Models.Cheque> chequeHandler
            , IContactService contactService
            )
        {
            _bookService = bookService;
            rules = new List<Rule> {
                                        new Rule("Current.Status",ExpressionType.Equal,((int)BatchTaxFilingStatus.Paid).ToString()),
                                        new Rule("Current.Value",ExpressionType.GreaterThan,"0"),
                                        new Rule("Current.MethodPayment.Value",ExpressionType.Equal,((int)BillPaymentMethods.Cheque).ToString())
                                    };
            _chequeHandler = chequeHandler;
            _contactService = contactService;
            _bankAccountHandler = bankAccountHandler;
        }

        public void Compile(IDocumentModel<BatchTaxFiling, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            var allow = RuleEngine.CompileRule<IDocumentModel<BatchTaxFiling, MongoDocument>>(rules).All(rule => rule(document));

            if (allow)
            {
                // The fallback is read first, so the dictionary must hold key 125 even when the
                // cheque has its own account; a missing key throws.
                var chequeCOA = _systemChartOfAccounts[125];
                // With no ChequeId, or a cheque that cannot be found or has no ChartOfAccount, the
                // credit goes to the system entry keyed 125.
                if (document.Current.ChequeId != null)
                {
                    var chequeId = document.Current.ChequeId.Value;
                    var cheque = _chequeHandler.Find(b => b.Id == chequeId, c => c.ChartOfAccount);
                    if (cheque != null)
                    {
                        chequeCOA = cheque.ChartOfAccount != null ? cheque.ChartOfAccount.Id : _systemChartOfAccounts[125];
                    }
                    else
                    {
                        chequeCOA = _systemChartOfAccounts[125];
                    }
                }
                // Collected is credited here, not Value, rounded to two places; for example
                // 1234.567 becomes 1234.57.
                _bookService.AddCredit(document, chequeCOA, document.Current.Collected.ToRounding(2));

                // A null or zero Charge skips the pair. Any other value, negative included, is
                // booked unrounded.
                if (document.Current.Charge != null && document.Current.Charge != 0)
                {
                    // A null bank id converts to 0 before the lookup. When no bank is found, or it
                    // has no ChartOfAccount, the system entry keyed 111 is credited instead.
                    var TransferBankId = Convert.ToInt64(document.Current.BankAccountId);
                    var bank = _bankAccountHandler.Find((b) => b.Id == TransferBankId, c => c.ChartOfAccount);
                    long bankId = bank != null ? bank.ChartOfAccount != null ? bank.ChartOfAccount.Id : _systemChartOfAccounts[111] : _systemChartOfAccounts[111];
                    _bookService.IsPurchaseVATExtra = true;
                    _bookService.DocumentDate = document.Current.DatePayment.Value;
                    _bookService.GLdocumentType = DocumentTypes.GL;
                    // Example: a Charge of 15 debits 15 to the entry keyed 114 and credits 15 to
                    // the resolved bank account, so the charge lines balance on their own.
                    _bookService.AddDebit(document, _systemChartOfAccounts[114], document.Current.Charge.Value);
                    _bookService.AddCredit(document, bankId, document.Current.Charge.Value);
                }
            }
        }
    }
}
