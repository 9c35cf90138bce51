/*
 * Binds the generic rules compiler to receivable invoices by passing the profile,
 * chart-of-accounts, reference, document and book services to the base class. It attaches no
 * posting rules of its own.
 */
using Dallanix.Data;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.GeneralLedger.Models;
using Dallanix.Logic.Interfaces;

namespace Dallanix.Logic.GeneralLedger
{
    public class ReceivableInvoiceRulesComplierService : RulesComplierService<ReceivableInvoice, MongoDocument>
    {
        /// <summary>
        /// The base constructor takes the book service last, so the base call must follow the base
        /// signature's order rather than this parameter list's.
        /// </summary>
        public ReceivableInvoiceRulesComplierService(ICurrentProfile currentProfile,
                                                       IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler,
                                                       IBookOfAccountService<ReceivableInvoice, MongoDocument> bookService,
                                                       IDocumentReferenceService documentReferenceService,
                                                       IDocumentDataHandler<ReceivableInvoice> documentDataHandler
                                                      )
                               : base(currentProfile, systemChartOfAccountHandler, documentReferenceService, documentDataHandler, bookService)
        {
        }


    }
}
