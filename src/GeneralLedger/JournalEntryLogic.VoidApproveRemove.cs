/*
 * Voids and approves journal entries and soft-deletes pending ones. Entries live in a
 * handler-backed store, and their ledger lines (book-of-account documents) live in a Mongo-backed
 * handler. Voiding marks an approved entry Void and tags its lines Void. It then re-saves the same
 * entry object in Add mode as a reversing entry and writes copies of the lines with Debit and
 * Credit swapped. Each save is wrapped with RuleCompileStatus set to Draft before the line updates
 * and Success after them. Every entity is detached after a save so it can be changed and saved
 * again.
 */
using Core.Extensions;
using Dallanix.Data;
using Dallanix.Data.Extensions;
using Dallanix.Data.Handlers;
using Dallanix.Data.Models;
using Dallanix.Data.Models.Mongo;
using Dallanix.Data.Resources;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.GeneralLedger.Interfaces;
using Dallanix.Logic.Helpers;
using MongoDB.Bson;
using System;
using System.Collections.Generic;
using System.Linq;
using Dallanix.CurrentProfile;
using Dallanix.Data.Interfaces;

namespace Dallanix.Logic.GeneralLedger
{
  public partial class JournalEntryLogic : IJournalLogic
  {
    /// <summary>
    /// Voids the system-generated entry of type JVdocumentType for each referenced document. It
    /// returns whether every document id yielded a reversing entry, together with the reversing
    /// entries.
    /// </summary>
    public Tuple<bool, IList<JournalEntry>> VoidPayment(DocumentTypes JVdocumentType, DocumentTypes documentType, params long[] documentIds)
    {
      var updateSuccessCount = 0;
      IList<JournalEntry> result = new List<JournalEntry>();
      foreach (var documentId in documentIds)
      {
        // Only the approved system entry with the highest Id is taken for each document, so one
        // reversal is made per document id.
        var journalEntry = _journalEntryHandler.FindList(j => j.Status == JournalEntryStatus.Approved && j.DocumentType == JVdocumentType && j.ReferenceId == documentId && j.ReferenceDocumentType == documentType && j.IsSystemDocument)
         .OrderByDescending(j => j.Id)
         .FirstOrDefault();

        // A document with no matching entry adds nothing to the running count, so the returned
        // flag becomes false for that call.
        if (journalEntry != null)
        {
          // The Id is kept here because the same object is re-saved in Add mode below and then
          // stands for the reversing entry.
          var JournalEntryId = journalEntry.Id;
          journalEntry.Status = JournalEntryStatus.Void;
          journalEntry.VoidedBy = _currentProfile.User.Id;
          journalEntry.VoidedOn = DateTime.Now;
          journalEntry.RuleCompileStatus = RuleCompileStatus.Draft;
          var voidSuccessCount = _journalEntryHandler.Save(CreateUpdateMode.Auto, journalEntry);
          _journalEntryHandler.Detached(journalEntry);

          // void BookOfAccount
          var bookOfAccounts = _bookOfAccountMongoHandler.FindBookOfAccount(_currentProfile.Company.Id, JournalEntryId);
          // The void label goes on the lines of the original entry. The foreign description is
          // only extended when it is non-null, so a missing one stays null.
          bookOfAccounts.ToList().ForEach(b =>
          {
            b.Description = $"{b.Description} {LblGeneralLedger.VoidDescription.TranslateLanguage()}";
            if (b.DescriptionForeign != null)
            {
              b.DescriptionForeign = $"{b.DescriptionForeign} {LblGeneralLedger.VoidDescription.TranslateForeignLanguage()}";
            }
          });
          _bookOfAccountMongoHandler.UpdateBookOfAccountStatus(journalEntry, bookOfAccounts, BookOfAccountStatus.Void);

          journalEntry.RuleCompileStatus = RuleCompileStatus.Success;
          _journalEntryHandler.Save(CreateUpdateMode.Auto, journalEntry);

          // duplicate for reversing
          journalEntry.DocumentSerial = journalEntry.DocumentSerial != String.Empty ? journalEntry.DocumentSerial + "-R"
            : journalEntry.DocumentSerial;
          // From here the detached object is turned into the reversing entry. The serial gets "-R"
          // unless it is empty, so "JV-0005" becomes "JV-0005-R". Creation fields and the
          // transaction number are reset before the Add-mode save.
          journalEntry.CreatedOn = journalEntry.ModifiedOn = DateTime.Now;
          journalEntry.CreatedBy = journalEntry.ModifiedBy = _currentProfile.User.Id;
          journalEntry.TransactionNo = NewTransactionNumber();
          journalEntry.RuleCompileStatus = RuleCompileStatus.Draft;
          var newJournalEntry = _journalEntryHandler.Save(CreateUpdateMode.Add, journalEntry);
          _journalEntryHandler.Detached(journalEntry);
          // Reversing lines are written only when the void save reported rows. Otherwise the
          // Add-mode entry exists without lines.
          if (voidSuccessCount > 0)
          {
            bookOfAccounts.ToList().ForEach(b =>
            {
              // The switch swaps Debit and Credit, and any other value is left as it is.
              switch (b.DebitCredit)
              {
                case FinancialTransactionType.Debit:
                  b.DebitCredit = FinancialTransactionType.Credit;
                  break;
                case FinancialTransactionType.Credit:
                  b.DebitCredit = FinancialTransactionType.Debit;
                  break;
              }
              // journalEntry.Id here is read after the Add-mode save, while JournalEntryId still
              // holds the voided entry's Id.
              b.JournalEntryId = journalEntry.Id;
              b.BookOfAccountStatus = BookOfAccountStatus.Void;
              b.ModifiedOn = DateTime.Now;
              b.CreatedOn = DateTime.Now;
              // The id is cleared so the copied lines no longer carry the original lines' ids.
              b.Id = ObjectId.Empty;
              b.JournalEntry = journalEntry;
              b.BookOfAccountIndex = this.CreateBookOfAccountIndex(journalEntry, b);
            });

            // The copies are saved under the voided entry's Id, while each copy points at the
            // reversing entry through JournalEntryId and JournalEntry.
            _bookOfAccountMongoHandler.SaveBookOfAccount(JournalEntryId, bookOfAccounts.ToArray());

            journalEntry.RuleCompileStatus = RuleCompileStatus.Success;
            _journalEntryHandler.Save(CreateUpdateMode.Auto, journalEntry);
            _journalEntryHandler.Detached(journalEntry);
          }

          // Adds the Add-mode save count to the running total. The sum is compared with
          // documentIds.Length at the end.
          updateSuccessCount += newJournalEntry;
          result.Add(journalEntry);
        }
      }

      // With documentIds {1, 2, 3} where only 1 and 2 match, the count is 2 against a length of 3,
      // so this returns false with two entries in the list.
      return Tuple.Create<bool, IList<JournalEntry>>(updateSuccessCount == documentIds.Length, result);

    }

    /// <summary>
    /// Works like VoidPayment but ignores the entry's own document type. It reverses every approved
    /// system entry found for each referenced document, not just the newest one.
    /// </summary>
    public Tuple<bool, IList<JournalEntry>> VoidSystemJournalEntry(DocumentTypes documentType, params long[] documentIds)
    {
      var updateSuccessCount = 0;
      IList<JournalEntry> result = new List<JournalEntry>();
      foreach (var documentId in documentIds)
      {
        var journalEntries = _journalEntryHandler.FindList(j => j.Status == JournalEntryStatus.Approved && j.ReferenceId == documentId && j.ReferenceDocumentType == documentType && j.IsSystemDocument);
        // Each matching entry gets its own void, its own reversing entry and its own copied lines.
        if (journalEntries != null)
        {
          foreach (var journalEntry in journalEntries)
          {
            var JournalEntryId = journalEntry.Id;
            journalEntry.Status = JournalEntryStatus.Void;
            journalEntry.VoidedBy = _currentProfile.User.Id;
            journalEntry.VoidedOn = DateTime.Now;
            journalEntry.RuleCompileStatus = RuleCompileStatus.Draft;
            var voidSuccessCount = _journalEntryHandler.Save(CreateUpdateMode.Auto, journalEntry);
            _journalEntryHandler.Detached(journalEntry);

            // void BookOfAccount
            var bookOfAccounts = _bookOfAccountMongoHandler.FindBookOfAccount(_currentProfile.Company.Id, JournalEntryId);
            bookOfAccounts.ToList().ForEach(b =>
            {
              b.Description = $"{b.Description} {LblGeneralLedger.VoidDescription.TranslateLanguage()}";
              if (b.DescriptionForeign != null)
              {
                b.DescriptionForeign = $"{b.DescriptionForeign} {LblGeneralLedger.VoidDescription.TranslateForeignLanguage()}";
              }
            });
            _bookOfAccountMongoHandler.UpdateBookOfAccountStatus(journalEntry, bookOfAccounts, BookOfAccountStatus.Void);

            journalEntry.RuleCompileStatus = RuleCompileStatus.Success;
            _journalEntryHandler.Save(CreateUpdateMode.Auto, journalEntry);
            _journalEntryHandler.Detached(journalEntry);


            // duplicate for reversing
            journalEntry.DocumentSerial = journalEntry.DocumentSerial != string.Empty ? journalEntry.DocumentSerial + "-R"
              : journalEntry.DocumentSerial;
            journalEntry.CreatedOn = journalEntry.ModifiedOn = DateTime.Now;
            journalEntry.CreatedBy = journalEntry.ModifiedBy = _currentProfile.User.Id;
            journalEntry.TransactionNo = NewTransactionNumber();
            journalEntry.RuleCompileStatus = RuleCompileStatus.Draft;
            var newJournalEntry = _journalEntryHandler.Save(CreateUpdateMode.Add, journalEntry);
            _journalEntryHandler.Detached(journalEntry);

            if (voidSuccessCount > 0)
            {
              bookOfAccounts.ToList().ForEach(b =>
              {
                switch (b.DebitCredit)
                {
                  case FinancialTransactionType.Debit:
                    b.DebitCredit = FinancialTransactionType.Credit;
                    break;
                  case FinancialTransactionType.Credit:
                    b.DebitCredit = FinancialTransactionType.Debit;
                    break;
                }
                b.JournalEntryId = journalEntry.Id;
                b.BookOfAccountStatus = BookOfAccountStatus.Void;
                b.ModifiedOn = DateTime.Now;
                b.CreatedOn = DateTime.Now;
                b.Id = ObjectId.Empty;
                b.JournalEntry = journalEntry;
                b.BookOfAccountIndex = this.CreateBookOfAccountIndex(journalEntry, b);
              });

              _bookOfAccountMongoHandler.SaveBookOfAccount(JournalEntryId, bookOfAccounts.ToArray());

              journalEntry.RuleCompileStatus = RuleCompileStatus.Success;
              _journalEntryHandler.Save(CreateUpdateMode.Auto, journalEntry);
              _journalEntryHandler.Detached(journalEntry);
            }

            // Each reversed entry adds its Add-mode count, so the total counts entries rather than
            // document ids.
            updateSuccessCount += newJournalEntry;
            result.Add(journalEntry);
          }
        }
      }

      return Tuple.Create<bool, IList<JournalEntry>>(updateSuccessCount == documentIds.Length, result);
    }

    /// <summary>
    /// A new Helper is built on each call. The reversal loops call this once per line.
    /// </summary>
    public IList<BookOfAccountIndex> CreateBookOfAccountIndex(JournalEntry journalEntry, BookOfAccount bookOfAccount)
    {
      var helper = new Helper();
      return helper.CreateBookOfAccountIndex(journalEntry, bookOfAccount);
    }

    /// <summary>
    /// Approves a pending entry of the current company. At approval it assigns the transaction
    /// number, the running-number type from company preferences, and a document serial taken from
    /// the document type and date.
    /// </summary>
    public bool Approve(long id)
    {
      var journalEntry1 = _journalEntryHandler.Find(j => j.Id == id && j.Status == JournalEntryStatus.Pending && j.CompanyId == _currentProfile.Company.Id);
      var successCount = 0;
      if (journalEntry1 != null)
      {
        journalEntry1.ApprovedBy = _currentProfile.User.Id;
        journalEntry1.ApprovedOn = DateTime.Now;
        journalEntry1.Status = JournalEntryStatus.Approved;
        journalEntry1.TransactionNo = NewTransactionNumber();
        journalEntry1.RunningNumberType = _currentProfile.Company.CompanyPreferences.GeneralLedgerRunningNumberType;

        // The serial is replaced at approval time, so any draft serial the entry held is
        // overwritten.
        journalEntry1.DocumentSerial = NewLastDocumentSerial(journalEntry1.DocumentType, journalEntry1.DocumentDate);
        journalEntry1.RuleCompileStatus = RuleCompileStatus.Draft;
        successCount = _journalEntryHandler.Save(CreateUpdateMode.Auto, journalEntry1);
        _journalEntryHandler.Detached(journalEntry1);

        // Lines are moved to Approved, with the entry's document date passed along, only when the
        // status save reported rows.
        if (successCount > 0)
        {
          var bookOfAccounts = _bookOfAccountMongoHandler.FindBookOfAccount(_currentProfile.Company.Id, journalEntry1.Id);
          _bookOfAccountMongoHandler.UpdateBookOfAccountStatus(journalEntry1, bookOfAccounts, BookOfAccountStatus.Approved, journalEntry1.DocumentDate);

          journalEntry1.RuleCompileStatus = RuleCompileStatus.Success;
          _journalEntryHandler.Save(CreateUpdateMode.Auto, journalEntry1);
          _journalEntryHandler.Detached(journalEntry1);

        }
      }
      // The result reflects only the first save. The line update and the Success save do not
      // affect it.
      return successCount > 0;
    }

    /// <summary>
    /// Soft-deletes the pending entries of the current company whose ids are in ids. Ids that are
    /// not pending or not in the company are skipped.
    /// </summary>
    public bool RemoveJounalEntry(long[] ids)
    {
      var journalEntries = _journalEntryHandler.FindList(j => ids.Contains(j.Id) && j.Status == JournalEntryStatus.Pending && j.CompanyId == _currentProfile.Company.Id);
      // Returns true whenever at least one entry matched, even if some of the saves report zero
      // rows.
      if (journalEntries.Count() > 0)
      {
        foreach (var journalEntry in journalEntries)
        {
          // The row is kept with status Deleted rather than being removed.
          journalEntry.Status = JournalEntryStatus.Deleted;
          var successCount = _journalEntryHandler.Save(CreateUpdateMode.Auto, journalEntry);
          if (successCount > 0)
          {
            // After each delete, the draft number is given back to the draft series (numbered under
            // Runningnumber) when it is the last one taken.
            _currentProfile.Company.GetRecentDocumentSerialTicket((InvoicingEntities)_journalEntryHandler.Context(), ReverseDocumentType(journalEntry.DocumentType), RunningNumberType.Runningnumber, journalEntry.DocumentDate, journalEntry.DocumentSerialNoPrefix);
          }
        }

        return true;
      }
      return false;
    }

    /// <summary>
    /// Voids one approved entry of the current company by its Id. It then adds a reversing copy
    /// with flipped lines and reports whether the Add-mode save succeeded.
    /// </summary>
    public bool VoidJournalEntry(long documentId)
    {
      var updateSuccessCount = 0;
      var jv = _journalEntryHandler.Find(j =>
          j.CompanyId == _currentProfile.Company.Id &&
          j.Id == documentId &&
          j.Status == JournalEntryStatus.Approved);

      if (jv != null)
      {
        jv.Status = JournalEntryStatus.Void;
        jv.VoidedBy = _currentProfile.User.Id;
        jv.VoidedOn = DateTime.Now;
        // Unlike the other void paths, this path sets VoidDescription to empty and leaves line
        // descriptions untouched.
        jv.VoidDescription = "";
        jv.RuleCompileStatus = RuleCompileStatus.Draft;
        updateSuccessCount = _journalEntryHandler.Save(CreateUpdateMode.Auto, jv);
        _journalEntryHandler.Detached(jv);

        // void BookOfAccount
        var bookOfAccounts = _bookOfAccountMongoHandler.FindBookOfAccount(_currentProfile.Company.Id, documentId);
        _bookOfAccountMongoHandler.UpdateBookOfAccountStatus(jv, bookOfAccounts, BookOfAccountStatus.Void);

        jv.RuleCompileStatus = RuleCompileStatus.Success;
        _journalEntryHandler.Save(CreateUpdateMode.Auto, jv);
        _journalEntryHandler.Detached(jv);

        // duplicate for reversing
        jv.DocumentSerial = jv.DocumentSerial != String.Empty ? jv.DocumentSerial + "-R" : jv.DocumentSerial;
        jv.CreatedOn = jv.ModifiedOn = DateTime.Now;
        jv.CreatedBy = jv.ModifiedBy = _currentProfile.User.Id;
        jv.TransactionNo = NewTransactionNumber();
        jv.RuleCompileStatus = RuleCompileStatus.Draft;
        // The count from the void save is overwritten here, so only the Add-mode save decides both
        // the reversal step and the return value.
        updateSuccessCount = _journalEntryHandler.Save(CreateUpdateMode.Add, jv);
        _journalEntryHandler.Detached(jv);

        if (updateSuccessCount > 0)
        {
          bookOfAccounts.ToList().ForEach(b =>
          {
            // The ternary maps Debit to Credit and every other value to Debit, whereas the switch
            // in the other methods leaves unknown values alone.
            b.DebitCredit = b.DebitCredit == FinancialTransactionType.Debit
              ? FinancialTransactionType.Credit
              : FinancialTransactionType.Debit;
            b.JournalEntryId = jv.Id;
            b.BookOfAccountStatus = BookOfAccountStatus.Void;
            b.ModifiedOn = DateTime.Now;
            b.CreatedOn = DateTime.Now;
            b.Id = ObjectId.Empty;
            b.JournalEntry = jv;
            b.BookOfAccountIndex = CreateBookOfAccountIndex(jv, b);
          });
          // As in the other paths, the copies are saved under the voided entry's Id while pointing
          // at the reversing entry.
          _bookOfAccountMongoHandler.SaveBookOfAccount(documentId, bookOfAccounts.ToArray());

          jv.RuleCompileStatus = RuleCompileStatus.Success;
          _journalEntryHandler.Save(CreateUpdateMode.Auto, jv);
          _journalEntryHandler.Detached(jv);
        }
      }
      return updateSuccessCount > 0;
    }
  }
}
