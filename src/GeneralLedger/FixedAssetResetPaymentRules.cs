/*
 * Calls the book service's VoidPayment with the FixedAssetDeprecate and FixedAssetAdd types and
 * the asset Id. This happens for an undeleted asset whose status went from Sell or WriteOff to
 * Depreciate. The caller's previouseStatus decides whether the status rules are checked at all.
 */
using System.Collections.Generic;
using System.Linq;
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using System.Linq.Expressions;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Models;

namespace Dallanix.Logic.GeneralLedger
{
    public class FixedAssetResetPaymentRules : IRuleEngine<FixedAsset, MongoDocument>
    {
        IBookOfAccountService<FixedAsset, MongoDocument> _bookService;

        List<Rule> rules;

        public FixedAssetResetPaymentRules(IBookOfAccountService<FixedAsset, MongoDocument> bookService)
        {
            // Status is compared by its integer value written as text, the same form the purchase
            // rules use.
            rules = new List<Rule> {
               new Rule("Current.Status",ExpressionType.Equal,((int) FixedAssetStatus.Depreciate).ToString()),
               new Rule("Current.IsDelete",ExpressionType.Equal,"false"),
            };
            _bookService = bookService;
        }

        public void Compile(IDocumentModel<FixedAsset, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, Logic.Models.DocumentSummary documentSummary, int previouseStatus)
        {
            var Rules = RuleEngine.CompileRule<IDocumentModel<FixedAsset, MongoDocument>>(rules);
            
            // Both the prior and the current status must match: coming from Sell or WriteOff, and
            // now Depreciate and not deleted. Any other transition does nothing.
            if ((previouseStatus == (int)FixedAssetStatus.Sell || previouseStatus == (int)FixedAssetStatus.WriteOff))
            {
                if (Rules.All((rule) =>
                       rule(document)))
                {
                    _bookService.VoidPayment(DocumentTypes.FixedAssetDeprecate, DocumentTypes.FixedAssetAdd, document.Current.Id);
                }
            }
        }
    }
   
}
