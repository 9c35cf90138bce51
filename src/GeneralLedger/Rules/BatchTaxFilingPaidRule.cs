/*
 * Assembles the rules that post or undo the payment of a batch tax filing. It takes the book
 * service, contact service and one data handler per payment channel. It then builds one rule per
 * channel, along with a reset rule and a debit rule, all sharing the same book service, and
 * attaches them in the order shown. The channel rules receive the handler for their own channel's
 * master data.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Logic.Service;
using Dallanix.Logic.Interfaces;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Services;
using Dallanix.Logic.GeneralLedger.Interfaces;

namespace Dallanix.Logic.GeneralLedger.Rules
{
    public class BatchTaxFilingPaidRule : RulesComplierService<BatchTaxFiling, MongoDocument>
    {
        private JournalEntryLogic _journalEntryLogic;
        public BatchTaxFilingPaidRule(JournalEntryLogic journalEntryLogic,
                                ICurrentProfile currentProfile,
                                IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler,
                                IBookOfAccountService<BatchTaxFiling, MongoDocument> bookService,
                                IDataHandler<BankAccount> bankAccountHandler,
                                IContactService contactService,
                                IDocumentReferenceService documentReferenceService,
                                IDocumentDataHandler<BatchTaxFiling> documentDataHandler,
                                IDataHandler<PettyCash> pettyCashHandler,
                                IDataHandler<Cheque> chequeHandler,
                                IDataHandler<CreditCard> creditCardHandler,
                                IDataHandler<OtherChannels> otherChannelHandler)
            : base(currentProfile, systemChartOfAccountHandler, documentReferenceService, documentDataHandler, bookService)
        {
            _journalEntryLogic = journalEntryLogic;

            // The reset rule is attached ahead of every payment rule. It voids the GL payment
            // lines when a filing that was Paid moves to status 1.
            Attach(new BatchTaxFilingResetPaymentRules(bookService));
            // The debit rule receives only the book service and none of the channel handlers.
            Attach(new BatchTaxFilingPaidDebitRules(bookService));
            Attach(new BatchTaxFilingPaidCashRules(bookService, contactService));
            // The cheque rule is the only one that receives two handlers: bank accounts and
            // cheques.
            Attach(new BatchTaxFilingPaidChequeRules(bookService, bankAccountHandler, chequeHandler, contactService));
            // Transfers reuse the bank account handler but not the cheque handler.
            Attach(new BatchTaxFilingPaidTransferRules(bookService, bankAccountHandler, contactService));
            Attach(new BatchTaxFilingPaidCreditCardRules(bookService, creditCardHandler, contactService));
            Attach(new BatchTaxFilingPaidPettyCashRules(bookService, pettyCashHandler, contactService));
            // Every channel rule except the debit and reset rules also receives the contact
            // service.
            Attach(new BatchTaxFilingPaidOtherChannelRules(bookService, otherChannelHandler, contactService));
        }

    }
}
