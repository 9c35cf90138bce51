/*
 * Reads and saves the conversion balance, which is a journal entry with document type Conversion,
 * and hands storage and validation to JournalEntryLogic. GetConversionBalance returns the newest
 * active entry of that type. CreateConversionBalance marks the given entry active and copies its
 * descriptions onto every book-of-account line. It then checks debits against credits and, when
 * the entry already has an id, voids the stored copy before creating it again.
 */
using Dallanix.Data;
using Dallanix.CurrentProfile;
using System.Collections.Generic;
using System.Linq;
using Dallanix.Data.Interfaces;

namespace Dallanix.Logic.GeneralLedger
{
    public class ConversionBalanceLogic
    {
        private ICurrentProfile _currentProfile;
        private IBookOfAccountDataHandler _bookOfAccountHandler;
        private IDataHandler<ChartOfAccount> _chartOfAccounteHandler;
        private ChartOfAccountLogic _chartOfAccountLogic;
        private JournalEntryLogic _journalEntryLogic;


        public ConversionBalanceLogic (ICurrentProfile currentProfile,
            JournalEntryLogic journalEntryLogic, ChartOfAccountLogic chartOfAccountLogic,
            IBookOfAccountDataHandler bookOfAccountHandler, IDataHandler<ChartOfAccount> chartOfAccounteHandler)
        {
            _currentProfile = currentProfile;
            _chartOfAccounteHandler = chartOfAccounteHandler;
            _bookOfAccountHandler = bookOfAccountHandler;
            _chartOfAccountLogic = chartOfAccountLogic;
            _journalEntryLogic = journalEntryLogic;
        }

    public JournalEntry GetConversionBalance()
    {
        // Among the active Conversion entries, the one with the highest Id wins; the result is
        // null when there are none.
        return _journalEntryLogic.GetJournalEntryList(status: JournalEntryStatus.Active, id: null, documentTypes: DocumentTypes.Conversion).OrderByDescending(o => o.Id).FirstOrDefault();
    }

        public JournalEntry CreateConversionBalance(JournalEntry conversionBalance)
        {
            IList<JournalEntry> journalEntries = new List<JournalEntry>();
            conversionBalance.Status = JournalEntryStatus.Active;
            // Every line is given the header's descriptions, so the lines are stored with the same
            // text as the entry.
            conversionBalance.BookOfAccounts.ToList().ForEach(b =>
            {
                b.Description = conversionBalance.Description;
                b.DescriptionForeign = conversionBalance.DescriptionForeign;
            });
            journalEntries.Add(conversionBalance);
            // If the debit/credit check fails, nothing is voided or created and the caller gets
            // null.
            if (_journalEntryLogic.ValidateDebiCredit(journalEntries))
            {
                if (conversionBalance.Id > 0)
                {
                    // An existing entry is not updated in place: it is voided first and then
                    // created again from the same object, and the first created entry is returned.
                    _journalEntryLogic.VoidJournalEntry(conversionBalance.Id);
                    return _journalEntryLogic.CreateJournalEntry(journalEntries).Item2.FirstOrDefault();
                }
                else
                {
                    return _journalEntryLogic.CreateJournalEntry(journalEntries).Item2.FirstOrDefault();
                }
            }
            return null;
        }

        /// <summary>
        /// Asset and Expense accounts map a positive Value to Debit and anything else to Credit;
        /// other categories do the reverse, so a Liability with Value 500 gives Credit and an Asset
        /// with Value 0 gives Credit.
        /// </summary>
        private FinancialTransactionType getDebitCredit(ChartOfAccount chartOfAccount)
        {
            return chartOfAccount.Category == ChartOfAccountCategory.Asset
                || chartOfAccount.Category == ChartOfAccountCategory.Expense ? (chartOfAccount.Value > 0 ? FinancialTransactionType.Debit : FinancialTransactionType.Credit)
                : (chartOfAccount.Value > 0 ? FinancialTransactionType.Credit : FinancialTransactionType.Debit);
        }
    }
}
