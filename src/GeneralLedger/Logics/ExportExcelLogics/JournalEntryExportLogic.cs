/*
 * Exports the journal entries that match a query to an Excel workbook. SetQuery stores the query
 * and derives a single document type from its documenttype filters. MakeData passes the stored
 * query to JournalEntryLogic.FindBy; GetFileName turns the document type into a name segment;
 * CreateExcelPackage writes a title, a header row on row 5 and one row per entry from row 6, with
 * summed debit and credit. All three read the stored query, so SetQuery must run before them.
 */
using AutoMapper;
using Core.Extensions;
using Dallanix.Data;
using Dallanix.Data.Resources;
using Dallanix.Logic.Models;
using Nancy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Dallanix.Logic.GeneralLedger.Logics.ExportExcelLogics
{
    public class JournalEntryExportLogic : BaseExportToExcelLogic<JournalEntry>
    {
        JournalEntryLogic _journalEntryLogic;


        /// <summary>
        /// SetQuery updates the fields of this struct in place rather than replacing it.
        /// </summary>
        Query _query;


        public JournalEntryExportLogic(ICurrentProfile currentProfile
            , JournalEntryLogic journalEntryLogic
            , IRootPathProvider pathProvider) 
            : base(currentProfile,pathProvider)
        {
            _journalEntryLogic = journalEntryLogic;

        }

        /// <summary>
        /// Two or more documenttype filters, matched by lower-cased column name, collapse to
        /// Ticket. Exactly one is parsed as an int and cast, so "5" gives (DocumentTypes)5 even if
        /// no member has that value. No such filter, or a non-numeric value, makes this throw.
        /// </summary>
        public void SetQuery( SimpleQuery query)
        {

            // The query is stored before the filters are parsed, so it stays set even if parsing
            // throws.
            _query.currentQuery = query;

            var documentTypes = _query.currentQuery.Filter.Where(c => c.ColumnName.ToLower() == "documenttype").ToList();
            if (documentTypes.Count() >= 2)
            {
                _query.documentType = DocumentTypes.Ticket;
            }
            else
            {
                var documentType = int.Parse(documentTypes.FirstOrDefault().ColumnValue);
                _query.documentType = (DocumentTypes)documentType;
            }


        }






        public override List<JournalEntry> MakeData()
        {
            // Returns FindBy's list for the stored query as is; the document type plays no part
            // here.
            return _journalEntryLogic.FindBy(_query.currentQuery).List.ToList();

        }






        /// <summary>
        /// Three types get a voucher name (Ticket becomes JournalVoucher, SalesReceipt becomes
        /// SaleVoucher, ReceiptTicket becomes ReceiptVoucher). Any other type uses its enum name.
        /// </summary>
        public override string GetFileName(List<JournalEntry> list)
        {
            var documentTypeName = _query.documentType.ToString();
            if (_query.documentType == DocumentTypes.Ticket)
            {
                documentTypeName = "JournalVoucher";

            }else if(_query.documentType == DocumentTypes.SalesReceipt)
            {
                documentTypeName = "SaleVoucher";
            }
            else if (_query.documentType == DocumentTypes.ReceiptTicket)
            {
                documentTypeName = "ReceiptVoucher";
            }

            // Uses the same fixed zone as the ledger export, so file names from both exporters
            // share a clock.
            TimeZoneInfo timeZone = TimeZoneInfo.FindSystemTimeZoneById("SE Asia Standard Time");
            DateTime currentDate = TimeZoneInfo.ConvertTime(DateTime.Now, timeZone);
            var fileName = $"{GetCompanyNameForFileName()}_{documentTypeName}_{ currentDate.ToString("ddMMyyyy")}_{ currentDate.ToString("HHmm")}.xlsx";

            // The returned name is percent-escaped, not a display name.
            byte[] bytes = Encoding.UTF8.GetBytes(fileName);
            return Uri.EscapeDataString(Encoding.UTF8.GetString(bytes));
        }

        private struct Query
        {
            public SimpleQuery currentQuery;
            public DocumentTypes documentType;
        }

        public override OfficeOpenXml.ExcelPackage CreateExcelPackage(List<JournalEntry> list)
        {
            var excelPackage = _initExcelReport();

            var sheet = excelPackage.Workbook.Worksheets.Add($"Report");
            // The title uses the raw enum name, not the voucher name or a translation; for
            // example, Ticket gives "Ticket report".
            _prepareExcelHeaders(ref sheet, $"{_query.documentType.ToString()} report");

            var headers = new List<ExcelHeaderColumn>();

            headers.Add(new ExcelHeaderColumn(LblGeneralLedger.ResourceManager.TranslateResource("No", _cultureType), 12));
            headers.Add(new ExcelHeaderColumn(LblGeneralLedger.ResourceManager.TranslateResource("Date", _cultureType), 12));
            headers.Add(new ExcelHeaderColumn(LblGeneralLedger.ResourceManager.TranslateResource("VoucherNo", _cultureType), 17));
            headers.Add(new ExcelHeaderColumn(LblGeneralLedger.ResourceManager.TranslateResource("Description", _cultureType), 40));
            headers.Add(new ExcelHeaderColumn(LblGeneralLedger.ResourceManager.TranslateResource("JounalType", _cultureType), 15));
            headers.Add(new ExcelHeaderColumn(LblGeneralLedger.ResourceManager.TranslateResource("Debit", _cultureType), 15));
            headers.Add(new ExcelHeaderColumn(LblGeneralLedger.ResourceManager.TranslateResource("Credit", _cultureType), 15));
            headers.Add(new ExcelHeaderColumn(LblGeneralLedger.ResourceManager.TranslateResource("Status", _cultureType), 15));

            // Titles go on row 5 here, so data starts on row 6, two rows higher than in the ledger
            // export.
            var columnIndex = 1;
            headers.ForEach(header =>
            {
                sheet.Cells[5, columnIndex].Value = header.Name;
                sheet.Cells[5, columnIndex].Style.Font.Bold = true;
                sheet.Column(columnIndex).Width = header.Width;
                columnIndex++;
            });

            for (int index = 0; index < list.Count(); index++)
            {
                var item = list[index];
                var columnIndex1 = 1;
                var noCell = sheet.Cells[index + 6, columnIndex1++];
                // The row number is written as text, unlike the ledger export, which writes a
                // number.
                noCell.Value = (index + 1).ToString();
                noCell.Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Right;
                sheet.Cells[index + 6, columnIndex1++].Value = item.DocumentDate.ToString("dd-MM-yyyy");
                sheet.Cells[index + 6, columnIndex1++].Value = item.DocumentSerial;
                sheet.Cells[index + 6, columnIndex1++].Value = _cultureType == CultureType.EN || string.IsNullOrEmpty(item.DescriptionForeign) ? item.Description : item.DescriptionForeign;
                sheet.Cells[index + 6, columnIndex1++].Value = LblGeneralLedger.ResourceManager.TranslateResource(item.DocumentType.ToString(), _cultureType);

                var debitCellIndex = columnIndex1++;
                // Debit and credit are summed over the entry's lines. Lines of debit 100, debit 50
                // and credit 150 give Debit 150 and Credit 150, and an entry with no lines shows 0
                // in both.
                sheet.Cells[index + 6, debitCellIndex].Value = item.BookOfAccounts.Where(c => c.DebitCredit == FinancialTransactionType.Debit).Sum(s => s.Value);
                sheet.Cells[index + 6, debitCellIndex].Style.Numberformat.Format = _numberFormatPattern;
                sheet.Cells[index + 6, debitCellIndex].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Right;

                var creditCellIndex = columnIndex1++;
                sheet.Cells[index + 6, creditCellIndex].Value = item.BookOfAccounts.Where(c => c.DebitCredit == FinancialTransactionType.Credit).Sum(s => s.Value);
                sheet.Cells[index + 6, creditCellIndex].Style.Numberformat.Format = _numberFormatPattern;
                sheet.Cells[index + 6, creditCellIndex].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Right;

                // The status's enum name is the resource key for its translated label.
                sheet.Cells[index + 6, columnIndex1++].Value = LblGeneralLedger.ResourceManager.TranslateResource(item.Status.ToString(), _cultureType);
            }

            // The package is saved but not disposed; the caller owns the returned instance.
            excelPackage.Save();
            return excelPackage;
        }

    }





    }
