/*
 * Declares a single Compile step taking a document model, system chart-of-account ids keyed by
 * Int32, the create/update mode, a DocumentSummary and the previous status.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Mongo;
using Dallanix.Logic.Models;
using System;
using System.Collections.Generic;

namespace Dallanix.Logic.GeneralLedger
{
    public interface IRuleEngine<T, TJson>
                                         where T : IDocument
                                         where TJson : IMongoDocument
    {
        void Compile(IDocumentModel<T, TJson> document, IDictionary<Int32, Int64> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, Int32 previousStatus);
    }
}
