/*
 * Holds the invoice posting rules. Each class builds a fixed list of Rule conditions in its
 * constructor. On every Compile it compiles that list with RuleEngine.CompileRule and runs it on
 * the document. Only when all conditions hold does it make one kind of book-of-account change:
 * credit the receipt, post the remaining collection, void, delete, void the payment or reset the
 * invoice's entries.
 */
using Dallanix.Data;
using Dallanix.Data.Models.Mongo;
using System;
using System.Linq.Expressions;
using System.Collections.Generic;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Logic.Models;
using Dallanix.Logic.Extensions;
using System.Linq;


namespace Dallanix.Logic.GeneralLedger
{
    /// <summary>
    /// Credits the grand total of an invoice that is paid, not deleted, and neither of the Credit
    /// nor the Installment credit type.
    /// </summary>
    public class TaxInvoiceCreditCashOnHand : IRuleEngine<Invoice, MongoDocument>
    {
        private IBookOfAccountService<Invoice, MongoDocument> _bookService;
        private List<Rule> _rules;
        public TaxInvoiceCreditCashOnHand(IBookOfAccountService<Invoice, MongoDocument> bookService) {
            _bookService = bookService;
            // Enum conditions are written as integer text, because CompileRule reads enum members
            // with int.Parse. The bool condition is written as "False" for Convert.ChangeType.
            _rules = new List<Rule> {
                new Rule("CurrentJson.CreditType", ExpressionType.NotEqual, ((int)CreditTypes.Credit).ToString()),
                new Rule("CurrentJson.CreditType", ExpressionType.NotEqual, ((int)CreditTypes.Installment).ToString()),
                new Rule("Current.Status", ExpressionType.Equal, ((int)InvoiceStatus.Paid).ToString()),
                new Rule("Current.IsDelete", ExpressionType.Equal, false.ToString())
            };
        }

        public void Compile(IDocumentModel<Invoice, MongoDocument> document,
            IDictionary<int, long> _systemChartOfAccounts,
            CreateUpdateMode mode,
            DocumentSummary documentSummary, int previouseStatus)
        {
            // The previous-status rule is added to a copy of the shared rule list for this call
            // only, so the status must be above this call's previous status.
            var rules = new List<Rule>(_rules) { new Rule("Current.StatusInt", ExpressionType.GreaterThan, previouseStatus.ToString()) };
            // All stops at the first condition that fails, so later conditions are not checked
            // once one is false.
            if (RuleEngine.CompileRule<IDocumentModel<Invoice, MongoDocument>>(rules).All(rule => rule(document)))
            {
                // If the book already holds a cash-on-hand line for this invoice, the credit goes
                // to cash on hand. Otherwise it goes to the DebtorsUnknown account.
                if (_bookService.IsContainCashOnHand(document.Current.Id, DocumentTypes.Invoice, _systemChartOfAccounts[(int)ChartOfAccountEnum.CashOnHand]))
                {
                    _bookService.AddCredit(document, _systemChartOfAccounts[(int)ChartOfAccountEnum.CashOnHand], documentSummary.GrandTotal, string.Empty, string.Empty);
                }
                else
                {
                    _bookService.AddCredit(document, _systemChartOfAccounts[(int)ChartOfAccountEnum.DebtorsUnknown], documentSummary.GrandTotal, string.Empty, string.Empty);
                }
            }
		}
    }

    /// <summary>
    /// Posts the remaining collection of an invoice that is paid and not deleted, as a receipt
    /// voucher dated on the invoice's payment date.
    /// </summary>
    public class TaxInvoiceRemaingCollectRules : IRuleEngine<Invoice, MongoDocument>
    {
        private IBookOfAccountService<Invoice, MongoDocument> _bookService;
        private List<Rule> rules;
        public TaxInvoiceRemaingCollectRules(IBookOfAccountService<Invoice, MongoDocument> bookService) {
            _bookService = bookService;
            rules = new List<Rule> {
                new Rule("Current.Status", ExpressionType.Equal, ((int)InvoiceStatus.Paid).ToString()),
                new Rule("Current.IsDelete", ExpressionType.Equal, false.ToString())
            };
        }

        public void Compile(IDocumentModel<Invoice, MongoDocument> document,
            IDictionary<int, long> _systemChartOfAccounts,
            CreateUpdateMode mode,
            DocumentSummary documentSummary, int previouseStatus)
        {
            // Unlike the cash-on-hand rule, there is no previous-status condition here, so a paid
            // invoice meets the conditions on every call.
            if (RuleEngine.CompileRule<IDocumentModel<Invoice, MongoDocument>>(rules).All(rule => rule(document)))
            {
                // The document type and date are set on the shared book service first, so they are
                // in place when AddRemainingCollection runs.
                _bookService.GLdocumentType = DocumentTypes.ReceiptVoucher;
                // The cast to DateTime needs DatePayment to hold a value.
                _bookService.DocumentDate = (DateTime)document.Current.DatePayment;
                _bookService.AddRemainingCollection(document.Current, _systemChartOfAccounts, documentSummary.GrandTotal, string.Empty, string.Empty);
            }
		}
    }
	
	/// <summary>
	/// Voids the invoice's book entries when its status is Void and it is not deleted.
	/// </summary>
	public class TaxInvoiceVoidRules : IRuleEngine<Invoice, MongoDocument>
    {
        private IBookOfAccountService<Invoice, MongoDocument> _bookService;
        private List<Rule> rules;
        public TaxInvoiceVoidRules(IBookOfAccountService<Invoice, MongoDocument> bookService) {
            _bookService = bookService;
            rules = new List<Rule> {
                new Rule("Current.Status", ExpressionType.Equal, ((int)InvoiceStatus.Void).ToString()),
                new Rule("Current.IsDelete", ExpressionType.Equal, false.ToString())
            };
        }

        public void Compile(IDocumentModel<Invoice, MongoDocument> document,
            IDictionary<int, long> _systemChartOfAccounts,
            CreateUpdateMode mode,
            DocumentSummary documentSummary, int previouseStatus)
        {
            // These conditions do not look at the previous status, so an invoice that stays Void
            // meets them on every call.
            if (RuleEngine.CompileRule<IDocumentModel<Invoice, MongoDocument>>(rules).All(rule => rule(document)))
            {
                _bookService.Void(DocumentTypes.Invoice, document.Current.Id);
            }
		}
    }
	
	/// <summary>
	/// Removes the invoice's book entries once the invoice is flagged as deleted, whatever its
	/// status.
	/// </summary>
	public class TaxInvoiceDeleteRules : IRuleEngine<Invoice, MongoDocument>
    {
        private IBookOfAccountService<Invoice, MongoDocument> _bookService;
        private List<Rule> rules;
        public TaxInvoiceDeleteRules(IBookOfAccountService<Invoice, MongoDocument> bookService) {
            _bookService = bookService;
            rules = new List<Rule> {
                new Rule("Current.IsDelete", ExpressionType.Equal, true.ToString())
            };
        }

        public void Compile(IDocumentModel<Invoice, MongoDocument> document,
            IDictionary<int, long> _systemChartOfAccounts,
            CreateUpdateMode mode,
            DocumentSummary documentSummary, int previouseStatus)
        {
            if (RuleEngine.CompileRule<IDocumentModel<Invoice, MongoDocument>>(rules).All(rule => rule(document)))
            {
                _bookService.Delete(DocumentTypes.Invoice, document.Current.Id);
            }
		}
    }
	
    /// <summary>
    /// Reverses the receipt-voucher payment when an invoice goes from Paid back to WaitingReceipt.
    /// </summary>
    public class TaxInvoiceResetPaymentRules : IRuleEngine<Invoice, MongoDocument>
    {
        private IBookOfAccountService<Invoice, MongoDocument> _bookService;
        private List<Rule> rules;
        public TaxInvoiceResetPaymentRules(IBookOfAccountService<Invoice, MongoDocument> bookService) {
            rules = new List<Rule> {
                new Rule("Current.Status", ExpressionType.Equal, ((int)InvoiceStatus.WaitingReceipt).ToString()),
                new Rule("Current.IsDelete", ExpressionType.Equal, false.ToString())
            };
            _bookService = bookService;
        }

        /// <summary>
        /// The conditions are compiled before the status check runs, even on calls that end up
        /// doing nothing.
        /// </summary>
        public void Compile(IDocumentModel<Invoice, MongoDocument> document,
            IDictionary<int, long> _systemChartOfAccounts,
            CreateUpdateMode mode,
            DocumentSummary documentSummary, int previouseStatus)
        {
            var compiledRule = RuleEngine.CompileRule<IDocumentModel<Invoice, MongoDocument>>(rules);
            // The previous status is checked first, so the rules run only for a Paid-to-WaitingReceipt
            // change.
            if (previouseStatus == (int)InvoiceStatus.Paid && compiledRule.All(rule => rule(document)))
            {
                // The receipt-voucher payment tied to this invoice is voided, and the invoice's
                // other entries are left to the other rules.
                _bookService.VoidPayment(DocumentTypes.ReceiptVoucher, DocumentTypes.Invoice, document.Current.Id);
            }
        }
    }

    /// <summary>
    /// Rebuilds an invoice's entries when it leaves Void for any other status and is not deleted.
    /// </summary>
    public class TaxInvoiceResetRules : IRuleEngine<Invoice, MongoDocument>
    {
        private IBookOfAccountService<Invoice, MongoDocument> _bookService;
        private List<Rule> rules;
        public TaxInvoiceResetRules(IBookOfAccountService<Invoice, MongoDocument> bookService) {
            _bookService = bookService;
            rules = new List<Rule> {
                new Rule("Current.Status", ExpressionType.NotEqual, ((int)InvoiceStatus.Void).ToString()),
                new Rule("Current.IsDelete", ExpressionType.Equal, false.ToString())
            };
        }

        public void Compile(IDocumentModel<Invoice, MongoDocument> document,
            IDictionary<int, long> _systemChartOfAccounts,
            CreateUpdateMode mode,
            DocumentSummary documentSummary, int previouseStatus)
        {
            var compiledRule = RuleEngine.CompileRule<IDocumentModel<Invoice, MongoDocument>>(rules);
            // Both checks are needed together: the previous status must be Void, and the current
            // status must not be Void.
            if (previouseStatus == (int)InvoiceStatus.Void && compiledRule.All(rule => rule(document))) {
                // Credit-card and debit-card invoices are reset as receipt vouchers, and every
                // other credit type as a sales journal. The type is set before Reset runs.
                _bookService.GLdocumentType = (document.CurrentJson.CreditType == CreditTypes.CreditCard || document.CurrentJson.CreditType == CreditTypes.DebitCard) ? DocumentTypes.ReceiptVoucher : DocumentTypes.SalesJournal;
                _bookService.Reset(document);
            }
        }
    }
	
	
}
