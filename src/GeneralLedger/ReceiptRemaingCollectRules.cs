/*
 * Posts the remaining-collection entry for a receipt. The constructor fixes two rules, status Paid
 * and not deleted. Compile checks the document against them and, only when both hold, sets the
 * book service's document type and date and calls AddRemainingCollection with the summary's grand
 * total.
 */
using Dallanix.Data;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.GeneralLedger.Interfaces;
using Dallanix.Logic.GeneralLedger.Models;
using Dallanix.Logic.Models;
using System.Collections.Generic;
using System.Linq;


namespace Dallanix.Logic.GeneralLedger
{
    public class ReceiptRemaingCollectRules : IRuleEngine<Receipt, MongoDocument>
    {
        private IBookOfAccountService<Receipt, MongoDocument> _bookService;
        private List<Rule> rules;
        
        public ReceiptRemaingCollectRules(IBookOfAccountService<Receipt, MongoDocument> bookService)
        {
            _bookService = bookService;
            // Rule values are strings: the enum is cast to int and then to text, so the comparison
            // is against the numeric status, not its name.
            rules = new List<Rule>
            {
               new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal,((int)ReceiptStatus.Paid).ToString()),
               new Rule("Current.IsDelete", System.Linq.Expressions.ExpressionType.Equal,"false"),
            };
        }

        public void Compile(IDocumentModel<Receipt, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            var isValidate = RuleEngine.CompileRule<IDocumentModel<Receipt, MongoDocument>>(rules)
                .All(rule => rule.Invoke(document));

            if (isValidate)
            {
                _bookService.GLdocumentType = DocumentTypes.JournalDocumentType;
                // DatePayment is nullable, so reading Value throws when a paid receipt has no
                // payment date.
                _bookService.DocumentDate = document.Current.DatePayment.Value;
                _bookService.AddRemainingCollection(document.Current, _systemChartOfAccounts, documentSummary.GrandTotal, string.Empty, string.Empty);
            }
        }
    }
}
