/*
 * Describes a paged journal list and its rows. The list holds IJournalResult items with a total
 * and the current page. Each row carries id, date, serial, description, document type, debit,
 * credit and status.
 */
using System;
using System.Collections.Generic;
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.SimpleModel;

namespace Dallanix.Logic.Interfaces.GeneralLedger
{
    public interface IJournalListResult
    {
        IEnumerable<IJournalResult> List { get; set; }
        int Total { get; set; }
        int CurrentPage { get; set; }
    }

    public interface IJournalResult
    {
        long Id { get; set; }
        DateTime DocumentDate { get; set; }
        string DocumentSerial { get; set; }
        string Description { get; set; }
        DocumentTypes DocumentType { get; set; }
        decimal Debit { get; set; }
        decimal Credit { get; set; }
        JournalEntryStatus Status { get; set; }
    }
}
