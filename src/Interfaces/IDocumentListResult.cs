/*
 * Extends ISimpleListResult of IDocumentResult with decimal totals for value, non-VAT value and
 * VAT value, plus two bool flags.
 */
using Dallanix.Logic.Interfaces.Document;

namespace Dallanix.Logic.Interfaces
{
    public interface IDocumentListResult : ISimpleListResult<IDocumentResult>
    {
        decimal TotalValue { get; set; }

        decimal TotalNonVatValue { get; set; }

        decimal TotalVatValue { get; set; }

        bool IsDB { get; set; }

        bool IsShowLoadMore { get; set; }

    }
}
