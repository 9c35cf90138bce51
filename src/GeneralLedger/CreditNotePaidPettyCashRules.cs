/*
 * Books the general-ledger lines for a paid credit note settled from petty cash. The path matches
 * the other-channel rules, but the rules require the PettyCash payment method. The credit account
 * comes from the petty cash record named on the document, or from the system account keyed 156
 * when that record or its chart account is missing. When all rules pass, the grand total is
 * debited, and withholding, the collected amount and any charge are credited through the shared
 * book service.
 */
using Dallanix.Data;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Logic.GeneralLedger
{
    public class CreditNotePaidPettyCashRules : IRuleEngine<CreditNote, MongoDocument>
    {
        private IBookOfAccountService<CreditNote, MongoDocument> _bookService;
        private List<Rule> rules;
        private IDataHandler<Data.Models.PettyCash> _pettyCashHandler;
        private IContactService _contactService;
        public CreditNotePaidPettyCashRules(IBookOfAccountService<CreditNote, MongoDocument> bookService, IContactService contactService
            , IDataHandler<Data.Models.PettyCash> pettyCashHandler)
        {
            _bookService = bookService;
            _pettyCashHandler = pettyCashHandler;
            _contactService = contactService;
            // The three rules all must hold: status Paid, payment method PettyCash, and IsDelete
            // false; enum values are compared as their integer text.
            this.rules = new List<Rule>() {
               new Rule("Current.Status",ExpressionType.Equal,((int)CreditNoteStatus.Paid).ToString()),
               new Rule("Current.MethodPayment.Value",ExpressionType.Equal,((int)MethodPayments.PettyCash).ToString()),
               new Rule("Current.IsDelete",ExpressionType.Equal,"false")
            };
        }

        public void Compile(IDocumentModel<CreditNote, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            // If any predicate fails, Compile returns without touching the book service, so
            // another engine can handle the document.
            if (RuleEngine.CompileRule<IDocumentModel<CreditNote, MongoDocument>>(rules).All((rule) => rule(document)))
            {
                _bookService.GLdocumentType = DocumentTypes.CreditNote;
                // The payment date becomes the posting date, and the cast fails when it is not
                // set.
                _bookService.DocumentDate = (DateTime)document.Current.DatePayment;
                // A null petty cash id converts to 0 before the lookup.
                var pettyCashId = Convert.ToInt64(document.Current.PettyCashId);
                var pettyCash = _pettyCashHandler.Find(b => b.Id == pettyCashId, c => c.ChartOfAccount);
                long chartOfAccountId = 0;
                // Fallback to the account keyed 156 covers both a petty cash record that is not
                // found and one with no linked chart account.
                if (pettyCash != null)
                {
                    chartOfAccountId = pettyCash.ChartOfAccount != null ? pettyCash.ChartOfAccount.Id : _systemChartOfAccounts[156];
                }
                else
                {
                    chartOfAccountId = _systemChartOfAccounts[156];
                }
                _bookService.AddDebit(document, _systemChartOfAccounts[101], documentSummary.GrandTotal);
                // Only a positive withheld amount looks up the contact and adds the withholding
                // credit; otherwise the collected amount is the single credit after the debit.
                if (document.Current.PaymentWithHeld > 0)
                {
                    Contact contact = null;
                    contact = _contactService.GetContactById(document.Current.ContactId);
                    // Withholding goes to 121 for customers (juristic) and to 122 for any other
                    // contact group, as the withholding tax rules book it.
                    if (contact.ContactGroup != ContactGroups.Customer)
                        _bookService.AddCredit(document, _systemChartOfAccounts[122], document.Current.PaymentWithHeld.ToRounding());
                    else
                        _bookService.AddCredit(document, _systemChartOfAccounts[121], document.Current.PaymentWithHeld.ToRounding());

                    _bookService.AddCredit(document, chartOfAccountId, document.Current.Collected.ToRounding());

                }
                else
                {
                    _bookService.AddCredit(document, chartOfAccountId, document.Current.Collected.ToRounding());

                }
                // Null and zero charges both skip this; any other value adds a debit to the
                // account keyed 114 and an equal credit to the petty cash account.
                if (document.Current.Charge != null)
                {
                    if (document.Current.Charge != 0)
                    {
                        _bookService.AddDebit(document, _systemChartOfAccounts[114], (decimal)document.Current.Charge);
                        _bookService.AddCredit(document, chartOfAccountId, (decimal)document.Current.Charge);
                    }
                }
            }
        }
    }
}
