/*
 * Specializes the generic rules compiler base for BillingNote documents stored as MongoDocument,
 * adding no logic of its own beyond passing its injected services to the base constructor.
 */
using Dallanix.Data;
using Dallanix.Data.Models.Mongo;
using System.Linq.Expressions;
using Dallanix.Logic.GeneralLedger;
using Dallanix.Logic.Interfaces;

namespace Dallanix.Logic
{
    public class TempBillingNoteRulesComplierService : RulesComplierService<BillingNote, MongoDocument>
    {
        /// <summary>
        /// Parameter order differs from the base call: bookService arrives third here but is
        /// forwarded last, after documentDataHandler.
        /// </summary>
        public TempBillingNoteRulesComplierService(ICurrentProfile currentProfile, IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler, IBookOfAccountService<BillingNote, MongoDocument> bookService, IDocumentReferenceService documentReferenceService, IDocumentDataHandler<BillingNote> documentDataHandler) : base(currentProfile, systemChartOfAccountHandler, documentReferenceService, documentDataHandler, bookService)
        {

        }


    }
}
