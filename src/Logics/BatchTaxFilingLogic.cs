/*
 * Saves a tax-filing batch that groups purchase, direct-expense and sales tax documents for one
 * claim month. CreateUpdateAsync splits the incoming items into one id list per document type. It
 * then either numbers and inserts a new filing or loads and overwrites an existing one, and inside
 * one database transaction it saves the filing and links the listed documents through
 * BatchTaxFilingExtensions; on edit it also unlinks some. Only after a commit does it rebuild the
 * buy-side item list from the stored purchases and expenses, enqueue a message and notify
 * _batchTaxFilingRule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Threading.Tasks;
using System.Web;
using Dallanix.Data;
using Dallanix.Data.Extensions;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Exceptions;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.GeneralLedger.Rules;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Logics.Payments;
using Dallanix.Logic.Models;
using Dallanix.Logic.Services;

namespace Dallanix.Logic.Logics
{
    public partial class BatchTaxFilingLogic
    {
        #region "attributes"

        /// <summary>
        /// Store for the filings themselves: it finds the previous number in the month, loads the
        /// record on edit, saves it, and its Context() opens the transaction that wraps each save.
        /// </summary>
        private readonly IDataHandler<Data.BatchTaxFiling> _dataHandler;
        private BankTransferService _bankTransferService;

        /// <summary>
        /// Purchase and expense handlers serve twice: the extension calls use them to link and
        /// unlink documents, and _getDocumentItem uses them to reload documents for the returned
        /// BuyItems.
        /// </summary>
        private IDataHandler<Purchase> _dataHandlerPurchase;
        private IDataHandler<Data.ExpenseList> _dataHandlerExpense;
        private IDataHandler<Invoice> _dataHandlerInvoice;
        private IDataHandler<CashInvoice> _dataHandlerCashInvoice;
        /// <summary>
        /// Invoice, cash invoice, credit note and debit note handlers are only used to link and
        /// unlink sell-side documents; nothing here reloads them.
        /// </summary>
        private IDataHandler<CreditNote> _dataHandlerCreditNote;
        private IDataHandler<DebitNote> _dataHandlerDebitNote;
        private IDataHandler<SupplierInvoice> _dataHandlerSupplierInvoice;
        private IDataHandler<SaleCashReportView> _dataHandlerSaleCashReportView;
        private IDataHandler<PurchaseTaxDocumentView> _dataHandlerPurchaseTax;
        private PayableBatchTaxFilingService _payableBatchTaxFilingService;
        private IDataHandler<Bank> _dataHandlerBank;
        private IDataHandler<BankAccount> _dataHandlerBankAccount;
        /// <summary>
        /// Notified once per successful save, with the saved entity and the document serials; it is
        /// not reached when the transaction throws.
        /// </summary>
        private BatchTaxFilingRule _batchTaxFilingRule;
        private BatchTaxFilingPaidRule _batchTaxFilingPaidRule;

        private IDocumentLogic<IDocumentModel<Purchase, MongoDocument>> _documentLogicPurchase;
        private IDocumentLogic<IDocumentModel<Data.ExpenseList, MongoDocument>> _documentLogicExpenseList;
        private IDocumentLogic<IDocumentModel<Invoice, MongoDocument>> _documentLogicInvoice;
        private IDocumentLogic<IDocumentModel<CashInvoice, MongoDocument>> _documentLogicCashInvoice;
        private IDocumentLogic<IDocumentModel<CreditNote, MongoDocument>> _documentLogicCreditNote;
        private IDocumentLogic<IDocumentModel<DebitNote, MongoDocument>> _documentLogicDebitNote;
        private IDataHandler<PettyCash> _dataHandlerPettyCash;

        #endregion

        /// <summary>
        /// Every dependency arrives by injection and is stored as given, without null checks, so a
        /// missing one only fails when a method first uses it.
        /// </summary>
        public BatchTaxFilingLogic(
            ICurrentProfile currentProfile,
            IDataHandler<Data.BatchTaxFiling> dataHandler,
            IDataHandler<Purchase> dataHandlerPurchase,
            IDataHandler<Data.ExpenseList> dataHandlerExpense,
            IDataHandler<SaleCashReportView> dataHandlerSaleCashReportView,
            IDataHandler<PurchaseTaxDocumentView> dataHandlerPurchaseTax,
            IDataHandler<SupplierInvoice> dataHandlerSupplierInvoice,
            PayableBatchTaxFilingService payableBatchTaxFilingService,
            IDataHandler<Invoice> dataHandlerInvoice,
            IDataHandler<CashInvoice> dataHandlerCashInvoice,
            IDataHandler<CreditNote> dataHandlerCreditNote,
            IDataHandler<DebitNote> dataHandlerDebitNote,
            IDataHandler<Bank> dataHandlerBank,
            IDataHandler<BankAccount> dataHandlerBankAccount,
            BatchTaxFilingRule batchTaxFilingRule,
            BatchTaxFilingPaidRule batchTaxFilingPaidRule,

            IDocumentLogic<IDocumentModel<Purchase, MongoDocument>> documentLogicPurchase,
            IDocumentLogic<IDocumentModel<Data.ExpenseList, MongoDocument>> documentLogicExpenseList,
            IDocumentLogic<IDocumentModel<Invoice, MongoDocument>> documentLogicInvoice,
            IDocumentLogic<IDocumentModel<CashInvoice, MongoDocument>> documentLogicCashInvoice,
            IDocumentLogic<IDocumentModel<CreditNote, MongoDocument>> documentLogicCreditNote,
            IDocumentLogic<IDocumentModel<DebitNote, MongoDocument>> documentLogicDebitNote,
            IWebSocket webSocket,
            IDataHandler<PettyCash> dataHandlerPettyCash,
            BankTransferService bankTransferService
            )
        {
            _currentProfile = currentProfile;
            _dataHandler = dataHandler;
            _dataHandlerPurchase = dataHandlerPurchase;
            _dataHandlerExpense = dataHandlerExpense;
            _dataHandlerInvoice = dataHandlerInvoice;
            _dataHandlerCashInvoice = dataHandlerCashInvoice;
            _dataHandlerCreditNote = dataHandlerCreditNote;
            _dataHandlerDebitNote = dataHandlerDebitNote;
            _dataHandlerBank = dataHandlerBank;
            _dataHandlerBankAccount = dataHandlerBankAccount;
            _dataHandlerSaleCashReportView = dataHandlerSaleCashReportView;
            _dataHandlerPurchaseTax = dataHandlerPurchaseTax;
            _dataHandlerSupplierInvoice = dataHandlerSupplierInvoice;
            _payableBatchTaxFilingService = payableBatchTaxFilingService;
            _batchTaxFilingRule = batchTaxFilingRule;
            _batchTaxFilingPaidRule = batchTaxFilingPaidRule;

            _documentLogicPurchase = documentLogicPurchase;
            _documentLogicExpenseList = documentLogicExpenseList;
            _documentLogicInvoice = documentLogicInvoice;
            _documentLogicCashInvoice = documentLogicCashInvoice;
            _documentLogicCreditNote = documentLogicCreditNote;
            _documentLogicDebitNote = documentLogicDebitNote;
            _dataHandlerPettyCash = dataHandlerPettyCash;
            _webSocket = webSocket;
            _bankTransferService = bankTransferService;
        }

        #region "public methods"

        public Task<Models.BatchTaxFilingResult> CreateUpdateAsync(CreateUpdateMode mode, Models.BatchTaxFilingResult model)
        {
            // The whole save runs on a thread-pool thread; any exception, including the rethrown
            // transaction failure, surfaces when the caller awaits the task.
            return Task.Run(() =>
            {
                var companyId = _currentProfile.Company.Id;
                Data.BatchTaxFiling entity = null;

                // Items are routed by DocumentType: buy items split into Purchase and
                // DirectExpense, sell items into Tax, CashInvoice, CreditTaxInvoice and
                // DebitTaxInvoice. An item of any other type falls into no list and is neither
                // linked nor unlinked. A null BuyItems or SellItems throws here, before anything
                // is written, and duplicate ids are kept as sent.
                var buyIds = model.BuyItems.Where(c => c.DocumentType == DocumentTypes.Purchase).Select(s => s.DocumentId).ToList();
                var expenseIds = model.BuyItems.Where(c => c.DocumentType == DocumentTypes.DirectExpense).Select(s => s.DocumentId).ToList();
                var invoiceIds = model.SellItems.Where(c => c.DocumentType == DocumentTypes.Tax).Select(s => s.DocumentId).ToList();
                var cashInvoiceIds = model.SellItems.Where(c => c.DocumentType == DocumentTypes.CashInvoice).Select(s => s.DocumentId).ToList();
                var creditNoteIds = model.SellItems.Where(c => c.DocumentType == DocumentTypes.CreditTaxInvoice).Select(s => s.DocumentId).ToList();
                var debitNoteIds = model.SellItems.Where(c => c.DocumentType == DocumentTypes.DebitTaxInvoice).Select(s => s.DocumentId).ToList();

                if (mode == CreateUpdateMode.Add)
                {
                    // Numbering restarts every calendar month per company: the highest No among
                    // non-deleted filings with the same claim year and month is taken. For
                    // example, if March already holds Nos 0, 1 and 2, the new filing gets 3; the
                    // first filing of April gets 0.
                    var bt = _dataHandler.GetQuery(c => c.CompanyId == _currentProfile.Company.Id && c.IsDelete == false && c.ClaimDate.Year == model.ClaimDate.Year && c.ClaimDate.Month == model.ClaimDate.Month)?.OrderByDescending(c => c.No)?.FirstOrDefault();
                    int fNo = 0;
                    if (bt != null)
                    {
                        fNo = bt.No + 1;
                    }

                    // A new filing always starts in the Filing status. Totals, brought-forward
                    // amount and Value are copied from the model as given; nothing here recomputes
                    // them from the linked documents.
                    entity = new Data.BatchTaxFiling()
                    {
                        CompanyId = _currentProfile.Company.Id,
                        CreatedBy = _currentProfile.User.Id,
                        ModifiedBy = _currentProfile.User.Id,
                        CreatedOn = DateTime.Now,
                        ModifiedOn = DateTime.Now,

                        Status = BatchTaxFilingStatus.Filing,

                        ClaimDate = model.ClaimDate,

                        TotalBuyValue = model.TotalBuyValue,
                        TotalBuyVatValue = model.TotalBuyVatValue,
                        TotalSellValue = model.TotalSellValue,
                        TotalSellVatValue = model.TotalSellVatValue,
                        BroughtForward = model.BroughtForward,

                        Value = model.Value,
                        No = fNo,
                    };

                    // The filing row and the document links commit or roll back together, so a
                    // failure while linking leaves no half-built filing. The link calls read
                    // entity.Id, so Save must run before them.
                    using (var transaction = _dataHandler.Context().Database.BeginTransaction())
                    {
                        try
                        {
                            // Save BatchTaxFiling
                            _dataHandler.Save(CreateUpdateMode.Add, transaction.UnderlyingTransaction, entity);

                            // AddBuyDocument
                            BatchTaxFilingExtensions.AddBuyDocumentItem(entity.Id, buyIds, _dataHandlerPurchase, DocumentTypes.Purchase, companyId);
                            BatchTaxFilingExtensions.AddBuyDocumentItem(entity.Id, expenseIds, _dataHandlerExpense, DocumentTypes.DirectExpense, companyId);

                            // Add SellDocument
                            BatchTaxFilingExtensions.AddSellDocumentItem(entity.Id, invoiceIds, _dataHandlerInvoice, DocumentTypes.Tax, companyId);
                            BatchTaxFilingExtensions.AddSellDocumentItem(entity.Id, cashInvoiceIds, _dataHandlerCashInvoice, DocumentTypes.CashInvoice, companyId);
                            BatchTaxFilingExtensions.AddSellDocumentItem(entity.Id, creditNoteIds, _dataHandlerCreditNote, DocumentTypes.CreditTaxInvoice, companyId);
                            BatchTaxFilingExtensions.AddSellDocumentItem(entity.Id, debitNoteIds, _dataHandlerDebitNote, DocumentTypes.DebitTaxInvoice, companyId);

                            transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            // Rollback happens before rethrowing, so the caller sees the original
                            // exception and neither the message nor the rule notification below is
                            // reached.
                            transaction.Rollback();
                            throw ex;
                        }
                    }
                }
                else
                {
                    // Edit only finds a filing that belongs to the current company and is not
                    // deleted; an id from another company or a deleted filing is treated the same
                    // as a missing one.
                    entity = _dataHandler.Find(c => c.Id == model.Id && c.CompanyId == _currentProfile.Company.Id && c.IsDelete == false);

                    // No Document
                    if (entity == null)
                    {
                        throw new FlowAdvanceException(ExceptionCode.DocumentCannotBeSaved, Data.Exceptions.MessageTypes.Error, ExceptionCode.DocumentCannotBeSaved.ToString());
                    }

                    //remove
                    var buyExcludedIds = this._getExcludeDocumentItem(entity.Id, buyIds, _dataHandlerPurchase, DocumentTypes.Purchase);
                    // The exclusion lists are gathered per document type before any field changes
                    // and outside the transaction, using the ids the model now sends. They are
                    // applied only after the new links are added, inside the transaction.
                    var expenseExcludedIds = this._getExcludeDocumentItem(entity.Id, expenseIds, _dataHandlerExpense, DocumentTypes.DirectExpense);
                    var invoiceExcludedIds = this._getExcludeDocumentItem(entity.Id, invoiceIds, _dataHandlerInvoice, DocumentTypes.Tax);
                    var cashInvoiceExcludedIds = this._getExcludeDocumentItem(entity.Id, cashInvoiceIds, _dataHandlerCashInvoice, DocumentTypes.CashInvoice);
                    var creditNoteExcludedIds = this._getExcludeDocumentItem(entity.Id, creditNoteIds, _dataHandlerCreditNote, DocumentTypes.CreditTaxInvoice);
                    var debitNoteExcludedIds = this._getExcludeDocumentItem(entity.Id, debitNoteIds, _dataHandlerDebitNote, DocumentTypes.DebitTaxInvoice);
                   

                    // On edit the No and Status are never touched. A ClaimDate moved into another
                    // month therefore keeps the number it was given in its original month.
                    entity.ModifiedOn = DateTime.Now;
                    entity.ModifiedBy = _currentProfile.User.Id;

                    entity.ClaimDate = model.ClaimDate;

                    entity.TotalBuyValue = model.TotalBuyValue;
                    entity.TotalBuyVatValue = model.TotalBuyVatValue;
                    entity.TotalSellValue = model.TotalSellValue;
                    entity.TotalSellVatValue = model.TotalSellVatValue;
                    entity.BroughtForward = model.BroughtForward;

                    entity.Value = model.Value;

                    // Adds run before removals in the same transaction. If any of the twelve calls
                    // throws, the edited totals and all link changes roll back together.
                    using (var transaction = _dataHandler.Context().Database.BeginTransaction())
                    {
                        try
                        {
                            // Save BatchTaxFiling
                            _dataHandler.Save(CreateUpdateMode.Edit, transaction.UnderlyingTransaction, entity);

                            // AddBuyDocument
                            BatchTaxFilingExtensions.AddBuyDocumentItem(entity.Id, buyIds, _dataHandlerPurchase, DocumentTypes.Purchase, companyId);
                            BatchTaxFilingExtensions.AddBuyDocumentItem(entity.Id, expenseIds, _dataHandlerExpense, DocumentTypes.DirectExpense, companyId);

                            // Add SellDocument
                            BatchTaxFilingExtensions.AddSellDocumentItem(entity.Id, invoiceIds, _dataHandlerInvoice, DocumentTypes.Tax, companyId);
                            BatchTaxFilingExtensions.AddSellDocumentItem(entity.Id, cashInvoiceIds, _dataHandlerCashInvoice, DocumentTypes.CashInvoice, companyId);
                            BatchTaxFilingExtensions.AddSellDocumentItem(entity.Id, creditNoteIds, _dataHandlerCreditNote, DocumentTypes.CreditTaxInvoice, companyId);
                            BatchTaxFilingExtensions.AddSellDocumentItem(entity.Id, debitNoteIds, _dataHandlerDebitNote, DocumentTypes.DebitTaxInvoice, companyId);

                            BatchTaxFilingExtensions.RemoveBuyDocumentItem(buyExcludedIds, _dataHandlerPurchase, DocumentTypes.Purchase, companyId);
                            BatchTaxFilingExtensions.RemoveBuyDocumentItem(expenseExcludedIds, _dataHandlerExpense, DocumentTypes.DirectExpense, companyId);
                            BatchTaxFilingExtensions.RemoveSellDocumentItem(invoiceExcludedIds, _dataHandlerInvoice, DocumentTypes.Tax, companyId);
                            BatchTaxFilingExtensions.RemoveSellDocumentItem(cashInvoiceExcludedIds, _dataHandlerCashInvoice, DocumentTypes.CashInvoice, companyId);
                            BatchTaxFilingExtensions.RemoveSellDocumentItem(creditNoteExcludedIds, _dataHandlerCreditNote, DocumentTypes.CreditTaxInvoice, companyId);
                            BatchTaxFilingExtensions.RemoveSellDocumentItem(debitNoteExcludedIds, _dataHandlerDebitNote, DocumentTypes.DebitTaxInvoice, companyId);

                            transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            transaction.Rollback();
                            throw ex;
                        }
                    }
                }

                // The returned buy side is rebuilt from the stored purchases and expenses, not
                // echoed from the request, so each item's type and serial come from the saved
                // documents. SellItems are returned exactly as received.
                var buys = this._getDocumentItem(buyIds, _dataHandlerPurchase, DocumentTypes.Purchase);
                var expense = this._getDocumentItem(expenseIds, _dataHandlerExpense, DocumentTypes.DirectExpense);
                // Purchases and expenses are cast to IDocument so that both kinds fit one list.
                // For example, 2 purchases and 1 expense give 3 BuyItems and 3 product items, in
                // that order.
                var sells = buys.Select(c => (IDocument)c).Concat(expense.Select(c => (IDocument)c)).ToList();

                model.Id = entity.Id;
                model.No = entity.No;
                model.BuyItems = sells.Select(c => new BatchTaxFilingItem() { DocumentId = c.Id, DocumentType = c.GetDocumentType(), DocumentSerial = c.DocumentSerial }).ToList();
                // Each product item carries only the document serial; this list becomes the
                // ProductItems of the MongoDocument handed to the rule.
                var productItem = sells.Select(c => new ProductItem() { DocumentSerial = c.DocumentSerial })?.ToList();

                // The message mode mirrors the save mode: Add for new filings and Update for
                // edits. It is sent only after a commit, and it carries the model with its Id, No
                // and rebuilt BuyItems already filled in.
                EnqueueMessage(model, mode == CreateUpdateMode.Add ? MessageMode.Add : MessageMode.Update);

                // Current holds the saved entity itself, so the rule sees the final totals, the
                // ClaimDate and the number assigned in this call.
                var documentModel = new DocumentModel<Data.BatchTaxFiling, MongoDocument>()
                {
                    Current = entity,
                    CurrentJson = new MongoDocument
                    {
                        ProductItems = productItem
                    }
                };

                // The rule is notified last and is told the document type is BatchTaxFiling. Any
                // exception it raises reaches the caller only after the filing has already been
                // committed.
                _batchTaxFilingRule.Notify(documentModel, mode, DocumentTypes.BatchTaxFiling);
                return model;
            });
        }

        public Task<BatchTaxFilingInitialForm> GetInitialFormAsync(DocumentQuery _searchQuery, PostDocumentRequest postDocumentRequest)
        {
            return Task.Run(() =>
            {
                List<Party> parties = new List<Party>();
                List<Product> products = new List<Product>();

                return new BatchTaxFilingInitialForm()
                {
                };
            });
        }

        #endregion
    }
}
