/*
 * Debits the withholding tax account for a published, non-deleted invoice with a positive
 * PaymentWithHeld and a credit type other than Cash or BankTransferSME. The rule list is built
 * once and reused unchanged. There is no previous-status rule and no IsBLAccountingRule check.
 * GLdocumentType and DocumentDate are not set here, so the book service keeps whatever values it
 * already holds.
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
    public class TaxInvoiceWithHeldTax : IRuleEngine<Data.Invoice, Data.Models.Mongo.MongoDocument>
    {
        private IBookOfAccountService<Data.Invoice, Data.Models.Mongo.MongoDocument> _bookService;
        private List<Rule> _rules;

        public TaxInvoiceWithHeldTax(IBookOfAccountService<Data.Invoice, Data.Models.Mongo.MongoDocument> bookService)
        {
            this._bookService = bookService;
            // The GreaterThan comparison against "0" keeps zero and negative withholding amounts
            // from matching.
            this._rules = new List<Rule>
            {
                new Rule("CurrentJson.CreditType",ExpressionType.NotEqual , ((int)CreditTypes.Cash).ToString()),
                new Rule("CurrentJson.CreditType",ExpressionType.NotEqual , ((int)CreditTypes.BankTransferSME).ToString()),
                new Rule("Current.Status",ExpressionType.Equal ,((int)InvoiceStatus.Published).ToString()),
                new Rule("Current.PaymentWithHeld",ExpressionType.GreaterThan ,"0"),
                new Rule("Current.IsDelete",ExpressionType.Equal ,"false")
            };
        }

        public void Compile(Data.Models.DocumentModels.IDocumentModel<Data.Invoice, Data.Models.Mongo.MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, Logic.Models.DocumentSummary documentSummary, int previouseStatus)
        {
            var matched = RuleEngine.CompileRule<Data.Models.DocumentModels.IDocumentModel<Data.Invoice, Data.Models.Mongo.MongoDocument>>(this._rules).All(rule => rule(document));
            if (matched)
            {
                // Posts the withholding amount rounded to two places. No credit is added in this
                // method.
                _bookService.AddDebit(document, _systemChartOfAccounts[(int)AccountTypeMapping.WithHeldTax], document.Current.PaymentWithHeld.ToRounding(2));
            }
        }
    }
}
