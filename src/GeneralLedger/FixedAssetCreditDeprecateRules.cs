/*
 * Posts the credit side of a fixed-asset sale. Once an undeleted asset's status reaches Sell or
 * beyond, it books the sale price net of tax as disposal income on the shared book service. The
 * single rule is compiled into predicates, and all of them must pass before anything is posted.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Models;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Logic.GeneralLedger
{
    public class FixedAssetCreditDeprecateRules : IRuleEngine<FixedAsset, MongoDocument>
    {
        IBookOfAccountService<FixedAsset, MongoDocument> _bookService;

        List<Rule> rules;

        public FixedAssetCreditDeprecateRules(IBookOfAccountService<FixedAsset, MongoDocument> bookService)
        {
            _bookService = bookService;

            rules = new List<Rule>
            {
                new Rule("Current.IsDelete", ExpressionType.Equal, "false"),
            };
        }

        public void Compile(IDocumentModel<FixedAsset, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, Logic.Models.DocumentSummary documentSummary,int previouseStatus)
        {
            if (RuleEngine.CompileRule<IDocumentModel<FixedAsset, MongoDocument>>(rules).All((rule) =>
                    rule(document)))
            {
                // Any status at or above Sell by numeric value passes. SellDate must then have a
                // value, or .Value throws.
                if (document.Current.Status >= FixedAssetStatus.Sell)
                {
                    _bookService.GLdocumentType = DocumentTypes.FixedAssetDeprecate;
                    _bookService.DocumentDate = document.Current.SellDate.Value;

                    // A null SellPrice counts as 0. Example: SellPrice 1070 and TaxAmount 70 give
                    // 1000 credited; a zero or negative result posts nothing here.
                    var AmountSell = document.Current.SellPrice.GetValueOrDefault() - document.Current.TaxAmount;

                    if(AmountSell>0)
                        _bookService.AddCredit(document, _systemChartOfAccounts[MasterChartOfAccountIds.DisposalIncome]
                            , (AmountSell));

                }

            }
        }
    }
}
