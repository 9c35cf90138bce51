/*
 * Extends SimpleQuery with a status, custom models, chosen billing notes and withholding tax item
 * ids for document lists.
 */
using System.Collections.Generic;

namespace Dallanix.Data.Handlers.Documents
{
    /// <summary>
    /// A list query of a document screen.
    /// </summary>
    public class DocumentQuery : SimpleQuery
    {
        public DocumentQuery()
        {
            // Only this list starts empty; the other two lists stay null until they are set.
            WithholdingTaxItemIds = new List<long>();
        }

        public int DocumentStatus { get; set; }

        public List<CustomDocumentModel> CustomDocumentModels { get; set; }

        public List<InputBill> InputBills { get; set; }

        public List<long> WithholdingTaxItemIds { get; set; }
    }
}
