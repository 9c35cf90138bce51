/*
 * Posts one debit for a fixed asset being sold. When the asset's status is SELLING and it is not
 * deleted, the shared book service is stamped with the fixed-asset document type and the sell
 * date. It is then debited, for the sell price, against the system account mapped from
 * TaxExpenseAsset.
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
    public class FixedAssetCreditPaidRules : IRuleEngine<FixedAsset, Dallanix.Data.Models.Mongo.MongoDocument>
    {
        IBookOfAccountService<FixedAsset, Dallanix.Data.Models.Mongo.MongoDocument> _bookService;
        /// <summary>
        /// Conditions checked by Compile; every one must hold before anything is posted.
        /// </summary>
        private List<Rule> rules;
        
        public FixedAssetCreditPaidRules(IBookOfAccountService<FixedAsset, Dallanix.Data.Models.Mongo.MongoDocument> bookService)
        {
            _bookService = bookService;

            rules = new List<Rule>() {
                new Rule("Current.Status", ExpressionType.Equal, ((int)FixedAssetsStatus.SELLING).ToString()),
                new Rule("Current.IsDelete", ExpressionType.Equal, "false")
            };
        }

        public void Compile(IDocumentModel<FixedAsset, Dallanix.Data.Models.Mongo.MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            // The rule list is compiled again on every call, and All stops at the first failing
            // predicate. On failure, the book service is left untouched.
            if (RuleEngine.CompileRule<IDocumentModel<FixedAsset, Dallanix.Data.Models.Mongo.MongoDocument>>(rules).All(rule => rule(document)))
            {
                _bookService.GLdocumentType = DocumentTypes.FixedAsset;
                // SellDate is read with .Value, so a selling asset must carry a sell date here. A
                // missing SellPrice, by contrast, becomes 0 through GetValueOrDefault(0) and is
                // still debited.
                _bookService.DocumentDate = document.Current.SellDate.Value;

                // dr TD สินทรัพย์
                _bookService.AddDebit(document, _systemChartOfAccounts[((int)ChartOfAccountSystemReferences.TaxExpenseAsset)], document.Current.SellPrice.GetValueOrDefault(0).ToRounding(2), "", "");


            }
        }
    }
}
