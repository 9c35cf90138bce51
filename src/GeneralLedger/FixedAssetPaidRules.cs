/*
 * Debits cash with the sale price of a fixed asset that is in SELLING status and not deleted.
 * Before adding the debit, it sets the fixed-asset document type and the sell date on the shared
 * book service.
 */
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Logic.Helpers;
using Dallanix.Logic.Models;
using Dallanix.Logic.Services;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Dallanix.Logic.Extensions;

namespace Dallanix.Logic.GeneralLedger
{
    public class FixedAssetPaidRules : IRuleEngine<FixedAsset, Dallanix.Data.Models.Mongo.MongoDocument>
    {
        IBookOfAccountService<FixedAsset, Dallanix.Data.Models.Mongo.MongoDocument> _bookService;
        /// <summary>
        /// Both conditions must hold; Compile rebuilds predicates from this list on every call.
        /// </summary>
        private List<Rule> rules;
        
        public FixedAssetPaidRules(IBookOfAccountService<FixedAsset, Dallanix.Data.Models.Mongo.MongoDocument> bookService)
        {
            _bookService = bookService;

            rules = new List<Rule>() {
                new Rule("Current.Status", ExpressionType.Equal, ((int)FixedAssetsStatus.SELLING).ToString()),
                new Rule("Current.IsDelete", ExpressionType.Equal, "false")
            };
        }

        public void Compile(IDocumentModel<FixedAsset, Dallanix.Data.Models.Mongo.MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            // If any rule fails, nothing is written to the book service, so its document type and
            // date stay as they were.
            if (RuleEngine.CompileRule<IDocumentModel<FixedAsset, Dallanix.Data.Models.Mongo.MongoDocument>>(rules).All(rule => rule(document)))
            {
                _bookService.GLdocumentType = DocumentTypes.FixedAsset;
                // SellDate is read with .Value and must be present for a selling asset. A null
                // SellPrice posts a debit of 0 because of GetValueOrDefault(0).
                _bookService.DocumentDate = document.Current.SellDate.Value;
                // dr cash
                _bookService.AddDebit(document, _systemChartOfAccounts[((int)ChartOfAccountSystemReferences.Cash)], document.Current.SellPrice.GetValueOrDefault(0).ToRounding(2), "", "");
            }
        }
    }
}
