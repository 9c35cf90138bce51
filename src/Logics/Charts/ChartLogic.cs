/*
 * Declares the chart logic as a partial class built on the dashboard base logic and the chart
 * logic interface. Its constructor takes the current profile, one data handler per document kind,
 * a document reference service and a Mongo handler, and hands every one of them straight to the
 * base constructor. Nothing else is added here.
 */
using Dallanix.Data;
using Dallanix.Logic;
using Dallanix.Logic.Logics.Charts;

namespace Dallanix.Logic.Logics.Charts
{
    public partial class ChartLogic : BaseDashboardLogic, Dallanix.Logic.Interfaces.IChartLogic
    {
        /// <summary>
        /// Arguments go to the base positionally, in the same order they arrive, so adding,
        /// removing or reordering a handler means changing this parameter list and the base call
        /// together to match the base constructor.
        /// </summary>
        public ChartLogic(ICurrentProfile currentProfile,
            IDataHandler<DocumentReference> documentReferenceHandler,
            IDataHandler<Quotation> quotationHandler,
            IDataHandler<BillingNote> billingNoteHandler,
            IDataHandler<Invoice> invoiceHandler,
            IDataHandler<Receipt> receiptHandler,
            IDataHandler<Dallanix.Data.Models.CashInvoice> cashInvoiceHandler,
            IDataHandler<PurchaseOrder> purchaseOrderHandler,
            IDataHandler<Purchase> purchaseHandler,
            IDataHandler<CreditNote> creditNoteHandler,
            IDataHandler<DebitNote> debitNoteHandler,
            IDataHandler<WithholdingTax> withholdingTaxHandler,
            IDataHandler<ExpenseList> expenseHandler,
            IDataHandler<PayrollDetail> payrollDetailHandler,
            Dallanix.Logic.Interfaces.IDocumentReferenceService documentReferenceService,
            Dallanix.Data.Interfaces.MongoDocument.IMongoDataHandler<Dallanix.Data.Models.Mongo.MongoDocument, global::Core.Interface.IMongoDBContext> mongoHandler)
            : base(currentProfile,
                  documentReferenceHandler,
                  quotationHandler,
                  billingNoteHandler,
                  invoiceHandler,
                  receiptHandler,
                  cashInvoiceHandler,
                  purchaseOrderHandler,
                  purchaseHandler,
                  creditNoteHandler,
                  debitNoteHandler,
                  withholdingTaxHandler,
                  expenseHandler,
                  payrollDetailHandler,
                  documentReferenceService,
                  mongoHandler)
        {
        }
    }
}
