/*
 * Builds VAT postings for purchase supplier invoices through two compiler services, each attaching
 * a single rule to the shared book service. PurchaseNoRefundRules posts when the invoice status is
 * ไม่สามารถเรียกเก็บเงินได้, the document status equals the previous status, and the company is
 * VAT-registered. It debits VAT_ในประเทศ and credits ใบกำกับภาษีที่ยังไม่เรียกเก็บ with the
 * summary's rounded VAT. PurchaseResetNoRefundRules fires when the previous status was
 * ไม่สามารถเรียกเก็บเงินได้ and the current one is เรียกเก็บเงินได้ก่อนกำหนด. It then voids the
 * document's PurchasesCredit and PurchasesDebit entries through VoidPayment.
 */
using Dallanix.Data;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.GeneralLedger.Interfaces;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Logic.GeneralLedger
{
    public class PurchaseSupplierInvoiceRule : RulesComplierService<Purchase, MongoDocument>, IExternalRuleComplierService<Purchase, MongoDocument>
    {
        private JournalEntryLogic _journalEntryLogic;

        public PurchaseSupplierInvoiceRule(JournalEntryLogic journalEntryLogic, ICurrentProfile currentProfile, IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler, IBookOfAccountService<Purchase, MongoDocument> bookService, IDataHandler<BankAccount> bankAccountHandler, IContactService contactService, IDocumentReferenceService documentReferenceService, IDocumentDataHandler<Purchase> documentDataHandler)
            : base(currentProfile, systemChartOfAccountHandler, documentReferenceService, documentDataHandler, bookService)
        {
            _journalEntryLogic = journalEntryLogic;
            // The profile goes to the rule so that it can check the company's IsVat flag at
            // compile time.
            Attach(new PurchaseNoRefundRules(bookService, currentProfile));
        }

    }

    public class PurchaseSupplierInvoiceResetNoRefundRule : RulesComplierService<Purchase, MongoDocument>, IExternalRuleComplierService<Purchase, MongoDocument>, IPurchaseSupplierInvoiceResetNoRefundRule
    {
        private JournalEntryLogic _journalEntryLogic;

        public PurchaseSupplierInvoiceResetNoRefundRule(JournalEntryLogic journalEntryLogic, ICurrentProfile currentProfile, IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler, IBookOfAccountService<Purchase, MongoDocument> bookService, IDataHandler<BankAccount> bankAccountHandler, IContactService contactService, IDocumentReferenceService documentReferenceService, IDocumentDataHandler<Purchase> documentDataHandler)
            : base(currentProfile, systemChartOfAccountHandler, documentReferenceService, documentDataHandler, bookService)
        {
            _journalEntryLogic = journalEntryLogic;
            Attach(new PurchaseResetNoRefundRules(bookService));
        }
    }

    public class PurchaseNoRefundRules : IRuleEngine<Purchase, MongoDocument>
    {
        private IBookOfAccountService<Purchase, MongoDocument> _bookService;
        private ICurrentProfile _currentProfile;
        private List<Rule> rules;
        public PurchaseNoRefundRules(IBookOfAccountService<Purchase, MongoDocument> bookService, ICurrentProfile currentProfile)
        {
            _currentProfile = currentProfile;
            _bookService = bookService;
            // The rule compares against the enum's integer value written as a string, for example
            // "2" for an enum value of 2.
            rules = new List<Rule>
                {
                        new Rule("Current.SupplierInvoiceStatus.Value", ExpressionType.Equal, ((int)SupplierInvoiceStatus.ไม่สามารถเรียกเก็บเงินได้).ToString()),
                };
        }

        public void Compile(IDocumentModel<Purchase, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            // The base list is copied on each call so the previous-status rule does not pile up in
            // the shared rules field over repeated calls.
            var currentRules = new List<Rule>(rules)
            {
                new Rule("Current.Status", ExpressionType.Equal, previouseStatus.ToString())
            };
            var compiledRules = RuleEngine.CompileRule<IDocumentModel<Purchase, MongoDocument>>(currentRules);
            // HasValue is tested first so that the compiled rule reading
            // SupplierInvoiceStatus.Value never runs on a null status.
            if (document.Current.SupplierInvoiceStatus.HasValue && compiledRules.All((rule) => rule(document)) && _currentProfile.Company.IsVat)
            {

                _bookService.GLdocumentType = DocumentTypes.PurchasesCredit;
                _bookService.DocumentDate = document.Current.PublishedOn;
                _bookService.IsPurchaseVATExtra = true;
                // Both sides use the same rounded VAT amount, so the entry balances; both system
                // codes must be in the dictionary or the indexer throws.
                _bookService.AddDebit(document, _systemChartOfAccounts[ChartOfAccountId.VAT_ในประเทศ.ToInt()], documentSummary.VatRateValue.ToRounding(), "", "");
                _bookService.AddCredit(document, _systemChartOfAccounts[ChartOfAccountId.ใบกำกับภาษีที่ยังไม่เรียกเก็บ.ToInt()], documentSummary.VatRateValue.ToRounding(), "", "");
            }
        }

    }

    public class PurchaseResetNoRefundRules : IRuleEngine<Purchase, MongoDocument>
    {
        private IBookOfAccountService<Purchase, MongoDocument> _bookService;
        private List<Rule> rules;
        /// <summary>
        /// Adds up the counts returned by VoidPayment across calls on this instance.
        /// </summary>
        private int rowAffected;
        public PurchaseResetNoRefundRules(IBookOfAccountService<Purchase, MongoDocument> bookService)
        {
            rules = new List<Rule>
                {
                        new Rule("Current.SupplierInvoiceStatus.Value", ExpressionType.Equal, ((int)SupplierInvoiceStatus.เรียกเก็บเงินได้ก่อนกำหนด).ToString()),

                };
            _bookService = bookService;
        }

        public void Compile(IDocumentModel<Purchase, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            var compiledRules = RuleEngine.CompileRule<IDocumentModel<Purchase, MongoDocument>>(rules);
            // The reset applies only when the previous status was ไม่สามารถเรียกเก็บเงินได้ and
            // the current rule matches เรียกเก็บเงินได้ก่อนกำหนด; here the comparison uses the
            // previous status as an integer directly instead of through a Rule.
            if (document.Current.SupplierInvoiceStatus.HasValue && previouseStatus == (int)SupplierInvoiceStatus.ไม่สามารถเรียกเก็บเงินได้ && compiledRules.All((rule) => rule(document)))
            {
                rowAffected += _bookService.VoidPayment(DocumentTypes.PurchasesCredit, DocumentTypes.PurchasesDebit, document.Current.Id);
            }
        }

    }

}
