using System;
using System.Data.Entity;
using System.Linq;

namespace Dallanix.Data
{
    public partial class InvoicingEntities
    {
        /// <summary>
        /// A document or journal entry saved keeps the number part of its serial (the serial
        /// without its prefix, e.g. 2026030002 for JV2026030002) in DocumentSerialNoPrefix.
        /// </summary>
        public override int SaveChanges()
        {
            foreach (var entry in ChangeTracker.Entries().Where(e => e.State == EntityState.Added || e.State == EntityState.Modified))
            {
                var document = entry.Entity as IDocument;
                var journalEntry = entry.Entity as JournalEntry;
                if (document != null)
                {
                    document.DocumentSerialNoPrefix = DocumentSerialExtensions.GetSerialNumber(document.DocumentSerial);
                }
                else if (journalEntry != null)
                {
                    journalEntry.DocumentSerialNoPrefix = DocumentSerialExtensions.GetSerialNumber(journalEntry.DocumentSerial);
                }
            }
            return base.SaveChanges();
        }

        /// <summary>
        /// Takes the next running number of a company's document type in the period of documentDate
        /// (now when null) and returns it; the first number of a period is 1. The ticket row is read
        /// and raised inside one transaction (the caller's when one is open), so no number is given twice.
        /// </summary>
        public long GenerateDocumentSerial(long companyId, DocumentTypes documentType, RunningNumberType runningNumberType, DateTime? documentDate = null)
        {
            var date = documentDate ?? DateTime.Now;
            DbContextTransaction ownTransaction = Database.CurrentTransaction == null ? Database.BeginTransaction() : null;
            try
            {
                var updated = Database.ExecuteSqlCommand(
                    "UPDATE DocumentSerialTicket SET RunningNumber = RunningNumber + 1" +
                    " WHERE CompanyId = @companyId AND DocumentType = @documentType AND RunningNumberType = @runningNumberType" +
                    " AND ((@year IS NULL AND RunningNumberYear IS NULL) OR RunningNumberYear = @year)" +
                    " AND ((@month IS NULL AND RunningNumberMonth IS NULL) OR RunningNumberMonth = @month)",
                    DocumentSerialExtensions.TicketParameters(companyId, documentType, runningNumberType, date));
                if (updated == 0)
                {
                    DocumentSerialExtensions.InsertTicket(this, companyId, documentType, runningNumberType, date, 1);
                }
                var number = DocumentSerialExtensions.ReadTicketNumber(this, companyId, documentType, runningNumberType, date);
                if (ownTransaction != null)
                {
                    ownTransaction.Commit();
                }
                return number;
            }
            finally
            {
                if (ownTransaction != null)
                {
                    ownTransaction.Dispose();
                }
            }
        }
    }
}
