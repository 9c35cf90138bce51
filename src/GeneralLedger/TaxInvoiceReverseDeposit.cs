/*
 * Reverses a deposit by debiting the deposit account. It requires the invoice to be not deleted,
 * its DepositDocumentType to be Reverse, and its status to equal the previouseStatus argument. It
 * acts only when the book service is not in IsBLAccountingRule mode. It defaults
 * DepositDocumentType on the document the same way the deposit rule does, and appends the same
 * per-call status rule.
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
    public class TaxInvoiceReverseDeposit : IRuleEngine<Data.Invoice, Data.Models.Mongo.MongoDocument>
    {
        private IBookOfAccountService<Data.Invoice, Data.Models.Mongo.MongoDocument> _bookService;
        private List<Rule> _rules;
        
        public TaxInvoiceReverseDeposit(IBookOfAccountService<Data.Invoice, Data.Models.Mongo.MongoDocument> bookService)
        {
            this._bookService = bookService;
            this._rules = new List<Rule>
            {
                new Rule("Current.IsDelete",ExpressionType.Equal ,"false"),
                new Rule("CurrentJson.DepositDocumentType.Value",ExpressionType.Equal ,((int)DepositDocumentType.Reverse).ToString()),
            };
        }

        public void Compile(Data.Models.DocumentModels.IDocumentModel<Data.Invoice, Data.Models.Mongo.MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, Logic.Models.DocumentSummary documentSummary, int previouseStatus)
        {
            if (document.CurrentJson != null)
            {
                document.CurrentJson.DepositDocumentType = document.CurrentJson.DepositDocumentType.HasValue ? document.CurrentJson.DepositDocumentType : DepositDocumentType._0;
            }
            // Added per call to a copy of the base rules, so each call checks only its own status.
            var rules = new List<Rule>(this._rules) { new Rule("Current.Status", ExpressionType.Equal, previouseStatus.ToString()) };
            var matched = RuleEngine.CompileRule<Data.Models.DocumentModels.IDocumentModel<Data.Invoice, Data.Models.Mongo.MongoDocument>>(rules).All(rule => rule(document));
            
            // DepositAmount is read through .Value, so a null deposit amount throws
            // InvalidOperationException once the rules match.
            if (matched && !_bookService.IsBLAccountingRule)
            {
                //Debit
                var amount = document.CurrentJson.DepositAmount.Value.ToRounding(2);
                if (((Data.Models.Mongo.BaseMongoDocument)document.CurrentJson).IsVatInclusive)
                {
                    // With VAT-inclusive prices the first deposit's VAT is subtracted. For
                    // example, a deposit of 1070.00 with 70.00 VAT debits 1000.00.
                    // DepositFirstVatValue must be set in this case.
                    amount = amount - document.CurrentJson.DepositFirstVatValue.Value.ToRounding(2);
                }
                // Only a debit is posted here, to the same DEPOSIT account that the deposit rule
                // credits.
                _bookService.AddDebit(document, _systemChartOfAccounts[(int)AccountTypeMapping.DEPOSIT], amount);
            }
        }
    }
}
