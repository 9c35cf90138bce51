/*
 * Books the ledger entries for an approved batch tax filing that has a value above zero and is
 * paid through another channel. A fixed list of three rules built in the constructor gates
 * Compile. When every compiled rule passes, Compile sets the shared book service's VAT flag, date
 * and document type, and resolves the credit account from the channel record. It then credits the
 * collected amount and, for a nonzero charge, adds a matched debit and credit pair.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Logic.GeneralLedger.Rules
{
    public class BatchTaxFilingPaidOtherChannelRules : IRuleEngine<BatchTaxFiling, MongoDocument>
    {
        private IBookOfAccountService<BatchTaxFiling, MongoDocument> _bookService;
        private IDataHandler<OtherChannels> _otherChannelHandler;
        private IContactService _contactService;

        /// <summary>
        /// Conditions a filing must meet before anything is booked: approved status, value greater
        /// than zero, and payment method equal to other channel. The list is set once here and no
        /// call changes it.
        /// </summary>
        private List<Rule> rules;

        public BatchTaxFilingPaidOtherChannelRules(IBookOfAccountService<BatchTaxFiling, MongoDocument> bookService
           , IDataHandler<OtherChannels> otherChannelHandler,
             IContactService contactService)
        {
            _bookService = bookService;
            _otherChannelHandler = otherChannelHandler;
            _contactService = contactService;
            rules = new List<Rule>
                {
                    new Rule($"{RuleParam.Current}.{RuleParam.Status}",ExpressionType.Equal,((int)TaxFilingStatus.Approve).ToString()),
                    new Rule($"{RuleParam.Current}.{RuleParam.Value}",ExpressionType.GreaterThan,"0"),
                   new Rule($"{RuleParam.Current}.{RuleParam.MethodPayment}.{RuleParam.Value}",ExpressionType.Equal, ((int)MethodPayment.OtherChannel).ToString()),
                };

        }
        public void Compile(IDocumentModel<BatchTaxFiling, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary = null, int previouseStatus = 0)
        {
            // Each rule compiles to a predicate over the document model. Entries are added only
            // when every predicate returns true; otherwise this method books nothing and leaves
            // the book service's settings as they were.
            if (RuleEngine.CompileRule<IDocumentModel<BatchTaxFiling, MongoDocument>>(rules).All(rule => rule(document)))
            {
                _bookService.IsPurchaseVATExtra = true;
                // DatePayment is read through Value, so a filing that passes the rules must carry
                // a payment date or this line throws.
                _bookService.DocumentDate = document.Current.DatePayment.Value;
                _bookService.GLdocumentType = DocumentTypes.GL;
                var otherChannelId = Convert.ToInt64(document.Current.OtherChannelId);
                // The lookup loads the channel together with its chart of account, so the null
                // check below can read ChartOfAccount directly.
                var otherchanels = _otherChannelHandler.Find(b => b.Id == otherChannelId, c => c.ChartOfAccount);
                long accountCode;
                // Uses system chart entry 159 when no channel matches the id, or when the matched
                // channel has no chart of account linked. Either way the credit always gets an
                // account.
                if (otherchanels != null)  accountCode = (otherchanels.ChartOfAccount != null) ? otherchanels.ChartOfAccount.Id : _systemChartOfAccounts[159];
                else
                {
                    accountCode = _systemChartOfAccounts[159];
                }
                _bookService.AddCredit(document, accountCode, document.Current.Collected.ToRounding(2));
                // A null or zero charge adds no entries. Otherwise the charge is debited to system
                // entry 114 and credited to the same account as the collected amount, so a charge
                // of 25 adds a debit of 25 and a credit of 25.
                if (document.Current.Charge != null && document.Current.Charge != 0)
                {
                    _bookService.AddDebit(document, _systemChartOfAccounts[114], document.Current.Charge.Value);
                    _bookService.AddCredit(document, accountCode, document.Current.Charge.Value);
                }
            }

        }
    }
}
