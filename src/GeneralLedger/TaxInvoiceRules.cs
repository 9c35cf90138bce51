/*
 * Holds five tax-invoice posting rules, each pairing a fixed list of field rules with one debit on
 * the shared book service. Compile evaluates every rule against the document and, only when all
 * pass, sets the ledger document type and date and adds a debit. The cash-on-hand and credit rules
 * also require the current status to equal the caller's previous status, and they debit the grand
 * total on the publish date. The cash, cheque and transfer rules require status Paid and a
 * matching payment method, and they debit Collected on the payment date.
 */
using Dallanix.Data;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.GeneralLedger.Interfaces;
using Dallanix.Logic.GeneralLedger.Models;
using Dallanix.Logic.Models;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Dallanix.Logic.GeneralLedger
{
   
    /// <summary>
    /// Debits cash on hand for an invoice that is not paid, voided or deleted and whose credit type
    /// is not a cheque type, choosing between the accounts mapped to keys 130 and 149.
    /// </summary>
    public class TaxInvoiceDebitCashOnHand : IRuleEngine<Invoice, MongoDocument>
    {
        private IBookOfAccountService<Invoice, MongoDocument> _bookService;
        private List<Rule> _rules;
        public TaxInvoiceDebitCashOnHand(IBookOfAccountService<Invoice, MongoDocument> bookService)
        {
            _bookService = bookService;
            _rules = new List<Rule>
            {
                new Rule("CurrentJson.CreditType", System.Linq.Expressions.ExpressionType.NotEqual,((int)CreditTypes.ChequeIsNotDue).ToString()),
                new Rule("CurrentJson.CreditType", System.Linq.Expressions.ExpressionType.NotEqual,((int)CreditTypes.ChequeDue).ToString()),
                new Rule("Current.Status", System.Linq.Expressions.ExpressionType.NotEqual,((int)InvoiceStatus.Voided).ToString()),
                new Rule("Current.Status", System.Linq.Expressions.ExpressionType.NotEqual,((int)InvoiceStatus.Paid).ToString()),
                new Rule("Current.IsDelete", System.Linq.Expressions.ExpressionType.Equal,"false"),
            };
        }
        public void Compile(IDocumentModel<Invoice, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            // The previous-status rule is added to a copy so the shared field list does not grow
            // by one rule on every call. It passes only when the current status equals
            // previouseStatus: previous Awaiting with current Awaiting passes, but previous
            // Awaiting with current Approved skips the debit.
            var compileRules = new List<Rule>(_rules) { new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal, previouseStatus.ToString()) };
            // CompileRule runs on every call, and All stops at the first rule that fails.
            var isValidate = RuleEngine.CompileRule<IDocumentModel<Invoice, MongoDocument>>(compileRules)
                .All(rule => rule.Invoke(document));

            if (isValidate)
            {
                _bookService.GLdocumentType = DocumentTypes.JournalDocumentType;
                _bookService.DocumentDate = document.Current.PublishedOn;
                // The book service is asked only in Edit mode. When IsContainCashOnHand is true
                // for this invoice id and key 130's account, the debit goes to that account;
                // otherwise, including every Create, it goes to key 149's. A key missing from the
                // map throws KeyNotFoundException.
                if (mode == CreateUpdateMode.Edit && _bookService.IsContainCashOnHand(document.Current.Id, DocumentTypes.InvoiceDocumentType, _systemChartOfAccounts[130]))
                {
                    _bookService.AddDebit(document, _systemChartOfAccounts[130], documentSummary.GrandTotal, string.Empty, string.Empty);
                }
                else
                {
                    _bookService.AddDebit(document, _systemChartOfAccounts[149], documentSummary.GrandTotal, string.Empty, string.Empty);
                }
            }
        }
    }
    /// <summary>
    /// Debits key 101's account with the grand total in the sales journal, for an undeleted,
    /// non-voided invoice whose credit type is neither NotCredit nor Credit.
    /// </summary>
    public class TaxInvoiceCreditRules : IRuleEngine<Invoice, MongoDocument>
    {
        private IBookOfAccountService<Invoice, MongoDocument> _bookService;
        private List<Rule> rules;
        public TaxInvoiceCreditRules(IBookOfAccountService<Invoice, MongoDocument> bookService)
        {
            _bookService = bookService;
            rules = new List<Rule>
            {
                new Rule("CurrentJson.CreditType", System.Linq.Expressions.ExpressionType.NotEqual,((int)CreditTypes.NotCredit).ToString()),
                new Rule("CurrentJson.CreditType", System.Linq.Expressions.ExpressionType.NotEqual,((int)CreditTypes.Credit).ToString()),
                new Rule("Current.Status", System.Linq.Expressions.ExpressionType.NotEqual,((int)InvoiceStatus.Voided).ToString()),
                new Rule("Current.IsDelete", System.Linq.Expressions.ExpressionType.Equal,"false"),
            };
        }
        public void Compile(IDocumentModel<Invoice, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            // As in the cash-on-hand rule, the previous-status rule goes onto a copy so the field
            // list stays fixed across calls.
            var compileRules = new List<Rule>(rules) { new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal, previouseStatus.ToString()) };
            var isValidate = RuleEngine.CompileRule<IDocumentModel<Invoice, MongoDocument>>(compileRules)
                .All(rule => rule.Invoke(document));
            // Also skipped while IsBLAccountingRule is set. The flag lives on the shared book
            // service, not on the document, and Rerun clears it before compiling.
            if (isValidate && !_bookService.IsBLAccountingRule)
            {
                _bookService.GLdocumentType = DocumentTypes.SalesJournalDocumentType;
                _bookService.DocumentDate = document.Current.PublishedOn;
                // The grand total passes through ToRounding(2) here, while the cash-on-hand debit
                // posts it unchanged.
                _bookService.AddDebit(document, _systemChartOfAccounts[101], documentSummary.GrandTotal.ToRounding(2), string.Empty, string.Empty);
            }
        }
    }

    /// <summary>
    /// Debits key 100's account with Collected for a Paid, undeleted, cash-paid invoice whose
    /// credit type is not a cheque type. No previous-status rule applies, so it fires on every
    /// compile of such an invoice.
    /// </summary>
    public class TaxInvoiceInvoiceCashRules : IRuleEngine<Invoice, MongoDocument>
    {
        private IBookOfAccountService<Invoice, MongoDocument> _bookService;
        private List<Rule> rules;
        public TaxInvoiceInvoiceCashRules(IBookOfAccountService<Invoice, MongoDocument> bookService)
        {
            _bookService = bookService;
            rules = new List<Rule>
            {
                new Rule("CurrentJson.CreditType", System.Linq.Expressions.ExpressionType.NotEqual,((int)CreditTypes.ChequeIsNotDue).ToString()),
                new Rule("CurrentJson.CreditType", System.Linq.Expressions.ExpressionType.NotEqual,((int)CreditTypes.ChequeDue).ToString()),
                new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal,((int)InvoiceStatus.Paid).ToString()),
                new Rule("Current.MethodPayment.Value", System.Linq.Expressions.ExpressionType.Equal,((int)PaymentMethod.Cash).ToString()),
                new Rule("Current.IsDelete", System.Linq.Expressions.ExpressionType.Equal,"false"),
            };
        }
        public void Compile(IDocumentModel<Invoice, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            var isValidate = RuleEngine.CompileRule<IDocumentModel<Invoice, MongoDocument>>(rules)
                .All(rule => rule.Invoke(document));

            if (isValidate)
            {
                _bookService.GLdocumentType = DocumentTypes.JournalDocumentType;
                // DatePayment.Value throws if a paid invoice has no payment date. The amount is
                // Collected, not GrandTotal.
                _bookService.DocumentDate = document.Current.DatePayment.Value;
                _bookService.AddDebit(document, _systemChartOfAccounts[100], document.Current.Collected.ToRounding(2), string.Empty, string.Empty);
            }
        }
    }
    /// <summary>
    /// Uses the same conditions as the cash rule but for cheque payments, and picks the debit
    /// account from the cheque date.
    /// </summary>
    public class TaxInvoiceChequeRules : IRuleEngine<Invoice, MongoDocument>
    {
        private IBookOfAccountService<Invoice, MongoDocument> _bookService;
        private List<Rule> rules;
        public TaxInvoiceChequeRules(IBookOfAccountService<Invoice, MongoDocument> bookService)
        {
            _bookService = bookService;
            rules = new List<Rule>
            {
                new Rule("CurrentJson.CreditType", System.Linq.Expressions.ExpressionType.NotEqual,((int)CreditTypes.ChequeIsNotDue).ToString()),
                new Rule("CurrentJson.CreditType", System.Linq.Expressions.ExpressionType.NotEqual,((int)CreditTypes.ChequeDue).ToString()),
                new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal,((int)InvoiceStatus.Paid).ToString()),
                new Rule("Current.MethodPayment.Value", System.Linq.Expressions.ExpressionType.Equal,((int)PaymentMethod.Cheque).ToString()),
                new Rule("Current.IsDelete", System.Linq.Expressions.ExpressionType.Equal,"false"),
            };
        }
        public void Compile(IDocumentModel<Invoice, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            var isValidate = RuleEngine.CompileRule<IDocumentModel<Invoice, MongoDocument>>(rules)
                .All(rule => rule.Invoke(document));

            if (isValidate)
            {
                // This holds a key into the chart-of-accounts map, not an account id. Only the
                // cheque date's time is dropped: a cheque on day 15 against payment at 10:00 on
                // day 10 gives key 110. A cheque on day 10 against the same payment, or no cheque
                // date at all, gives 109.
                var SystemChartOfAccountId = 0;
                if (document.Current.CheckDatePaid.HasValue)
                {
                    if (document.Current.CheckDatePaid.Value.Date > document.Current.DatePayment.Value)
                    {
                        SystemChartOfAccountId = 110;
                    }
                    else { SystemChartOfAccountId = 109; }
                }else { SystemChartOfAccountId = 109; }
                 
                _bookService.GLdocumentType = DocumentTypes.JournalDocumentType;
                _bookService.DocumentDate = document.Current.DatePayment.Value;
                _bookService.AddDebit(document, _systemChartOfAccounts[SystemChartOfAccountId], document.Current.Collected.ToRounding(2), string.Empty, string.Empty);
            }
        }
    }
    /// <summary>
    /// Debits the ledger account linked to the invoice's bank account for a Paid, undeleted
    /// transfer payment, falling back to key 111's account.
    /// </summary>
    public class TaxInvoiceTransferRules : IRuleEngine<Invoice, MongoDocument>
    {
        private IBookOfAccountService<Invoice, MongoDocument> _bookService;
        private IDataHandler<BankAccount> _bankAccountHandler;
        private List<Rule> rules;
        public TaxInvoiceTransferRules(IBookOfAccountService<Invoice, MongoDocument> bookService, IDataHandler<BankAccount> bankAccountHandler)
        {
            _bankAccountHandler = bankAccountHandler;
            _bookService = bookService;
            rules = new List<Rule>
            {
                new Rule("CurrentJson.CreditType", System.Linq.Expressions.ExpressionType.NotEqual,((int)CreditTypes.ChequeIsNotDue).ToString()),
                new Rule("CurrentJson.CreditType", System.Linq.Expressions.ExpressionType.NotEqual,((int)CreditTypes.ChequeDue).ToString()),
                new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal,((int)InvoiceStatus.Paid).ToString()),
                new Rule("Current.MethodPayment.Value", System.Linq.Expressions.ExpressionType.Equal,((int)PaymentMethod.Transfer).ToString()),
                new Rule("Current.IsDelete", System.Linq.Expressions.ExpressionType.Equal,"false"),
            };
        }
        public void Compile(IDocumentModel<Invoice, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            var isValidate = RuleEngine.CompileRule<IDocumentModel<Invoice, MongoDocument>>(rules)
                .All(rule => rule.Invoke(document));

            if (isValidate)
            {
                var TransferBankId = Convert.ToInt64(document.Current.BankAccountId);
                // The lookup loads the bank account together with its ChartOfAccount so the linked
                // account id can be read below.
                var bankAccBank = _bankAccountHandler.Find(b => b.Id == TransferBankId, c => c.ChartOfAccount);

                // Unlike the cheque rule, this holds the account id itself, not a map key.
                long SystemChartOfAccountId;
                if (bankAccBank != null)
                {
                    // Falls back to key 111's account when the bank account exists but has no
                    // linked chart of account. A bank id that matches nothing also gets 111, in
                    // the else branch.
                    SystemChartOfAccountId = bankAccBank?.ChartOfAccount?.Id ?? _systemChartOfAccounts[111];
                }
                else
                    SystemChartOfAccountId = _systemChartOfAccounts[111];


                _bookService.GLdocumentType = DocumentTypes.JournalDocumentType;
                _bookService.DocumentDate = document.Current.DatePayment.Value;
                _bookService.AddDebit(document, SystemChartOfAccountId, document.Current.Collected.ToRounding(2), string.Empty, string.Empty);
            }
        }
    }
}
