/*
 * Posts the remaining-collection entries of a purchase once it is Paid and not deleted. Compile
 * sets the book service's document type and date, then calls AddRemainingCollection with the
 * purchase, the system accounts and the summary's grand total.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Models;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Logic.GeneralLedger
{
    public class PurchaseRemaingCollectRules : IRuleEngine<Purchase, MongoDocument>
    {
        private IBookOfAccountService<Purchase, MongoDocument> _bookService;
        private List<Rule> rules;

        public PurchaseRemaingCollectRules(IBookOfAccountService<Purchase, MongoDocument> bookService)
        {
            _bookService = bookService;
            rules = new List<Rule>()
            {
                new Rule("Current.Status", ExpressionType.Equal, ((int)PaymentStatus.Paid).ToString()),
                new Rule("Current.IsDelete", ExpressionType.Equal, "false"),
            };
        }

        public void Compile(IDocumentModel<Purchase, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            if (RuleEngine.CompileRule<IDocumentModel<Purchase, MongoDocument>>(rules).All(rule => rule(document)))
            {
                //assign document type and document date for method AddRemainingCollection
                _bookService.GLdocumentType = DocumentTypes.PurchasesPayment;
                // When DatePayment holds no value, reading Value throws instead of posting with a
                // missing date.
                _bookService.DocumentDate = document.Current.DatePayment.Value;
                // documentSummary must be non-null here, because its GrandTotal is read directly.
                _bookService.AddRemainingCollection(document.Current,_systemChartOfAccounts, documentSummary.GrandTotal);
            }

        }
    }
}
