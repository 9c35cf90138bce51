/*
 * Posts general-ledger entries for credit notes through a set of rule classes. Each class acts
 * only when the document passes every rule in its own list. Each Compile builds predicates from
 * that list with RuleEngine.CompileRule and tests the document. On a match it drives the shared
 * book service: it first sets GLdocumentType and DocumentDate, then adds debit and credit lines,
 * or asks the service to void, delete or reset entries. Account ids come from the system
 * chart-of-accounts dictionary by fixed integer keys, or from a bank account's own chart of
 * accounts. The paid classes split by payment method, the reset classes compare previouseStatus
 * with the current status, and the delete class fires on IsDelete alone.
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
    /// <summary>
    /// Books a paid, non-deleted cheque credit note: GrandTotal is debited to key 101, any withheld
    /// tax is credited to 121 or 122, and the collected amount is credited to 125. A non-zero
    /// Charge is debited to 114 and credited to the bank account. For example, GrandTotal 1000,
    /// PaymentWithHeld 30 and Collected 970 give a debit of 1000 against credits of 30 and 970.
    /// These lines balance only when Collected plus the withheld amount equals GrandTotal.
    /// </summary>
    public class CreditNotePaidChequeRules : IRuleEngine<CreditNote, MongoDocument>
    {
        private IBookOfAccountService<CreditNote, MongoDocument> _bookService;
        /// <summary>
        /// Used only when a Charge is posted, to find the bank whose chart of accounts takes the
        /// fee credit.
        /// </summary>
        private IDataHandler<BankAccount> _bankAccountHandler;
        /// <summary>
        /// Queried only when PaymentWithHeld is positive, to read the contact's group.
        /// </summary>
        private IContactService _contactService;
        /// <summary>
        /// Conditions that must all hold: status Paid, payment method Cheque and IsDelete false.
        /// Each expected enum value is stored as its integer written as text.
        /// </summary>
        private List<Rule> rules;
        public CreditNotePaidChequeRules(IBookOfAccountService<CreditNote, MongoDocument> bookService, IDataHandler<BankAccount> bankAccountHandler, IContactService contactService)
        {
            _bookService = bookService;
            _bankAccountHandler = bankAccountHandler;
            _contactService = contactService;
            rules = new List<Rule>(){
                    new Rule("Current.Status",
                         ExpressionType.Equal,
                         ((int)Status.Paid).ToString()
                         )
                     {

                     },
                    new Rule("Current.MethodPayment.Value",
                         ExpressionType.Equal,
                         ((int)MethodPayments.Cheque).ToString()
                         )
                    {

                    },
                    new Rule("Current.IsDelete",
                         ExpressionType.Equal,
                         "false"
                         )
                    {

                    }
                };
        }

        /// <summary>
        /// _systemChartOfAccounts must contain keys 101 and 125, plus 121 or 122 when tax is
        /// withheld, and 114 and possibly 111 when a fee is charged. A missing key makes the
        /// dictionary indexer throw KeyNotFoundException.
        /// </summary>
        public void Compile(IDocumentModel<CreditNote, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            // The rule list is compiled into predicates on every call, and All requires each one
            // to pass. If any fails, nothing is posted and the book service is not touched.
            if (RuleEngine.CompileRule<IDocumentModel<CreditNote, MongoDocument>>(rules).All(rule => rule(document)))
            {
                _bookService.GLdocumentType = DocumentTypes.CreditNoteWithPayment;
                // DatePayment is read through .Value, so a matching credit note is expected to
                // carry a payment date, and that date is what the entries get.
                _bookService.DocumentDate = document.Current.DatePayment.Value;
          

                // The debit takes GrandTotal from the summary unrounded, while the credits below
                // take PaymentWithHeld and Collected from the document, each passed through
                // ToRounding.
                _bookService.AddDebit(document, _systemChartOfAccounts[101], documentSummary.GrandTotal, "", "");
                // Only a positive withholding adds a separate credit. Zero or a negative value
                // posts the whole collected amount to 125 alone.
                if (document.Current.PaymentWithHeld > 0)
                {
                    // Fetched only in this branch, so a note with no withholding never calls the
                    // contact service.
                    var contact = _contactService.GetContactById(document.Current.ContactId);
                    // Customers (juristic) get the withholding credit on 121 and a contact in any
                    // other group on 122, as the withholding tax rules book it.
                    if(contact.ContactGroup != Data.ContactGroups.Customer)
                        _bookService.AddCredit(document, _systemChartOfAccounts[122], document.Current.PaymentWithHeld   .ToRounding(), "", "");
                    else
                        _bookService.AddCredit(document, _systemChartOfAccounts[121], document.Current.PaymentWithHeld   .ToRounding(), "", "");

                    _bookService.AddCredit(document, _systemChartOfAccounts[125], document.Current.Collected.ToRounding(), "", "");
                }
                else
                    _bookService.AddCredit(document, _systemChartOfAccounts[125], document.Current.Collected.ToRounding(), "", "");


                // transfer Fee
                if (document.Current.Charge != null && document.Current.Charge != 0)
                {
                    // Unlike the transfer class, this class looks up the bank only when there is a
                    // fee, because here the collected amount goes to key 125 rather than to the
                    // bank.
                    var TransferBankId = Convert.ToInt64(document.Current.BankAccountId);
                    var bank = _bankAccountHandler.Find(b => b.Id == TransferBankId, c => c.ChartOfAccount);
                    long BankChartOfAccountId;
                    if (bank != null)
                    {
                        // The fee credit falls back to system key 111 when no bank matches the id
                        // or the matched bank has no chart of accounts.
                        BankChartOfAccountId = (bank.ChartOfAccount != null) ? bank.ChartOfAccount.Id : _systemChartOfAccounts[111];
                    }
                    else
                    {
                        BankChartOfAccountId = _systemChartOfAccounts[111];
                    }
                    // The fee is a balanced pair for the same unrounded Charge: a Charge of 25
                    // gives debit 25 on 114 and credit 25 on the bank account. The null test above
                    // is needed because the lifted comparison null != 0 is true, so without it a
                    // null Charge would reach .Value.
                    _bookService.AddDebit(document, _systemChartOfAccounts[114], document.Current.Charge.Value, "", "");
                    _bookService.AddCredit(document, BankChartOfAccountId, document.Current.Charge.Value, "", "");
                }



            }
        }
    }

    /// <summary>
    /// This handles the bank transfer case by exclusion. It matches any paid method that is not
    /// credit card, cash, cheque, ROCKPAY, Other or petty cash, so any new payment method posts here
    /// unless it is added to the exclusions.
    /// </summary>
    public class CreditNotePaidTransferRules : IRuleEngine<CreditNote, MongoDocument>
    {
        private IBookOfAccountService<CreditNote, MongoDocument> _bookService;
        private IDataHandler<BankAccount> _bankAccountHandler;
        private IContactService _contactService;
        /// <summary>
        /// Eight conditions: status Paid, IsDelete false, and six NotEqual tests on the payment
        /// method.
        /// </summary>
        private List<Rule> rules;
        public CreditNotePaidTransferRules(IBookOfAccountService<CreditNote, MongoDocument> bookService, IDataHandler<BankAccount> bankAccountHandler, IContactService contactService)
        {
            _bookService = bookService;
            _bankAccountHandler = bankAccountHandler;
            _contactService = contactService;
            rules = new List<Rule>(){
                new Rule("Current.Status",
                         ExpressionType.Equal,
                         ((int)Status.Paid).ToString()
                         )
                     {

                     },
                new Rule("Current.MethodPayment.Value",
                         ExpressionType.NotEqual,
                         ((int)MethodPayments.CreditCard).ToString()
                         )
                {

                },
                new Rule("Current.MethodPayment.Value",
                         ExpressionType.NotEqual,
                         ((int)MethodPayments.Cash).ToString()
                         )
                {

                },
                new Rule("Current.MethodPayment.Value",
                         ExpressionType.NotEqual,
                         ((int)MethodPayments.Cheque).ToString()
                         )
                {

                },
                 new Rule("Current.MethodPayment.Value",
                         ExpressionType.NotEqual,
                         ((int)MethodPayments.ROCKPAY).ToString()
                         )
                {

                },
                 new Rule("Current.MethodPayment.Value",
                         ExpressionType.NotEqual,
                         ((int)MethodPayments.Other).ToString()
                         )
                {

                },
                new Rule("Current.MethodPayment.Value", ExpressionType.NotEqual, ((int)MethodPayments.PettyCash).ToString()),
                new Rule("Current.IsDelete",
                         ExpressionType.Equal,
                         "false"
                         )
                    {

                    }
                };
        }

        /// <summary>
        /// Needs key 101 always, 121 or 122 with withholding, and 114 with a fee. Key 111 is needed
        /// only when the bank or its chart of accounts is missing.
        /// </summary>
        public void Compile(IDocumentModel<CreditNote, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            if (RuleEngine.CompileRule<IDocumentModel<CreditNote, MongoDocument>>(rules).All(rule => rule(document)))
            {
                _bookService.GLdocumentType = DocumentTypes.CreditNoteWithPayment;
                _bookService.DocumentDate = document.Current.DatePayment.Value;

                // prepare Bank COA Id
                var TransferBankId = Convert.ToInt64(document.Current.BankAccountId);
                // Resolved before any posting because the bank account takes both the collected
                // credit and the fee credit. A missing bank, or a bank with no chart of accounts,
                // falls back to system key 111.
                var bank = _bankAccountHandler.Find(b => b.Id == TransferBankId, c => c.ChartOfAccount);
                long BankChartOfAccountId;
                if (bank != null)
                {
                    BankChartOfAccountId = (bank.ChartOfAccount != null) ? bank.ChartOfAccount.Id : _systemChartOfAccounts[111];
                }
                else
                {
                    BankChartOfAccountId = _systemChartOfAccounts[111];
                }

                // Example: GrandTotal 500, no withholding, Collected 500 and Charge 10 give a
                // debit of 500 on 101 and a credit of 500 to the bank. The fee then adds a debit
                // of 10 on 114 and a credit of 10 to the bank, so the bank is credited 510 in
                // total.
                _bookService.AddDebit(document, _systemChartOfAccounts[101], documentSummary.GrandTotal, "", "");
                if (document.Current.PaymentWithHeld > 0)
                {
                    var contact = _contactService.GetContactById(document.Current.ContactId);
                    // Customer (juristic) contacts receive the withholding credit on 121 and every
                    // other group on 122.
                    if (contact.ContactGroup != Data.ContactGroups.Customer)
                        _bookService.AddCredit(document, _systemChartOfAccounts[122], document.Current.PaymentWithHeld.ToRounding(), "", "");
                    else
                        _bookService.AddCredit(document, _systemChartOfAccounts[121], document.Current.PaymentWithHeld.ToRounding(), "", "");

                    // The only difference from the cheque class is the target: collected money is
                    // credited to the resolved bank account rather than to key 125.
                    _bookService.AddCredit(document, BankChartOfAccountId, document.Current.Collected.ToRounding(), "", "");
                }
                else
                    _bookService.AddCredit(document, BankChartOfAccountId, document.Current.Collected.ToRounding(), "", "");


                // transfer Fee
                if (document.Current.Charge != null && document.Current.Charge != 0)
                {
                    // Same fee pair as the cheque class, reusing the bank account resolved above.
                    _bookService.AddDebit(document, _systemChartOfAccounts[114], document.Current.Charge.Value, "", "");
                    _bookService.AddCredit(document, BankChartOfAccountId, document.Current.Charge.Value, "", "");
                }



            }
        }
    }

    /// <summary>
    /// Books a paid, non-deleted credit-card note the same way as the cheque class, but credits
    /// collected money to key 124 and posts no fee lines. For that reason it takes no bank handler.
    /// </summary>
    public class CreditNotePaidCreditCardRules : IRuleEngine<CreditNote, MongoDocument>
    {
        private IBookOfAccountService<CreditNote, MongoDocument> _bookService;
        private IContactService _contactService;
        private List<Rule> rules;
        public CreditNotePaidCreditCardRules(IBookOfAccountService<CreditNote, MongoDocument> bookService, IContactService contactService)
        {
            _bookService = bookService;
            _contactService = contactService;
            rules = new List<Rule>(){
                    new Rule("Current.Status",
                         ExpressionType.Equal,
                         ((int)Status.Paid).ToString()
                         )
                     {

                     },
                    new Rule("Current.MethodPayment.Value",
                         ExpressionType.Equal,
                         ((int)MethodPayments.CreditCard).ToString()
                         )
                    {

                    },
                    new Rule("Current.IsDelete",
                         ExpressionType.Equal,
                         "false"
                         )
                    {

                    }
                };
        }

        /// <summary>
        /// Needs keys 101 and 124, plus 121 or 122 when tax is withheld.
        /// </summary>
        public void Compile(IDocumentModel<CreditNote, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            if (RuleEngine.CompileRule<IDocumentModel<CreditNote, MongoDocument>>(rules).All(rule => rule(document)))
            {
                _bookService.GLdocumentType = DocumentTypes.CreditNoteWithPayment;
                _bookService.DocumentDate = document.Current.DatePayment.Value;

                // With GrandTotal 800, PaymentWithHeld 24 and Collected 776, the lines are a debit
                // of 800 on 101, a credit of 24 on 121 or 122, and a credit of 776 on 124.
                _bookService.AddDebit(document, _systemChartOfAccounts[101], documentSummary.GrandTotal, "", "");

                // A withholding of zero skips both the withholding credit and the contact lookup.
                if (document.Current.PaymentWithHeld > 0)
                {
                    var contact = _contactService.GetContactById(document.Current.ContactId);
                    // Customer (juristic) contacts receive the withholding credit on 121 and every
                    // other group on 122.
                    if (contact.ContactGroup != Data.ContactGroups.Customer)
                        _bookService.AddCredit(document, _systemChartOfAccounts[122], document.Current.PaymentWithHeld.ToRounding(), "", "");
                    else
                        _bookService.AddCredit(document, _systemChartOfAccounts[121], document.Current.PaymentWithHeld.ToRounding(), "", "");

                    _bookService.AddCredit(document, _systemChartOfAccounts[124], document.Current.Collected.ToRounding(), "", "");
                }
                else
                    _bookService.AddCredit(document, _systemChartOfAccounts[124], document.Current.Collected.ToRounding(), "", "");
            }
        }
    }

    /// <summary>
    /// Its two conditions, Paid and not deleted, are a subset of each paid-method class's
    /// conditions. Any document that matches one of those classes therefore matches this one too,
    /// whatever its payment method.
    /// </summary>
    public class CreditNoteRemaingCollectRules : IRuleEngine<CreditNote, MongoDocument>
    {
        private IBookOfAccountService<CreditNote, MongoDocument> _bookService;
        private List<Rule> rules;
        public CreditNoteRemaingCollectRules(IBookOfAccountService<CreditNote, MongoDocument> bookService)
        {
            _bookService = bookService;
            rules = new List<Rule>(){
                    new Rule("Current.Status",
                         ExpressionType.Equal,
                         ((int)Status.Paid).ToString()
                         )
                     {

                     },
                    new Rule("Current.IsDelete",
                         ExpressionType.Equal,
                         "false"
                         )
                    {

                    }
                };
        }

        public void Compile(IDocumentModel<CreditNote, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            if (RuleEngine.CompileRule<IDocumentModel<CreditNote, MongoDocument>>(rules).All(rule => rule(document)))
            {
                // Sets the same document type and payment date as the method classes before
                // handing off.
                _bookService.GLdocumentType = DocumentTypes.CreditNoteWithPayment;
                _bookService.DocumentDate = document.Current.DatePayment.Value;

                // Passes the current credit note, the whole account dictionary and GrandTotal to
                // AddRemainingCollection; no debit or credit is added here directly.
                _bookService.AddRemainingCollection(document.Current, _systemChartOfAccounts, documentSummary.GrandTotal, "", "");

   
            }
        }
    }

    /// <summary>
    /// Acts when a credit note goes back from Paid to New. The current document must be New and not
    /// deleted, and previouseStatus, supplied by the caller, must be Paid.
    /// </summary>
    public class CreditNotResetRefundedRules : IRuleEngine<CreditNote, MongoDocument>
    {
        private IBookOfAccountService<CreditNote, MongoDocument> _bookService;
        private List <Rule> rules;
        /// <summary>
        /// Starts at zero and adds each VoidPayment result, so it sums over all Compile calls on
        /// the same instance.
        /// </summary>
        int rowAffected = 0;

        public CreditNotResetRefundedRules(IBookOfAccountService<CreditNote, MongoDocument> bookService)
        {

            rules = new List<Rule>(){
                    new Rule("Current.Status",
                         ExpressionType.Equal,
                         ((int)Status.New).ToString()
                         )
                     {

                     },
                    new Rule("Current.IsDelete",
                         ExpressionType.Equal,
                         "false"
                         )
                    {

                    }
                };

            _bookService = bookService;
        }

        public void Compile(IDocumentModel<CreditNote, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            var comRules = RuleEngine.CompileRule<IDocumentModel<CreditNote, MongoDocument>>(rules);
            // The previouseStatus test comes first, so All evaluates the rules only when the prior
            // status was Paid. CompileRule still runs on every call.
            if (previouseStatus == (int)Status.Paid && comRules.All(rule => rule(document)))
            {
                // VoidPayment receives the with-payment type, the plain credit note type and the
                // note's id, and its return value is treated as a count of affected rows.
                rowAffected += _bookService.VoidPayment(DocumentTypes.CreditNoteWithPayment, DocumentTypes.CreditNote, document.Current.Id);
                // The outcome is written back onto the document: a counter above zero, say 2,
                // gives CompileSucessful, while 0 gives CompileFailed.
                document.Current.RuleCompileStatus = rowAffected > 0 ? RuleCompileStatus.CompileSucessful : RuleCompileStatus.CompileFailed;
            }
        }
    }

    /// <summary>
    /// When the credit note is Void and not deleted, passes DocumentTypes.CreditNote and the note's
    /// id to Void. It does not check previouseStatus, so it fires on every compile of a Void note,
    /// and it sets no date or type first.
    /// </summary>
    public class CreditNoteVoidRules : IRuleEngine<CreditNote, MongoDocument>
    {
        private IBookOfAccountService<CreditNote, MongoDocument> _bookService;
        private List<Rule> rules;
        public CreditNoteVoidRules(IBookOfAccountService<CreditNote, MongoDocument> bookService)
        {
            _bookService = bookService;
            rules = new List<Rule>(){
                    new Rule("Current.Status",
                         ExpressionType.Equal,
                         ((int)Status.Void).ToString()
                         )
                     {

                     },
                    new Rule("Current.IsDelete",
                         ExpressionType.Equal,
                         "false"
                         )
                    {

                    }
                };
        }

        public void Compile(IDocumentModel<CreditNote, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            if (RuleEngine.CompileRule<IDocumentModel<CreditNote, MongoDocument>>(rules).All(rule => rule(document)))
            {
                _bookService.Void(DocumentTypes.CreditNote, document.Current.Id);
            }
        }
    }

    /// <summary>
    /// Its single rule is IsDelete equal to true, with no status check. Every other class here
    /// requires IsDelete false, so a deleted note reaches only this one.
    /// </summary>
    public class CreditNoteDeleteRules : IRuleEngine<CreditNote, MongoDocument>
    {
        private IBookOfAccountService<CreditNote, MongoDocument> _bookService;
        private int rowAffected = 0;
        private List<Rule> rules;

        public CreditNoteDeleteRules(IBookOfAccountService<CreditNote, MongoDocument> bookService)
        {
            _bookService = bookService;
            rules = new List<Rule>(){
                    new Rule("Current.IsDelete",
                         ExpressionType.Equal,
                         "true"
                         )
                    {

                    }
                };
        }

        public void Compile(IDocumentModel<CreditNote, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            if (RuleEngine.CompileRule<IDocumentModel<CreditNote, MongoDocument>>(rules).All(rule => rule(document)))
            {
                // Only the plain CreditNote type is passed, whereas the refund reset also names
                // CreditNoteWithPayment.
                rowAffected += _bookService.Delete(DocumentTypes.CreditNote, document.Current.Id);
            }
        }
    }

    /// <summary>
    /// Acts when a credit note leaves Void: previouseStatus must be Void, the current status
    /// anything but Void, and the note not deleted.
    /// </summary>
    public class CreditNotResetRules : IRuleEngine<CreditNote, MongoDocument>
    {
        private IBookOfAccountService<CreditNote, MongoDocument> _bookService;
        private List<Rule> rules;

        public CreditNotResetRules(IBookOfAccountService<CreditNote, MongoDocument> bookService)
        {

            rules = new List<Rule>(){
                    new Rule("Current.Status",
                         ExpressionType.NotEqual,
                         ((int)Status.Void).ToString()
                         )
                     {

                     },
                    new Rule("Current.IsDelete",
                         ExpressionType.Equal,
                         "false"
                         )
                    {

                    }
                };

            _bookService = bookService;
        }

        public void Compile(IDocumentModel<CreditNote, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            var comRules = RuleEngine.CompileRule<IDocumentModel<CreditNote, MongoDocument>>(rules);
            // Comparing the previous status with the current one makes this fire only on the
            // change out of Void. A note that stays Void fails the NotEqual rule and is handled by
            // CreditNoteVoidRules instead.
            if (previouseStatus == (int)Status.Void && comRules.All(rule => rule(document)))
            {
                // Set before Reset so that the service already holds CreditNoteWithoutPayment
                // during that call, whatever the note's new status is.
                _bookService.GLdocumentType = DocumentTypes.CreditNoteWithoutPayment;
                _bookService.Reset(document);
            }

        }
    }
}
