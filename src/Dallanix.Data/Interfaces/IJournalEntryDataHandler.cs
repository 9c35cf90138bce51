using System.Collections.Generic;

namespace Dallanix.Data.Interfaces
{
    public interface IJournalEntryDataHandler : IDataHandler<JournalEntry>
    {
        /// <summary>
        /// The company's journal entries, narrowed by each of status, id and document type that
        /// is given.
        /// </summary>
        IList<JournalEntry> GetList(long companyId, JournalEntryStatus? status, long? id, DocumentTypes? documentType);
    }
}
