/*
 * Holds two rule classes that post VAT entries for invoices that are neither Paid nor Published,
 * and only when the book service reports IsBLAccountingRule. Each class keeps a fixed base rule
 * list. On every Compile it copies that list and adds a rule that the current status must equal
 * the previouseStatus argument. The credit variant posts a matching VAT debit and TAXRATE credit
 * under BillingNote, and skips the pair when the VAT is zero. The cash variant posts under
 * TaxInvoice and also credits THECASH with the grand total.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Logic.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Logic.GeneralLedger
{
    public class TaxInvoiceCreditWithBillingNote : IRuleEngine<Data.Invoice, Data.Models.Mongo.MongoDocument>
    {
        private IBookOfAccountService<Data.Invoice, Data.Models.Mongo.MongoDocument> _bookService;
        private List<Rule> _rules;

        public TaxInvoiceCreditWithBillingNote(IBookOfAccountService<Data.Invoice, Data.Models.Mongo.MongoDocument> bookService)
        {

            this._bookService = bookService;
            // Excludes the BankTransfer and CreditOver60Days credit types and the Paid and
            // Published statuses, and deleted documents never match. With the per-call rule added,
            // the status must also equal previouseStatus.
            this._rules = new List<Rule>
            {
                new Rule("CurrentJson.CreditType",ExpressionType.NotEqual , ((int)CreditTypes.BankTransfer).ToString()),
                new Rule("CurrentJson.CreditType",ExpressionType.NotEqual , ((int)CreditTypes.CreditOver60Days).ToString()),
                new Rule("Current.Status",ExpressionType.NotEqual ,((int)InvoiceStatus.Paid).ToString()),
                new Rule("Current.Status",ExpressionType.NotEqual ,((int)InvoiceStatus.Published).ToString()),
                new Rule("Current.IsDelete",ExpressionType.Equal ,"false")
            };
        }

        public void Compile(Data.Models.DocumentModels.IDocumentModel<Data.Invoice, Data.Models.Mongo.MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, Logic.Models.DocumentSummary documentSummary, int previouseStatus)
        {
            // The previous-status rule is added to a per-call copy, so it applies to this call only.
            var rules = new List<Rule>(this._rules) { new Rule("Current.Status", ExpressionType.Equal, previouseStatus.ToString()) };
            // The rules are compiled again on every call, because the appended status rule differs
            // from call to call.
            var matched = RuleEngine.CompileRule<Data.Models.DocumentModels.IDocumentModel<Data.Invoice, Data.Models.Mongo.MongoDocument>>(rules).All(rule => rule(document));
            if (matched && _bookService.IsBLAccountingRule)
            {
                // Type and date are set on the shared book service before the zero check. A
                // zero-VAT match therefore still changes them while posting nothing.
                _bookService.GLdocumentType = DocumentTypes.BillingNote;
                _bookService.DocumentDate = document.Current.PublishedOn;
                
                // The check uses the same rounded value that both entries post. When entries are
                // added, the VAT debit and TAXRATE credit are always equal.
                if(documentSummary.VatRateValue.ToRounding(2) != 0)
                {
                    _bookService.AddDebit(document, _systemChartOfAccounts[(int)AccountTypeMapping.VAT], documentSummary.VatRateValue.ToRounding(2));
                    _bookService.AddCredit(document, _systemChartOfAccounts[(int)AccountTypeMapping.TAXRATE], documentSummary.VatRateValue.ToRounding(2));
                }                            

            }
        }
    }
    /// <summary>
    /// Same status and previous-status filtering as the class above. It excludes the Cash and
    /// BankTransferSME credit types instead, and posts without any zero-VAT check.
    /// </summary>
    public class TaxInvoiceCashWithBillingNote : IRuleEngine<Data.Invoice, Data.Models.Mongo.MongoDocument>
    {
        private IBookOfAccountService<Data.Invoice, Data.Models.Mongo.MongoDocument> _bookService;
        private List<Rule> _rules;

        public TaxInvoiceCashWithBillingNote(IBookOfAccountService<Data.Invoice, Data.Models.Mongo.MongoDocument> bookService)
        {
            this._bookService = bookService;
            this._rules = new List<Rule>
            {
                new Rule("CurrentJson.CreditType",ExpressionType.NotEqual , ((int)CreditTypes.Cash).ToString()),
                new Rule("CurrentJson.CreditType",ExpressionType.NotEqual , ((int)CreditTypes.BankTransferSME).ToString()),
                new Rule("Current.Status",ExpressionType.NotEqual ,((int)InvoiceStatus.Paid).ToString()),
                new Rule("Current.Status",ExpressionType.NotEqual ,((int)InvoiceStatus.Published).ToString()),
                new Rule("Current.IsDelete",ExpressionType.Equal ,"false")
            };
        }

        public void Compile(Data.Models.DocumentModels.IDocumentModel<Data.Invoice, Data.Models.Mongo.MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, Logic.Models.DocumentSummary documentSummary, int previouseStatus)
        {
            // The previous-status rule is added to a per-call copy.
            var rules = new List<Rule>(this._rules) { new Rule("Current.Status", ExpressionType.Equal, previouseStatus.ToString()) };
            var matched = RuleEngine.CompileRule<Data.Models.DocumentModels.IDocumentModel<Data.Invoice, Data.Models.Mongo.MongoDocument>>(rules).All(rule => rule(document));
            if (matched && _bookService.IsBLAccountingRule)
            {
                _bookService.GLdocumentType = DocumentTypes.TaxInvoice;
                _bookService.DocumentDate = document.Current.PublishedOn;
                // The VAT debit and TAXRATE credit are equal, so within this method the credits
                // exceed the debits by GrandTotal. GrandTotal is passed unrounded, unlike the VAT
                // figures.
                _bookService.AddDebit(document, _systemChartOfAccounts[(int)AccountTypeMapping.VAT], documentSummary.VatRateValue.ToRounding(2));
                _bookService.AddCredit(document, _systemChartOfAccounts[(int)AccountTypeMapping.THECASH], documentSummary.GrandTotal);
                _bookService.AddCredit(document, _systemChartOfAccounts[(int)AccountTypeMapping.TAXRATE], documentSummary.VatRateValue.ToRounding(2));
            }
        }
    }
}
