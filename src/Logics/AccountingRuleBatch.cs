/*
 * Holds one GL document together with its create-or-update mode and document types, as a single
 * batch item.
 */
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;

namespace Dallanix.Logic.Logics
{
    /// <summary>
    /// T is restricted to types implementing IGLDocument.
    /// </summary>
    public class AccountingRuleBatch<T> where T : IGLDocument
    {
        public DocumentModel<T, MongoDocument> Document { get; set; }

        public CreateUpdateMode Mode { get; set; }

        public DocumentTypes DocumentTypes { get; set; }

    }
}
