/*
 * Holds one ledger line of a chart of account: its journal entry, debit or credit side, amount,
 * balances and source document details.
 */
using Dallanix.Data;
using System;

namespace Dallanix.Logic.Models
{
    public class LedgerAccount
    {
        public long JournalEntryId { get; set; }   

        public FinancialTransactionType DebitCredit { get; set; }

        public BookOfAccountStatus BookOfAccountStatus { get; set; }

        public decimal Value { get; set; }

        public decimal Balance { get; set; }

        /// <summary>
        /// A second balance stored beside Balance. Neither value is computed here, so the code that
        /// fills this object sets both.
        /// </summary>
        public decimal ExcludeVoidBalance { get; set; }

        public int RowNumber { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// PostedDate and ApprovedOn are nullable, so a line may have no posting or approval time.
        /// </summary>
        public DateTime? PostedDate { get; set; }

        public DateTime? ApprovedOn { get; set; }

        public ChartOfAccount ChartOfAccount { get; set; }

        public long TransactionNo { get; set; }

        public string DocumentSerial { get; set; }

        public string Note { get; set; }

        public string JournalEntryDescription { get; set; }

        public DocumentTypes DocumentType { get; set; } // Document Jeou Type
    }
}
