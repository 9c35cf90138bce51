/*
 * Credits the deposit account for a deposit-adding invoice. It requires the invoice to be not
 * deleted, its DepositDocumentType to be Add, and its status to equal the previouseStatus
 * argument. It acts only when the book service is not in IsBLAccountingRule mode. Before matching,
 * Compile fills in a default DepositDocumentType when none is set, so the
 * DepositDocumentType.Value path read by the rules has a value. The amount credited depends on
 * whether the document's prices include VAT.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Logic;
using Dallanix.Logic.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Logic.GeneralLedger
{
    public class TaxInvoiceDeposit : IRuleEngine<Data.Invoice, Data.Models.Mongo.MongoDocument>
    {
        private IBookOfAccountService<Data.Invoice, Data.Models.Mongo.MongoDocument> _bookService;
        private List<Rule> _rules;

        public TaxInvoiceDeposit(IBookOfAccountService<Data.Invoice, Data.Models.Mongo.MongoDocument> bookService)
        {
            this._bookService = bookService;
            this._rules = new List<Rule>
            {
                new Rule("Current.IsDelete",ExpressionType.Equal ,"false"),
                new Rule("CurrentJson.DepositDocumentType.Value",ExpressionType.Equal ,((int)DepositDocumentType.Add).ToString()),
            };
        }

        public void Compile(Data.Models.DocumentModels.IDocumentModel<Data.Invoice, Data.Models.Mongo.MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, Logic.Models.DocumentSummary documentSummary, int previouseStatus)
        {
            if (document.CurrentJson!=null)
            {
                // The default is written back onto the document itself. Any later rule class given
                // the same document sees _0 instead of null.
                document.CurrentJson.DepositDocumentType = document.CurrentJson.DepositDocumentType.HasValue ? document.CurrentJson.DepositDocumentType : DepositDocumentType._0;
            }

            // The status rule is added to a per-call copy of the rules, so only the current
            // previous status is checked.
            var rules = new List<Rule>(this._rules) { new Rule("Current.Status", ExpressionType.Equal, previouseStatus.ToString()) };
            var matched = RuleEngine.CompileRule<Data.Models.DocumentModels.IDocumentModel<Data.Invoice, Data.Models.Mongo.MongoDocument>>(rules).All(rule => rule(document));
           
            if (matched && !_bookService.IsBLAccountingRule)
            {
                // The cast requires CurrentJson to be a BaseMongoDocument at runtime; any other
                // type throws InvalidCastException.
                if (((Data.Models.Mongo.BaseMongoDocument)document.CurrentJson).IsVatInclusive)
                {
                    // With VAT-inclusive prices the deposit is credited net of VAT using
                    // ExcludingVatValue, otherwise with Total. Both are rounded to two places.
                    _bookService.AddCredit(document, _systemChartOfAccounts[(int)AccountTypeMapping.DEPOSIT], documentSummary.ExcludingVatValue.ToRounding(2));
                }
                else
                {
                    
                    _bookService.AddCredit(document, _systemChartOfAccounts[(int)AccountTypeMapping.DEPOSIT], documentSummary.Total.ToRounding(2));
                }
            }
        }
       }
}
