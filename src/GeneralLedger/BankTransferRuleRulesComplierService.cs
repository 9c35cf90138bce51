/*
 * Builds the ledger posting rules for bank transfer documents and registers them, in a fixed
 * order, on the shared rules compiler. Each rule holds conditions on the document's transfer type
 * and payment method. When every condition matches, the rule adds one debit or credit for the
 * document amount through the book-of-account service that the compiler also holds. For a top-up,
 * one rule debits the destination petty cash account. Then, depending on the payment method, one
 * of three rules credits the source: system code 100 for cash, or the chart account of the source
 * bank account or petty cash, falling back to system code 111.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dallanix.CurrentProfile;
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.GeneralLedger.Interfaces;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using IDocumentReferenceService = Dallanix.Logic.Interfaces.IDocumentReferenceService;

namespace Dallanix.Logic.GeneralLedger {
    /// <summary>
    /// Registers the bank transfer rules with the base compiler, which runs them in the order
    /// attached and passes each one the same book service and system chart dictionary.
    /// </summary>
    public class BankTransferRuleRulesComplierService: RulesComplierService<BankTransfer, MongoDocument> {
        private IJournalLogic _journalEntryLogic;
        public BankTransferRuleRulesComplierService(IJournalLogic journalEntryLogic,
            ICurrentProfile currentProfile,
            IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler,
            IBookOfAccountService<BankTransfer, MongoDocument> bookService,
            IDataHandler<BankAccount> bankAccountHandler,
            IDocumentReferenceService documentReferenceService,
            IDocumentDataHandler<BankTransfer> documentDataHandler,
            IDataHandler<PettyCash> pettyCashHandler) : 
          base(currentProfile,
            systemChartOfAccountHandler,
            documentReferenceService,
            documentDataHandler,
            bookService) {
            _journalEntryLogic = journalEntryLogic;
            

            // The cash transfer rule debits system account 100.
            Attach(new BankTransferCashRule(bookService));

            // The rules below all run on every compile, and each one checks its own conditions, so
            // the attach order only sets the order in which entries are added to the book.
            Attach(new BankTransferBankAccountRule(bookService, bankAccountHandler));

            Attach(new BankTransferPettyCashRule(bookService, pettyCashHandler));

            Attach(new BankTransferCreditRule(bookService, pettyCashHandler));

            
            // The top-up debit rule is attached before the three top-up credit rules, so the GL
            // document type and date it sets on the shared book service are already in place when
            // a credit is added.
            Attach(new BankTransferTopUpRule(bookService, pettyCashHandler));

            
            // Exactly one of the next three credit rules matches a top-up whose method is cash,
            // bank or petty cash, which balances the debit from the top-up rule. A top-up with any
            // other method gets the debit and no credit.
            Attach(new BankTransferTopUpCashCreditRule(bookService));

            
            Attach(new BankTransferTopUpBankAccountCreditRule(bookService, bankAccountHandler));

            
            Attach(new BankTransferTopUpPettyCashCreditRule(bookService, pettyCashHandler));
        }

        
        
    }

    /// <summary>
    /// Credits system code 100 for a top-up paid in cash.
    /// </summary>
    public class BankTransferTopUpCashCreditRule : IRuleEngine<BankTransfer, MongoDocument> {
        private IBookOfAccountService<BankTransfer, MongoDocument> _bookService;

        /// <summary>
        /// Both conditions compare a document property path with the enum's integer value as a
        /// string, and all of them must hold for the posting to happen.
        /// </summary>
        private List<Rule> rules;

        public BankTransferTopUpCashCreditRule(IBookOfAccountService<BankTransfer, MongoDocument> bookService) {
            _bookService = bookService;
            rules = new List<Rule> {
                new Rule("Current.BankTransferType",
                    System.Linq.Expressions.ExpressionType.Equal,
                    ((int) BankTransferType.TOP_UP).ToString()),
                new Rule("Current.MethodPayment",
                    System.Linq.Expressions.ExpressionType.Equal,
                    ((int) BankTransferMethodPayment.CASH).ToString())
            };
        }

        /// <summary>
        /// The conditions are compiled again on every call. The mode, summary and previous status
        /// arguments are not used here.
        /// </summary>
        public void Compile(IDocumentModel<BankTransfer, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus) {
            if (RuleEngine.CompileRule<IDocumentModel<BankTransfer, MongoDocument>>(rules).All(rule => rule.Invoke(document))) {


                // Indexing the dictionary throws KeyNotFoundException if the company has no system
                // chart entry with code 100.
                _bookService.AddCredit(document, _systemChartOfAccounts[100], document.Current.Amount, "");
            }
        }

    }

    /// <summary>
    /// Credits the source bank account for a top-up paid by bank.
    /// </summary>
    public class BankTransferTopUpBankAccountCreditRule : IRuleEngine<BankTransfer, MongoDocument> {
        private IBookOfAccountService<BankTransfer, MongoDocument> _bookService;

        private List<Rule> rules;
        private IDataHandler<BankAccount> _bankAccountHandler;

        public BankTransferTopUpBankAccountCreditRule(IBookOfAccountService<BankTransfer, MongoDocument> bookService, IDataHandler<BankAccount> bankAccountHandler) {
            _bookService = bookService;
            rules = new List<Rule> {
                new Rule("Current.BankTransferType",
                    System.Linq.Expressions.ExpressionType.Equal,
                    ((int) BankTransferType.TOP_UP).ToString()),
                new Rule("Current.MethodPayment",
                    System.Linq.Expressions.ExpressionType.Equal,
                    ((int) BankTransferMethodPayment.BANK).ToString())
            };
            _bankAccountHandler = bankAccountHandler;
        }

        public void Compile(IDocumentModel<BankTransfer, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus) {
            if (RuleEngine.CompileRule<IDocumentModel<BankTransfer, MongoDocument>>(rules).All(rule => rule.Invoke(document))) {
                // For a bank top-up, FromBankingChannelId is read as the id of the source bank
                // account.
                var TransferBankId = Convert.ToInt64(document.Current.FromBankingChannelId);
                // The lookup also loads the account's ChartOfAccount, which the next step reads.
                var transferBankAccount = _bankAccountHandler.Find(b => b.Id == TransferBankId, c => c.ChartOfAccount);
                long chartOfAccountId;
                //ถ้าไม่มีการ เลือกบัญชี,ยกเว้น,ระบบบัญชีแยกประเภทไม่ได้เปิด
                if (transferBankAccount != null) {
                    // The account's own chart is used when it has one. Otherwise system code 111
                    // is used, as it also is when no bank account matches the id.
                    chartOfAccountId = (transferBankAccount.ChartOfAccount != null) ? transferBankAccount.ChartOfAccount.Id : _systemChartOfAccounts[111];
                } else {
                    chartOfAccountId = _systemChartOfAccounts[111];
                }

                // Example: a 500 bank top-up from an account with no linked chart credits the
                // chart mapped to system code 111 with 500.
                _bookService.AddCredit(document, chartOfAccountId, document.Current.Amount, "");
            }
        }
    }

    /// <summary>
    /// Credits the source petty cash for a top-up paid from petty cash, using the same lookup and
    /// fallback as the bank version but through the petty cash handler.
    /// </summary>
    public class BankTransferTopUpPettyCashCreditRule : IRuleEngine<BankTransfer, MongoDocument> {
        private IBookOfAccountService<BankTransfer, MongoDocument> _bookService;

        private List<Rule> rules;
        private IDataHandler<PettyCash> _pettyCashHandler;

        public BankTransferTopUpPettyCashCreditRule(IBookOfAccountService<BankTransfer, MongoDocument> bookService, IDataHandler<PettyCash> pettyCashHandler) {
            _bookService = bookService;
            rules = new List<Rule> {
                new Rule("Current.BankTransferType",
                    System.Linq.Expressions.ExpressionType.Equal,
                    ((int) BankTransferType.TOP_UP).ToString()),
                new Rule("Current.MethodPayment",
                    System.Linq.Expressions.ExpressionType.Equal,
                    ((int) BankTransferMethodPayment.PETTY_CASH).ToString())
            };
            _pettyCashHandler = pettyCashHandler;
        }

        public void Compile(IDocumentModel<BankTransfer, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus) {
            if (RuleEngine.CompileRule<IDocumentModel<BankTransfer, MongoDocument>>(rules).All(rule => rule.Invoke(document))) {
                // FromBankingChannelId is read here as a petty cash id, not a bank account id.
                var TransferBankId = Convert.ToInt64(document.Current.FromBankingChannelId);
                var transferPettyCash = _pettyCashHandler.Find(b => b.Id == TransferBankId, c => c.ChartOfAccount);
                long chartOfAccountId;
                //ถ้าไม่มีการ เลือกบัญชี,ยกเว้น,ระบบบัญชีแยกประเภทไม่ได้เปิด
                if (transferPettyCash != null) {
                    // The fallback is system code 111, the same code the bank credit rule uses.
                    chartOfAccountId = (transferPettyCash.ChartOfAccount != null) ? transferPettyCash.ChartOfAccount.Id : _systemChartOfAccounts[111];
                } else {
                    chartOfAccountId = _systemChartOfAccounts[111];
                }
                _bookService.AddCredit(document, chartOfAccountId, document.Current.Amount, "");
            }
        }
    }

    /// <summary>
    /// Debits the destination petty cash for every top-up, whatever the payment method, and records
    /// the destination on the document.
    /// </summary>
    public class BankTransferTopUpRule : IRuleEngine<BankTransfer, MongoDocument> {

        private IBookOfAccountService<BankTransfer, MongoDocument> _bookService;

        private List<Rule> rules;
        private IDataHandler<PettyCash> _pettyCashHandler;

        public BankTransferTopUpRule(IBookOfAccountService<BankTransfer, MongoDocument> bookService, IDataHandler<PettyCash> pettyCashHandler) {
            _bookService = bookService;
            rules = new List<Rule> {
                new Rule("Current.BankTransferType", 
                    System.Linq.Expressions.ExpressionType.Equal, 
                    ((int) BankTransferType.TOP_UP).ToString())
            };
            _pettyCashHandler = pettyCashHandler;
        }
        
        public void Compile(IDocumentModel<BankTransfer, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus) {
            // Only the transfer type is checked, so this rule matches every top-up.
            if (RuleEngine.CompileRule<IDocumentModel<BankTransfer, MongoDocument>>(rules).All(rule => rule.Invoke(document))) {
                // These two values are set on the shared book service, not on the document, so
                // they stay in place for the rules that run after this one in the same compile.
                _bookService.GLdocumentType = DocumentTypes.BANK_TRANSFER;
                _bookService.DocumentDate = document.Current.DocumentDate;

                // Reading .Value throws InvalidOperationException when the document has no
                // destination channel id.
                var TransferBankId = Convert.ToInt64(document.Current.ToBankingChannelId.Value);
                //used to get name of source payment
                var transferPettyCash = _pettyCashHandler.Find(b => b.Id == TransferBankId, c => c.ChartOfAccount);
                
                long chartOfAccountId;
                //ถ้าไม่มีการ เลือกบัญชี,ยกเว้น,ระบบบัญชีแยกประเภทไม่ได้เปิด
                if (transferPettyCash != null) {
                    // Attaching the found petty cash to the document lets its name be shown as the
                    // destination. When nothing is found, the property is left unchanged.
                    document.Current.ToBankingChannel = transferPettyCash;
                    // The destination's own chart is debited when linked. Otherwise system code
                    // 156 is debited, which is also used when no petty cash matches.
                    chartOfAccountId = (transferPettyCash.ChartOfAccount != null) ? transferPettyCash.ChartOfAccount.Id : _systemChartOfAccounts[156];
                } else {
                    chartOfAccountId = _systemChartOfAccounts[156];
                }
                // The amount is the same document amount that the matching credit rule posts, so
                // the debit and credit sides are equal.
                _bookService.AddDebit(document, chartOfAccountId, document.Current.Amount, "");
            }
        }
    }

    /// <summary>
    /// Transfers paid in cash debit system account 100; BankTransferCreditRule credits the source.
    /// </summary>
    public class BankTransferCashRule : IRuleEngine<BankTransfer, MongoDocument> {

        /// <summary>
        /// The book service passed in is the same one the compiler resets and saves around each
        /// compile.
        /// </summary>
        private IBookOfAccountService<BankTransfer, MongoDocument> _bookService;

        private List<Rule> rules;

        public BankTransferCashRule(IBookOfAccountService<BankTransfer, MongoDocument> bookService) {
            _bookService = bookService;
            rules = new List<Rule> {
                new Rule("Current.BankTransferType", 
                    System.Linq.Expressions.ExpressionType.Equal, 
                    ((int) BankTransferType.Transfer).ToString()),
                new Rule("Current.MethodPayment", 
                    System.Linq.Expressions.ExpressionType.Equal, 
                    ((int) BankTransferMethodPayment.CASH).ToString())
            };
        }
        
        public void Compile(IDocumentModel<BankTransfer, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus) {

            // Both conditions must hold: the type is a plain transfer, not a top-up, and the
            // payment method is cash.
            if (RuleEngine.CompileRule<IDocumentModel<BankTransfer, MongoDocument>>(rules).All(rule => rule.Invoke(document))) {
                _bookService.AddDebit(document, _systemChartOfAccounts[100], document.Current.Amount, "");
            }
        }
    }
}
