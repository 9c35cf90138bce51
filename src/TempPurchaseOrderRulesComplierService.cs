/*
 * Binds the inherited rules service to purchase orders stored as MongoDocument, adding no
 * behaviour of its own beyond wiring dependencies.
 */
using Dallanix.Data;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.GeneralLedger;
using Dallanix.Logic.Interfaces;

namespace Dallanix.Logic
{
    public class TempPurchaseOrderRulesComplierService : RulesComplierService<PurchaseOrder, MongoDocument>
    {
        /// <summary>
        /// The book service arrives third here but is passed last to the base constructor, which is
        /// where the base expects it.
        /// </summary>
        public TempPurchaseOrderRulesComplierService(ICurrentProfile currentProfile, IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler, IBookOfAccountService<PurchaseOrder, MongoDocument> bookService, IDocumentReferenceService documentReferenceService, IDocumentDataHandler<PurchaseOrder> documentDataHandler) : base(currentProfile, systemChartOfAccountHandler, documentReferenceService, documentDataHandler, bookService)
        {
        }

    }
}
