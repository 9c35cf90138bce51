/*
 * Credits the VAT amount of a cash invoice to the tax-rate account. The only fixed rule is that
 * the document is not deleted, and each call adds a rule that Status equals the previous status.
 * Unlike the income and deposit rules, there is no deposit-type condition, so VatRateValue is
 * credited whether or not the invoice is a deposit.
 */
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Models;
using System.Collections.Generic;
using System.Linq;
using static Dallanix.Logic.Extensions.GeneralLedgerExtensions;

namespace Dallanix.Logic.GeneralLedger
{
    public class CashInvoiceVatIncome : IRuleEngine<CashInvoice, MongoDocument>
    {
        IBookOfAccountService<CashInvoice, MongoDocument> _bookService;
        List<Rule> _rules;
        public CashInvoiceVatIncome(IBookOfAccountService<CashInvoice, MongoDocument> bookService)
        {
            _bookService = bookService;
            _rules = new List<Rule> {
                    new Rule("Current.IsDelete", System.Linq.Expressions.ExpressionType.Equal, "false")
                };
        }
        public void Compile(IDocumentModel<CashInvoice, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            var rules = new List<Rule>(_rules) { new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal, previouseStatus.ToString()) };
            if (RuleEngine.CompileRule<IDocumentModel<CashInvoice, MongoDocument>>(rules).All(rule => rule(document)))
            {
                // The account comes from the TAXRATE entry of the system chart map, and a missing
                // key makes the dictionary indexer throw.
                _bookService.AddCredit(document, _systemChartOfAccounts[(int)AccountTypeMapping.TAXRATE], documentSummary.VatRateValue.ToRounding(2));
            }
        }
    }
}
