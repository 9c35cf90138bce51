/*
 * Posts the debit side of a fixed-asset sale on the shared book service: the full sale price to
 * accounts receivable and, when tax exceeds the price, the shortfall to disposal income. It uses
 * the same IsDelete rule, status test, GL type and date as FixedAssetCreditDeprecateRules. That
 * class credits disposal income when the net amount is positive, so the two cover opposite signs
 * of the same value.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Logic.GeneralLedger
{
    public class FixedAssetDeprecateRules : IRuleEngine<FixedAsset, MongoDocument>
    {
        IBookOfAccountService<FixedAsset,MongoDocument> _bookService;

        List<Rule> rules;

        public FixedAssetDeprecateRules(IBookOfAccountService<FixedAsset, MongoDocument> bookService)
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
                if (document.Current.Status >= FixedAssetStatus.Sell)
                {
                    _bookService.GLdocumentType = DocumentTypes.FixedAssetDeprecate;
                    _bookService.DocumentDate = document.Current.SellDate.Value;

                    // Receivable gets the gross price including tax; a null or zero price posts
                    // nothing.
                    if (document.Current.SellPrice.GetValueOrDefault() > 0)
                        _bookService.AddDebit(document, _systemChartOfAccounts[MasterChartOfAccountIds.AccountReceivable]
                            , document.Current.SellPrice.GetValueOrDefault());
                    var AmountSell = document.Current.SellPrice.GetValueOrDefault() - document.Current.TaxAmount;

                    // Example: SellPrice 0 and TaxAmount 50 give -50, so 50 is debited. A positive
                    // net is left to the credit rule class, and zero posts nothing in either.
                    if (AmountSell < 0)
                        _bookService.AddDebit(document, _systemChartOfAccounts[MasterChartOfAccountIds.DisposalIncome]
                            , Math.Abs(AmountSell));              
                }

            }
        }
    }
}
