/*
 * When an asset document is flagged deleted, asks the book service to delete its FixedAssetAdd
 * entries by the asset's Id. Undeleted documents pass through with no call.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Logic.GeneralLedger
{
    public class FixedAssetDeleteRules : IRuleEngine<FixedAsset, MongoDocument>
    {
        IBookOfAccountService<FixedAsset,MongoDocument> _bookService;

        List<Rule> rules;

        public FixedAssetDeleteRules(IBookOfAccountService<FixedAsset, MongoDocument> bookService)
        {
            _bookService = bookService;

            // This is the opposite IsDelete test to the other fixed-asset rule classes here. For a
            // given document, either this class acts or they do.
            rules = new List<Rule>
            {
                new Rule("Current.IsDelete", ExpressionType.Equal, "true"),
            };
        }
       
        public void Compile(IDocumentModel<FixedAsset, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, Logic.Models.DocumentSummary documentSummary,int previouseStatus)
        {
            if (RuleEngine.CompileRule<IDocumentModel<FixedAsset, MongoDocument>>(rules).All((rule) =>
                    rule(document)))
            {
                // Only the FixedAssetAdd type and the Id are passed; no GL type or document date
                // is set first.
                _bookService.Delete(DocumentTypes.FixedAssetAdd, document.Current.Id);                
            }
        }
    }
}
