using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Core.Interface;
using Dallanix.Data;
using Dallanix.Data.Handlers;
using Dallanix.Data.Interfaces.MongoDocument;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Data.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Helpers;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Interfaces.Document;
using Dallanix.Logic.Models;
using Dallanix.Logic.Services;
using MongoDB.Bson;

namespace Dallanix.Logic
{
    public abstract partial class BaseDocumentLogic<T, TJson>
        where T : class, IDocument
        where TJson : class, IMongoDocument, new()
    {
        /// <summary>
        /// Cheque payments of the current company, read from the documents paid by cheque.
        /// </summary>
        protected ChequePaymentService _chequePaymentService
        {
            get { return new ChequePaymentService((InvoicingEntities)_documentDataHandler.Context(), _currentProfile.Company.Id); }
        }

        protected DocumentTransactionRepository _documentTransactionRepository
        {
            get { return new DocumentTransactionRepository(_chequePaymentService); }
        }

        protected ChequePaidRelationWithRepository _chequePaidRelationWithRepository
        {
            get { return new ChequePaidRelationWithRepository((InvoicingEntities)_documentDataHandler.Context(), _chequePaymentService); }
        }

        /// <summary>
        /// The chart of accounts of the current company, without deleted accounts.
        /// </summary>
        private IList<ChartOfAccount> GetChartOfAccountByCompanyId()
        {
            var context = (InvoicingEntities)_documentDataHandler.Context();
            return context.ChartOfAccount.AsNoTracking().Where(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete).ToList();
        }

        /// <summary>
        /// The chosen bills (invoices of the current company) with their Mongo bodies; a bill
        /// without a body is left out.
        /// </summary>
        private List<QuotationFromBill> GetQuotationFromBill(long[] billIds)
        {
            var context = (InvoicingEntities)_documentDataHandler.Context();
            var bills = context.Invoice.AsNoTracking().Where(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && billIds.Contains(c.Id)).ToList();
            var mongoHandler = (IMongoDataHandler<MongoDocument, IMongoDBContext>)new MongoDataHandler<MongoDocument, IMongoDBContext>(_mongoHandler.Context(), DocumentTypes.IV.GetMongoCollectionName());
            var bodies = mongoHandler.FindDocuments(bills.Select(b => new ObjectId(b.DocumentId)).ToList());
            return bills.Join(bodies, b => b.DocumentId, m => m.Id.ToString(), (b, m) => new QuotationFromBill
            {
                DocumentId = b.DocumentId,
                CurrentJson = m
            }).ToList();
        }

        /// <summary>
        /// The grid record of one listed document. The empty quotation placeholders, the
        /// withholding tax lines, the company preferences, the paid total and the cheque data are
        /// taken as PrepareDocument gathers them; the grid record is built from the references,
        /// channels and charts.
        /// </summary>
        private IDocumentResult _toDocumentResult(
            List<Bank> banks,
            IMongoDocument mongoDocument,
            IDocument document,
            bool isPartialQT,
            List<DocumentReference> partialPaymentRef,
            List<DocumentReference> referencedByMe,
            List<DocumentReference> referencedToMe,
            List<DocumentReference> otherRefs,
            List<SupplierInvoice> supplierInvoices,
            List<ProductItem> withholdingTaxItems,
            SupplierInvoice qtMongoDoc,
            TransactionJournal qtSqlDoc,
            List<BankAccount> bankAccounts,
            List<long> deletableIds,
            object chartOfAccounts,
            List<PettyCash> pettyCashes,
            List<Cheque> cheques,
            List<CreditCard> creditCards,
            List<OtherChannels> otherChannels,
            CompanyPreferences companyPreferences,
            List<PartialReference> partialRefs,
            object totalPaymentAmount,
            List<BatchTaxFiling> batchTaxFilingRefToMe,
            List<IDocumentTransactionView> paymentProcessDetail,
            List<DocumentTransactionView> chequePaymentContraView,
            List<BankLocation> bankLocations,
            ChequeDefaultBehaviors chequeDefaultBehaviors,
            List<long> chequeStatusIds)
        {
            var model = new DocumentModel<IDocument, IMongoDocument> { Current = document, CurrentJson = mongoDocument };
            return model.ToGridRecord(referencedToMe, referencedByMe, banks, bankAccounts, deletableIds, _currentProfile, otherRefs, partialRefs, null,
                chartOfAccounts as IList<ChartOfAccount>, supplierInvoices, batchTaxFilingRefToMe, pettyCashes, cheques, creditCards, otherChannels);
        }
    }
}
