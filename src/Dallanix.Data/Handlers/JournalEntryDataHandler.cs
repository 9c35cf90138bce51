/*
 * Reads one company's journal entries, narrowing them by status, id and document type only where
 * each is given.
 */
using System.Collections.Generic;
using System.Linq;
using Dallanix.Data.Interfaces;

namespace Dallanix.Data.Handlers
{
    public class JournalEntryDataHandler : DataHandler<JournalEntry>, IJournalEntryDataHandler
    {
        public JournalEntryDataHandler(InvoicingEntities context)
            : base(context)
        {
        }

        public IList<JournalEntry> GetList(long companyId, JournalEntryStatus? status, long? id, DocumentTypes? documentType)
        {
            // Each filter that is given is ANDed on, and its value is read into a local first so
            // the query captures a plain value rather than the nullable. For example, status null
            // and id 5 return the company's entry 5 of any status.
            IQueryable<JournalEntry> query = _context.JournalEntry.Where(j => j.CompanyId == companyId);
            if (status.HasValue)
            {
                var statusValue = status.Value;
                query = query.Where(j => j.Status == statusValue);
            }
            if (id.HasValue)
            {
                var idValue = id.Value;
                query = query.Where(j => j.Id == idValue);
            }
            if (documentType.HasValue)
            {
                var documentTypeValue = documentType.Value;
                query = query.Where(j => j.DocumentType == documentTypeValue);
            }
            return query.ToList();
        }
    }
}
