/*
 * Provides two async queries, one for outstanding invoices and one for outstanding payments. Each
 * takes a SimpleQuery and a CancellationToken and returns a document list result.
 */
using System.Threading;
using System.Threading.Tasks;
using Dallanix.Logic.Models;

namespace Dallanix.Logic.Interfaces
{
    public interface IOutstandingDocumentLogic
    {
        Task<IDocumentListResult> GetOutstandingInvoicesAsync(SimpleQuery query, CancellationToken ct);
        Task<IDocumentListResult> GetOutstandingPaymentsAsync(SimpleQuery query, CancellationToken ct);
    }
}
