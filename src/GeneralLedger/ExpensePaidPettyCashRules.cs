/*
 * Posts the payment-side ledger lines for an expense paid from petty cash, once the document is in
 * Payment status, marked as a petty-cash payment and not deleted. Compile always looks up the
 * petty-cash record and credits its chart-of-account id, or the WT156 system account, with the
 * collected amount. Withheld tax goes to its own account only when exactly one withholding type
 * applies. A non-zero charge is posted as a WT114 debit against that same petty-cash account.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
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
    public class ExpensePaidPettyCashRules : IRuleEngine<ExpenseList, MongoDocument>
    {
        private IBookOfAccountService<ExpenseList, MongoDocument> _bookService;
        /// <summary>
        /// Compile needs every one of these conditions to hold; each compares a property path on
        /// the document model with a string form of the expected value.
        /// </summary>
        private List<Rule> rules;
        private IDataHandler<PettyCash> _pettyCashHandler;
        private IContactService _contactService;
        public ExpensePaidPettyCashRules(IBookOfAccountService<ExpenseList, MongoDocument> bookService, IContactService contactService, IDataHandler<PettyCash> pettyCashHandler)
        {
            _bookService = bookService;
            _pettyCashHandler = pettyCashHandler;
            _contactService = contactService;
            rules = new List<Rule>()
           {
                new Rule("Current.Status", ExpressionType.Equal, $"{(int)ExpenseListStatus.Payment}"),
                new Rule("Current.MethodPayment.Value", ExpressionType.Equal, $"{(int)EnumMethodPayment.PettyCash}"),
                new Rule("Current.IsDelete", ExpressionType.Equal, $"false")
           };
        }
        public void Compile(IDocumentModel<ExpenseList, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            // A failing rule skips all postings, so a deleted or differently paid document adds no
            // lines here.
            if (RuleEngine.CompileRule<IDocumentModel<ExpenseList, MongoDocument>>(rules).All(rule => rule(document)))
            {
                // There is no empty-id check: Convert.ToInt64 turns a null id into 0, and when no
                // record is found or it has no account, WT156 is used instead.
                var pettyCashId = Convert.ToInt64(document.Current.PettyCashId);
                var pettyCash = _pettyCashHandler.Find(b => b.Id == pettyCashId , c => c.ChartOfAccount);
                var chartOfAccountPettyCash = 0L;
                if (pettyCash != null)
                {
                    chartOfAccountPettyCash = pettyCash.ChartOfAccount != null ? pettyCash.ChartOfAccount.Id : _systemChartOfAccounts[(int)EnumWellknownСhartOfAccount.WT156];
                }
                else
                {
                    chartOfAccountPettyCash = _systemChartOfAccounts[(int)EnumWellknownСhartOfAccount.WT156];
                }

                // Example: Collected 950.00 and PaymentWithHeld 50.00 with one withholding type
                // credit 50.00 to that type's account and 950.00 to petty cash.
                if (document.Current.PaymentWithHeld > 0)
                {
                    var contact = _contactService.GetContactById(document.Current.ContactId);
                    var typewht = document.GetWHTType(contact);
                    if (typewht.Count() == 1)
                    {
                        ChartOfAccountId type = typewht.First();
                        _bookService.AddCredit(document, _systemChartOfAccounts[(int)type], document.Current.PaymentWithHeld.ToRounding(2));
                        _bookService.AddCredit(document, chartOfAccountPettyCash, document.Current.Collected.ToRounding(2));
                    }
                    else
                    {
                        // Flags the document when zero or several withholding types come back; the
                        // whole 1000.00 of the example above is then credited to petty cash in one
                        // line.
                        document.Current.RuleCompileStatus = RuleCompileStatus.มีค้างชำระ;
                        _bookService.AddCredit(document, chartOfAccountPettyCash, document.Current.Collected.ToRounding(2) + document.Current.PaymentWithHeld.ToRounding(2));
                    }
                }
                else
                {
                    _bookService.AddCredit(document, chartOfAccountPettyCash, document.Current.Collected.ToRounding(2));
                }

                // Null and zero charges are skipped; any other value posts a matching unrounded
                // debit to WT114 and credit to petty cash, e.g. Charge 10 moves 10 on each side.
                if (document.Current.Charge != null && document.Current.Charge != 0)
                {
                    _bookService.AddDebit(document, _systemChartOfAccounts[(int)EnumWellknownСhartOfAccount.WT114], document.Current.Charge.Value);
                    _bookService.AddCredit(document, chartOfAccountPettyCash, document.Current.Charge.Value);
                }
            }
        }
    }
}
