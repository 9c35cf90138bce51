/*
 * Extends IDocumentLogic<T> with a batch create or update, offered synchronously and as a Task,
 * where updateElasticSearch defaults to true.
 */
using Dallanix.Data;
using System.Threading.Tasks;

namespace Dallanix.Logic.Interfaces
{
    public interface ICumulativeDocumentLogic<T> : IDocumentLogic<T>
    {
        bool CreateUpdateBatchDocument(CreateUpdateMode _mode, T _document, bool updateElasticSearch = true);

        Task<bool> CreateUpdateBatchDocumentAsync(CreateUpdateMode _mode, T _document, bool updateElasticSearch = true);
    }
}
