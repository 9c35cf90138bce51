/*
 * Declares two calculations: one turns a ProductItem list into a DocumentProducItemSummary list,
 * and the other takes a DocumentSummary and returns a DocumentSummary.
 */
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Models;
using System.Collections.Generic;

namespace Dallanix.Logic.Interfaces
{
    public interface IDocumentCalculatorService
    {
        List<DocumentProducItemSummary> CalculateProductItems(List<ProductItem> productItems);

        DocumentSummary CalculateSummary(DocumentSummary summary);
    }
}
