/*
 * Turns an expense document into general-ledger debit and credit lines through four rule classes
 * that share one book-of-accounts service. Each class builds a fixed list of property-path rules
 * in its constructor. On every Compile call it turns those rules into predicates over the document
 * model and adds entries only when every predicate returns true. The debit and credit rules post
 * expense, VAT and payable lines for a document waiting for payment. The payable rule debits those
 * payables back once the document is paid, and the cash rule credits cash and any withholding tax.
 * System accounts are looked up by id in the dictionary the caller passes in, so every id used
 * must be present or the dictionary indexer throws.
 */
using System.Collections.Generic;
using System.Linq;
using Dallanix.Data;
using Dallanix.Logic.Models;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Interfaces;

using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.CurrentProfile;

using Dallanix.Data.Models;

namespace Dallanix.Logic.GeneralLedger
{
    /// <summary>
    /// Debits each line's expense account for a document waiting for payment; for a VAT-registered
    /// company the VAT is split out into its own input-tax debit.
    /// </summary>
    public class ExpenseDebitRules : IRuleEngine<Data.ExpenseList, MongoDocument>
    {

        /// <summary>
        /// Shared book service; AddDebit appends to its entry list, which the caller reads back
        /// after all rules have run.
        /// </summary>
        IBookOfAccountService<Data.ExpenseList, MongoDocument> _bookService;
        ICurrentProfile _currentProfile;
        List<Rule> rules;
        public ExpenseDebitRules(
            IBookOfAccountService<Data.ExpenseList, MongoDocument> bookService,
            ICurrentProfile currentProfile)
        {
            _currentProfile = currentProfile;
            _bookService = bookService;
            // Rule values are strings, so enum conditions are written as their integer value in
            // text and the boolean as "false".
            rules = new List<Rule>()
            {
                new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal, ((int)ExpenseStatus.WaitingForPayment).ToString()),
                new Rule("Current.IsDelete", System.Linq.Expressions.ExpressionType.Equal, "false"),
            };
        }
        public void Compile(IDocumentModel<Data.ExpenseList, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            // The previous-status rule is added to a per-call copy, so only this call's previous
            // status is checked and the shared list does not grow.
            var compileRules = new List<Rule>(rules) { new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal, previouseStatus.ToString()) };
            // Produces one predicate per rule, and this happens on every call, not once per
            // instance.
            var compliedRules = RuleEngine.CompileRule<IDocumentModel<Data.ExpenseList, MongoDocument>>(compileRules);
            // A previous status of Paid blocks the debits even when all rules pass, so a settled
            // document gets no new expense debits here.
            if (previouseStatus != (int)ExpenseStatus.Paid && compliedRules.All(rule => rule(document)))
            {

                // The company profile, not the document, decides whether VAT is split out.
                if (_currentProfile.Company.IsVat)
                {
                    //add debit expense with out vat
                    documentSummary.DocumentProducItemSummary.ForEach((c) =>
                    {
                        // ExpenseDebitId is read with .Value, so every line must carry a debit
                        // account; the description fills both text arguments and is empty when
                        // missing.
                        _bookService.AddDebit(document, c.ProductItem.ExpenseDebitId.Value, c.TotalWithOutVat.ToRounding(), !string.IsNullOrEmpty(c.ProductItem.ExpenseDescription) ? c.ProductItem.ExpenseDescription : string.Empty, !string.IsNullOrEmpty(c.ProductItem.ExpenseDescription) ? c.ProductItem.ExpenseDescription : string.Empty);
                    });
                    //add debit vat
                    if (!document.Current.SupplierInvoiceStatus.HasValue || document.Current.SupplierInvoiceStatus.Value == SupplierInvoiceStatus.None)
                    {
                        // A null or None supplier invoice status debits the VAT to input tax, and
                        // any other status debits it to the awaiting input-tax account;
                        // VatRateValue comes from the document summary and is posted once, not per
                        // line.
                        _bookService.AddDebit(document, _systemChartOfAccounts[MasterChartOfAccountIds.InputTax], documentSummary.VatRateValue.ToRounding(), "", "");
                    }
                    else
                    {
                        _bookService.AddDebit(document, _systemChartOfAccounts[MasterChartOfAccountIds.InputTaxAwait], documentSummary.VatRateValue.ToRounding(), "", "");
                    }
                }
                else
                {
                    //add debit expense with vat
                    documentSummary.DocumentProducItemSummary.ForEach((c) =>
                    {

                        // Without VAT registration the VAT stays in the cost: a line of 100 plus 7
                        // VAT debits 107 to its expense account, and no input-tax line is written.
                        _bookService.AddDebit(document, c.ProductItem.ExpenseDebitId.Value, c.TotalWithVat.ToRounding(), !string.IsNullOrEmpty(c.ProductItem.ExpenseDescription) ? c.ProductItem.ExpenseDescription : string.Empty, !string.IsNullOrEmpty(c.ProductItem.ExpenseDescription) ? c.ProductItem.ExpenseDescription : string.Empty);
                    });
                }


            }
        }
    }
    /// <summary>
    /// Credits a payable for each line of a document waiting for payment, using the line's own
    /// credit account when set and the system trade-payable account otherwise.
    /// </summary>
    public class ExpenseCreditRules : IRuleEngine<Data.ExpenseList, MongoDocument>
    {

        IBookOfAccountService<Data.ExpenseList, MongoDocument> _bookService;
        List<Rule> rules;
        public ExpenseCreditRules(
            IBookOfAccountService<Data.ExpenseList, MongoDocument> bookService)
        {
            _bookService = bookService;
            rules = new List<Rule>()
            {
                new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal, ((int)ExpenseStatus.WaitingForPayment).ToString()),
                new Rule("Current.IsDelete", System.Linq.Expressions.ExpressionType.Equal, "false"),
            };
        }
        public void Compile(IDocumentModel<Data.ExpenseList, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            // The previous-status rule is added to a per-call copy here as well, so the status
            // only has to equal this call's previous status.
            var compileRules = new List<Rule>(rules) { new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal, previouseStatus.ToString()) };
            var compliedRules = RuleEngine.CompileRule<IDocumentModel<Data.ExpenseList, MongoDocument>>(compileRules);
            // Unlike the debit rule, a previous status of Paid is not excluded here.
            if (compliedRules.All(rule => rule(document)))
            {
                // Document type and date are set on the shared book service itself, not per entry,
                // before the credits are added.
                _bookService.GLdocumentType = DocumentTypes.ExpenseCancel;
                _bookService.DocumentDate = document.Current.ExpenseDate;
                documentSummary.DocumentProducItemSummary.ForEach((c) =>
                {
                    if (c.ProductItem.ExpenseCreditId.HasValue)
                    {
                        // Amounts are the VAT-inclusive line totals, each rounded on its own
                        // before being credited.
                        _bookService.AddCredit(document, c.ProductItem.ExpenseCreditId.Value, c.TotalWithVat.ToRounding(), !string.IsNullOrEmpty(c.ProductItem.ExpenseDescription) ? c.ProductItem.ExpenseDescription : string.Empty, !string.IsNullOrEmpty(c.ProductItem.ExpenseDescription) ? c.ProductItem.ExpenseDescription : string.Empty);
                    }
                    else
                    {
                        _bookService.AddCredit(document, _systemChartOfAccounts[MasterChartOfAccountIds.TradePayable], c.TotalWithVat.ToRounding(), !string.IsNullOrEmpty(c.ProductItem.ExpenseDescription) ? c.ProductItem.ExpenseDescription : string.Empty, !string.IsNullOrEmpty(c.ProductItem.ExpenseDescription) ? c.ProductItem.ExpenseDescription : string.Empty);
                    }
                });
            }
        }
    }
    /// <summary>
    /// For a paid document, debits back the same account the credit rule chose for each line,
    /// clearing the payable by the VAT-inclusive line totals.
    /// </summary>
    public class ExpenseDebitPayableRules : IRuleEngine<Data.ExpenseList, MongoDocument>
    {

        IBookOfAccountService<Data.ExpenseList, MongoDocument> _bookService;
        List<Rule> rules;
        public ExpenseDebitPayableRules(
            IBookOfAccountService<Data.ExpenseList, MongoDocument> bookService)
        {
            _bookService = bookService;
            rules = new List<Rule>()
            {
                new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal, ((int)ExpenseStatus.Paid).ToString()),
                new Rule("Current.IsDelete", System.Linq.Expressions.ExpressionType.Equal, "false"),
            };
        }
        public void Compile(IDocumentModel<Data.ExpenseList, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            // The previous-status rule is added to a per-call copy, so StatusInt only has to be
            // greater than this call's previous status.
            var compileRules = new List<Rule>(rules) { new Rule("Current.StatusInt", System.Linq.Expressions.ExpressionType.GreaterThan, previouseStatus.ToString()) };
            var compliedRules = RuleEngine.CompileRule<IDocumentModel<Data.ExpenseList, MongoDocument>>(compileRules);
            if (compliedRules.All(rule => rule(document)))
            {
                // Paid entries are dated by the payment date; DatePayment is read with .Value, so
                // a paid document must carry one.
                _bookService.GLdocumentType = DocumentTypes.ExpensePaid;
                _bookService.DocumentDate = document.Current.DatePayment.Value;
                documentSummary.DocumentProducItemSummary.ForEach((c) =>
                {
                    // The account choice mirrors ExpenseCreditRules line for line, so each payable
                    // credited there is debited here.
                    if (c.ProductItem.ExpenseCreditId.HasValue)
                    {
                        _bookService.AddDebit(document, c.ProductItem.ExpenseCreditId.Value, c.TotalWithVat.ToRounding(), !string.IsNullOrEmpty(c.ProductItem.ExpenseDescription) ? c.ProductItem.ExpenseDescription : string.Empty, !string.IsNullOrEmpty(c.ProductItem.ExpenseDescription) ? c.ProductItem.ExpenseDescription : string.Empty);
                    }
                    else
                    {
                        _bookService.AddDebit(document, _systemChartOfAccounts[MasterChartOfAccountIds.TradePayable], c.TotalWithVat.ToRounding(), !string.IsNullOrEmpty(c.ProductItem.ExpenseDescription) ? c.ProductItem.ExpenseDescription : string.Empty, !string.IsNullOrEmpty(c.ProductItem.ExpenseDescription) ? c.ProductItem.ExpenseDescription : string.Empty);
                    }
                });
            }
        }
    }
    /// <summary>
    /// Credits cash, plus any withholding tax, for a paid document whose payment method is cash.
    /// </summary>
    public class ExpensePaidCashRules : IRuleEngine<Data.ExpenseList, MongoDocument>
    {

        IBookOfAccountService<Data.ExpenseList, MongoDocument> _bookService;
        List<Rule> rules;
        IContactService _contactService;
        public ExpensePaidCashRules(
            IBookOfAccountService<Data.ExpenseList, MongoDocument> bookService,
            IContactService contactService
            )
        {
            _bookService = bookService;
            _contactService = contactService;
            rules = new List<Rule>()
            {
                new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal, ((int)ExpenseStatus.Paid).ToString()),
                new Rule("Current.MethodPayment.Value", System.Linq.Expressions.ExpressionType.Equal, ((int)PaymentMethod.Cash).ToString()),
                new Rule("Current.IsDelete", System.Linq.Expressions.ExpressionType.Equal, "false"),
            };
        }
        public void Compile(IDocumentModel<Data.ExpenseList, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            // There is no previous-status condition here: the fixed rules are compiled as they
            // are, so cash is credited whenever the document is paid by cash and not deleted.
            var compliedRules = RuleEngine.CompileRule<IDocumentModel<Data.ExpenseList, MongoDocument>>(rules);
            if (compliedRules.All(rule => rule(document)))
            {
                //credit with witholding tax
                if (document.Current.PaymentWithHeld > 0)
                {
                    // The contact is fetched only when tax was withheld, because GetWHTType takes
                    // it to find the withholding account.
                    var contact = _contactService.GetContactById(document.Current.ContactId);
                    var whtType = document.GetWHTType(contact);
                    // Exactly one withholding type is needed to know which account gets the
                    // withheld amount; zero or several go to the else branch.
                    if (whtType.Count() == 1)
                    {
                        var chartOfAccountId = whtType.First();
                        // Example: with 30 withheld and 970 collected, 30 is credited to the
                        // withholding account and 970 to cash.
                        _bookService.AddCredit(document, _systemChartOfAccounts[(int)chartOfAccountId], document.Current.PaymentWithHeld.ToRounding(), "", "");
                        _bookService.AddCredit(document, _systemChartOfAccounts[(int)ChartOfAccountId.Cash], document.Current.Collected.ToRounding(), "", "");
                    }
                    else
                    {
                        // Without a single withholding account the document is flagged Error and
                        // the whole amount goes to cash, so the same example credits 1000 to cash;
                        // each part is rounded before they are added.
                        document.Current.RuleCompileStatus = RuleCompileStatus.Error;
                        _bookService.AddCredit(document, _systemChartOfAccounts[(int)ChartOfAccountId.Cash], document.Current.Collected.ToRounding() + document.Current.PaymentWithHeld.ToRounding(), "", "");
                    }
                }
                else
                {
                    // With nothing withheld, only the collected amount is credited to cash.
                    _bookService.AddCredit(document, _systemChartOfAccounts[(int)ChartOfAccountId.Cash], document.Current.Collected.ToRounding(), "", "");
                }

            }
        }
    }
}
