/*
 * Generic base for the Open API rule compilers. It adds no logic of its own: it forwards the
 * profile, system chart handler, reference service, document data handler and book service to
 * RulesComplierService, and each subclass then attaches its own rule engine.
 */
using Dallanix.Data;
using Dallanix.Data.Mongo;
using Dallanix.Logic.Interfaces;

namespace Dallanix.Logic.GeneralLedger.Rules
{
    public class OpenAPIRulesComplierService<TDocument, TMongoDocument> : RulesComplierService<TDocument, TMongoDocument>
        where TDocument : class, IDocument
        where TMongoDocument : IMongoDocument
    {
        public OpenAPIRulesComplierService(ICurrentProfile currentProfile,
            IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler,
            IBookOfAccountService<TDocument, TMongoDocument> bookService,
            IDocumentReferenceService documentReferenceService,
            IDocumentDataHandler<TDocument> documentDataHandler)
            : base(currentProfile: currentProfile, systemChartOfAccountHandler: systemChartOfAccountHandler, documentReferenceService: documentReferenceService, dataHandler: documentDataHandler, bookService)
        {

        }
    }
}
