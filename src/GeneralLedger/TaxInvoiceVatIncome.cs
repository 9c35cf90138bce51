/*
 * Credits output VAT to the TAXRATE account for a non-deleted invoice whose current status equals
 * the previouseStatus argument. It acts only when the book service is not in IsBLAccountingRule
 * mode. It has no credit-type, payment-method or deposit filter, so only deletion, status and mode
 * decide whether it posts.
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
    public class TaxInvoiceVatIncome : IRuleEngine<Invoice, Data.Models.Mongo.MongoDocument>
    {
        private IBookOfAccountService<Invoice, Data.Models.Mongo.MongoDocument> _bookService;
        private List<Rule> _rules;
      public TaxInvoiceVatIncome(IBookOfAccountService<Invoice, Data.Models.Mongo.MongoDocument> bookService)
        {
            this._bookService = bookService;
            this._rules = new List<Rule>
            {
                new Rule("Current.IsDelete",ExpressionType.Equal ,"false"),
            };
        }
        
        public void Compile(Data.Models.DocumentModels.IDocumentModel<Invoice, Data.Models.Mongo.MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, Logic.Models.DocumentSummary documentSummary, int previouseStatus)
        {
            // Each call adds its own status rule to a copy of the base rules.
            var rules = new List<Rule>(this._rules) { new Rule("Current.Status", ExpressionType.Equal, previouseStatus.ToString()) };
            var matched = RuleEngine.CompileRule<Data.Models.DocumentModels.IDocumentModel<Invoice, Data.Models.Mongo.MongoDocument>>(rules).All(rule => rule(document));
           
            // The rounded VAT is posted even when it is zero, because there is no zero check on
            // this path.
            if (matched && !_bookService.IsBLAccountingRule)
            {
                //Credit
                _bookService.AddCredit(document, _systemChartOfAccounts[(int)AccountTypeMapping.TAXRATE], documentSummary.VatRateValue.ToRounding(2));
              
            }
        }
    }
}
