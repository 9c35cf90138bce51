/*
 * Extends the hub model with a report view name, a settable report type and query, and
 * MakeGridData to build grid data.
 */
using Dallanix.Data;
using Dallanix.Data.Handlers.Documents;
using System;

namespace Dallanix.Logic
{
    public interface IReportViewModel : IBaseAccountingHubModel
    {
        String ReportView { get; }

        ReportTypes ReportType { get; set; }

        DocumentQuery CurrentQuery { get; set; }

        void MakeGridData();
    }
}
