/*
 * Declares reference lookups that return IDocumentListResult, starting either from an IDocument or
 * from a list of ids. The id-list form is also offered as a Task.
 */
using Dallanix.APIClient;
using System.Threading.Tasks;

namespace Dallanix.Logic.Interfaces
{
    public interface ICumulativeBLCAndRECReferenceService
    {
        IDocumentListResult FindReferenceByMeResultBy(IDocument documentObject);

        Task<IDocumentListResult> FindReferenceResultByAsync(System.Collections.Generic.List<long> ids);

        IDocumentListResult FindReferenceResultBy(System.Collections.Generic.List<long> documentIds);
    }
}
