/*
 * Debits the deposit account when a cash invoice reverses a deposit. DepositDocumentType is set to
 * NONE when null. The rules then require a document that is not deleted, type REVERSE_DEPOSIT, and
 * Status equal to the previous status. The debit is the rounded DepositAmount, reduced by the
 * first deposit's VAT when the document is VAT-inclusive.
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
    public class CashInvoiceReverseDeposit : IRuleEngine<CashInvoice, MongoDocument>
    {
        IBookOfAccountService<CashInvoice, MongoDocument> _bookService;
        List<Rule> _rules;
        public CashInvoiceReverseDeposit(IBookOfAccountService<CashInvoice, MongoDocument> bookService)
        {
            _bookService = bookService;
            _rules = new List<Rule> {
                    new Rule("Current.IsDelete", System.Linq.Expressions.ExpressionType.Equal, "false"),
                    new Rule("CurrentJson.DepositDocumentType.Value", System.Linq.Expressions.ExpressionType.Equal, ((int) DepositDocumentType.REVERSE_DEPOSIT).ToString())
                };
        }
        public void Compile(IDocumentModel<CashInvoice, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            if (document.CurrentJson != null)
            {
                document.CurrentJson.DepositDocumentType = document.CurrentJson.DepositDocumentType == null ? DepositDocumentType.NONE : document.CurrentJson.DepositDocumentType;
            }
            // The per-call status rule goes into a copy, so _rules stays as the constructor built
            // it.
            var rules = new List<Rule>(_rules) { new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal, previouseStatus.ToString()) };

            if (RuleEngine.CompileRule<IDocumentModel<CashInvoice, MongoDocument>>(rules).All(rule => rule(document)))
            {
                // DepositAmount must have a value once the rules pass; reading Value on null
                // throws.
                var depositAmount = document.CurrentJson.DepositAmount.Value.ToRounding(2);
                // IsVatInclusive is read through the BaseMongoDocument type.
                if (((BaseMongoDocument)document.CurrentJson).IsVatInclusive)
                {
                    // For example, a DepositAmount of 1070.00 with a DepositFirstVatValue of 70.00
                    // debits 1000.00. Without VAT inclusion, the full 1070.00 is debited.
                    depositAmount = depositAmount - document.CurrentJson.DepositFirstVatValue.Value.ToRounding(2);
                }
                _bookService.AddDebit(document, _systemChartOfAccounts[(int)AccountTypeMapping.DEPOSIT], depositAmount);
            }

        }
    }
}
