/*
 * Two helpers scoped to the current company's non-deleted documents: one loads the documents
 * matching given ids, the other returns ids of documents linked to a batch tax filing but missing
 * from a given id list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using Dallanix.Data;
using Dallanix.Data.Handlers;
using Dallanix.Data.Interfaces;
using Dallanix.Logic.Logics;
using MongoDB.Driver;
using Dallanix.Data.Models;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Models;
using MongoDB.Driver.Linq;

namespace Dallanix.Logic.Logics
{
    public partial class BatchTaxFilingLogic
    {
        private List<T> _getDocumentItem<T>(List<long> Ids, IDataHandler<T> dataHandler, DocumentTypes documentType) where T : class, IDocument, IBatchTaxFilingItem
        {
            // Ids that are deleted or belong to another company are dropped, so the result can be
            // shorter than Ids.
            var query = dataHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && Ids.Contains(c.Id));

            return query.ToList();
        }
        //รายการที่ปรับปรุงจะสร้างใหม่
        private List<long> _getExcludeDocumentItem<T>(long batchTaxFillingId, List<long> docIds,IDataHandler<T> dataHandler, DocumentTypes documentType) where T : class, IDocument, IBatchTaxFilingItem
        {
            // For example, if batch documents are 1, 2 and 3 and docIds is [2], the result is [1,
            // 3].
            var fullQuery = dataHandler.GetQuery(s => s.CompanyId == _currentProfile.Company.Id && !s.IsDelete && !docIds.Contains(s.Id) && s.BatchTaxFilingId == batchTaxFillingId);

            var items = fullQuery.Select(s => s.Id).ToList();

            return items;
        }
    }
}
