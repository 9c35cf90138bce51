/*
 * Books the general-ledger lines for a credit note that is paid through an other channel. Compile
 * first checks the rules built in the constructor: status Paid, payment method OtherChannel, and
 * not deleted. Only when all three hold does it set the book service's document type and date and
 * choose the credit account from the linked other channel. It then adds a debit for the grand
 * total and credits for any withholding, the collected amount and any charge. The book service is
 * shared state, and each AddDebit or AddCredit call adds a line to what it is building for this
 * document.
 */
using Dallanix.Data;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Logic.GeneralLedger
{
    public class CreditNotePaidOtherChannelRules : IRuleEngine<CreditNote, MongoDocument>
    {
        private IBookOfAccountService<CreditNote, MongoDocument> _bookService;
        private List<Rule> rules;
        private IDataHandler<Data.Models.OtherChannels> _otherChannelHandler;
        private IContactService _contactService;
        public CreditNotePaidOtherChannelRules(IBookOfAccountService<CreditNote, MongoDocument> bookService, IContactService contactService
            , IDataHandler<Data.Models.OtherChannels> otherChannelHandler)
        {
            _bookService = bookService;
            _otherChannelHandler = otherChannelHandler;
            _contactService = contactService;
            // Each rule compares the value at a property path on the document model with a string,
            // so enum values are given as their integer text.
            this.rules = new List<Rule>() {
               new Rule("Current.Status",ExpressionType.Equal,((int)CreditNoteStatus.Paid).ToString()),
               new Rule("Current.MethodPayment.Value",ExpressionType.Equal,((int)MethodPayments.OtherChannel).ToString()),
               new Rule("Current.IsDelete",ExpressionType.Equal,"false")
            };
        }

        public void Compile(IDocumentModel<CreditNote, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            // CompileRule turns the rules into predicates, and All needs every one to pass; if any
            // fails, nothing is set on or added to the book service.
            if (RuleEngine.CompileRule<IDocumentModel<CreditNote, MongoDocument>>(rules).All((rule) => rule(document)))
            {
                _bookService.GLdocumentType = DocumentTypes.CreditNote;
                // The cast fails if the credit note has no payment date.
                _bookService.DocumentDate = (DateTime)document.Current.DatePayment;
                // A null id converts to 0, so the lookup runs for id 0; if it finds nothing, the
                // fallback below is used.
                var otherChannelId = Convert.ToInt64(document.Current.OtherChannelId);
                var otherChannel = _otherChannelHandler.Find(b => b.Id == otherChannelId, c => c.ChartOfAccount);
                long chartOfAccountId = 0;
                // A linked chart account wins; a missing channel, or a channel with no chart
                // account, falls back to the system account keyed 159.
                if (otherChannel != null)
                {
                    chartOfAccountId = otherChannel.ChartOfAccount != null ? otherChannel.ChartOfAccount.Id : _systemChartOfAccounts[159];
                }
                else
                {
                    chartOfAccountId = _systemChartOfAccounts[159];
                }
                _bookService.AddDebit(document, _systemChartOfAccounts[101], documentSummary.GrandTotal);
                // With a withheld amount, the withholding gets its own credit line before the
                // collected amount is credited; a zero or negative amount skips it, and only the
                // collected amount is credited.
                if (document.Current.PaymentWithHeld > 0)
                {
                    Contact contact = null;
                    contact = _contactService.GetContactById(document.Current.ContactId);
                    // Customer (juristic) contacts get the withholding credit on 121 and every
                    // other group on 122, as the withholding tax rules book it.
                    if (contact.ContactGroup != ContactGroups.Customer)
                        _bookService.AddCredit(document, _systemChartOfAccounts[122], document.Current.PaymentWithHeld.ToRounding());
                    else
                        _bookService.AddCredit(document, _systemChartOfAccounts[121], document.Current.PaymentWithHeld.ToRounding());

                    _bookService.AddCredit(document, chartOfAccountId, document.Current.Collected.ToRounding());

                }
                else
                {
                    _bookService.AddCredit(document, chartOfAccountId, document.Current.Collected.ToRounding());

                }
                // A charge books its own pair of lines: for a charge of 20, a debit of 20 to the
                // account keyed 114 and a credit of 20 to the chosen channel account. A null or
                // zero charge adds nothing.
                if (document.Current.Charge != null)
                {
                    if (document.Current.Charge != 0)
                    {
                        _bookService.AddDebit(document, _systemChartOfAccounts[114], (decimal)document.Current.Charge);
                        _bookService.AddCredit(document, chartOfAccountId, (decimal)document.Current.Charge);
                    }
                }
            }
        }
    }
}
