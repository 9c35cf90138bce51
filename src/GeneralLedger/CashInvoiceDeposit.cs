/*
 * Credits the deposit account for a cash invoice marked as a DEPOSIT. A null DepositDocumentType
 * is first set to NONE. The fixed rules (not deleted, deposit type DEPOSIT) are then checked
 * together with a per-call rule that Status equals the previous status. When all hold, the amount
 * credited depends on whether the document is VAT-inclusive.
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
    public class CashInvoiceDeposit : IRuleEngine<CashInvoice, MongoDocument>
    {
        IBookOfAccountService<CashInvoice, MongoDocument> _bookService;
        List<Rule> _rules;
        public CashInvoiceDeposit(IBookOfAccountService<CashInvoice, MongoDocument> bookService)
        {
            _bookService = bookService;
            _rules = new List<Rule> {
                    new Rule("Current.IsDelete", System.Linq.Expressions.ExpressionType.Equal, "false"),
                    new Rule("CurrentJson.DepositDocumentType.Value", System.Linq.Expressions.ExpressionType.Equal, ((int) DepositDocumentType.DEPOSIT).ToString())
                };
        }
        public void Compile(IDocumentModel<CashInvoice, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            if (document.CurrentJson != null)
            {
                // Replacing null with NONE gives the DepositDocumentType.Value rule a value to
                // compare. This changes the CurrentJson of the document that was passed in.
                document.CurrentJson.DepositDocumentType = document.CurrentJson.DepositDocumentType == null ? DepositDocumentType.NONE : document.CurrentJson.DepositDocumentType;
            }
            // Status must be unchanged from previouseStatus. _rules is copied so this rule is not
            // kept between calls.
            var rules = new List<Rule>(_rules) { new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal, previouseStatus.ToString()) };

            if (RuleEngine.CompileRule<IDocumentModel<CashInvoice, MongoDocument>>(rules).All(rule => rule(document)))
            {
                // VAT-inclusive documents credit ExcludingVatValue and others credit Total, both
                // rounded with ToRounding(2) before posting.
                if (((BaseMongoDocument)document.CurrentJson).IsVatInclusive)
                {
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
