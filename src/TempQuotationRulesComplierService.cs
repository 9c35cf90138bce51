/*
 * Binds the inherited rules service to quotations stored as MongoDocument, adding no behaviour of
 * its own beyond wiring dependencies.
 */
using Dallanix.Data;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.GeneralLedger;
using Dallanix.Logic.Interfaces;

namespace Dallanix.Logic
{
    public class TempQuotationRulesComplierService : RulesComplierService<Quotation, MongoDocument>
    {
        /// <summary>
        /// Parameters are reordered when forwarded: the book service, third here, goes last to the
        /// base constructor.
        /// </summary>
        public TempQuotationRulesComplierService(ICurrentProfile currentProfile, IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler, IBookOfAccountService<Quotation, MongoDocument> bookService, IDocumentReferenceService documentReferenceService, IDocumentDataHandler<Quotation> documentDataHandler) : base(currentProfile, systemChartOfAccountHandler, documentReferenceService, documentDataHandler, bookService)
        {
        }
    }
}
