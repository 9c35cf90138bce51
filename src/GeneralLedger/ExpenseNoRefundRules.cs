/*
 * Posts a VAT journal for an expense whose supplier invoice is marked no-refund. Compile copies
 * the fixed supplier-invoice rule and adds a check that Current.Status equals the previous status
 * passed in. It posts only when the invoice status is present, every rule holds and the current
 * company is VAT registered. In that case it sets the journal type and date on the book service,
 * then posts an equal debit and credit of the summary's VAT amount.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Models;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Logic.GeneralLedger
{
    public class ExpenseNoRefundRules : IRuleEngine<ExpenseList, MongoDocument>
    {
        private IBookOfAccountService<ExpenseList, MongoDocument> _bookService;
        private ICurrentProfile _currentProfile;
        private List<Rule> rules;

        public ExpenseNoRefundRules(IBookOfAccountService<ExpenseList, MongoDocument> bookService, ICurrentProfile currentProfile)
        {
            _currentProfile = currentProfile;
            _bookService = bookService;
            rules = new List<Rule>{
                new Rule("Current.SupplierInvoiceStatus.Value", ExpressionType.Equal, ((int)SupplierInvoiceStatus.NOREFUND).ToString())
            };
        }

        public void Compile(IDocumentModel<ExpenseList, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            // The status rule is added to a per-call copy of the shared list, so each Compile checks
            // only the previous status passed to that call.
            var compileRules = new List<Rule>(rules) { new Rule("Current.Status", ExpressionType.Equal, previouseStatus.ToString()) };
            var rulescompile = RuleEngine.CompileRule<IDocumentModel<ExpenseList, MongoDocument>>(compileRules);

            // SupplierInvoiceStatus is tested for null before the rules run, so a document without
            // it never reaches the rule that reads its Value.
            if (document.Current.SupplierInvoiceStatus != null && rulescompile.All(rule => rule.Invoke(document)) && _currentProfile.Company.IsVat)
            {
                _bookService.GLdocumentType = DocumentTypes.ExpenseJournal;
                _bookService.DocumentDate = document.Current.PublishedOn;
                _bookService.IsPurchaseVATExtra = true;

                //1) debits ประมาณการภาษีซีอ Vat input
                _bookService.AddDebit(document, _systemChartOfAccounts[(int)SystemChartOfAccounts.OutputVATC], documentSummary.VatRateValue.ToRounding(2));
                //2) credits ภาษีขาย  Vat priv
                _bookService.AddCredit(document, _systemChartOfAccounts[(int)SystemChartOfAccounts.OutputVAT], documentSummary.VatRateValue.ToRounding(2));
            }
        }
    }
}
