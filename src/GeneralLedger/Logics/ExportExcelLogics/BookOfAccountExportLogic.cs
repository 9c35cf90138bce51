/*
 * Exports one ledger account's postings to an Excel workbook. SetQuery stores the account id,
 * filter, paging, void flag and sorts in one field. MakeData, GetFileName and CreateExcelPackage
 * all read that field, so SetQuery must run first; otherwise they see the struct default, with
 * account id 0 and a null filter and sorts. MakeData fetches the postings and stamps the account
 * on each row, GetFileName builds an escaped name from the account code and the current time, and
 * CreateExcelPackage writes a summary row, a title row and one row per posting, then saves the
 * package. ExcelHeaderColumn pairs a column title with its width and is used by both exporters.
 */
using AutoMapper;
using Core.Extensions;
using Dallanix.Data;
using Dallanix.Logic.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Nancy;
using Dallanix.Data.Models.Mongo;

namespace Dallanix.Logic.GeneralLedger.Logics.ExportExcelLogics
{
    /// <summary>
    /// Pairs a column title with the width that CreateExcelPackage gives its sheet column.
    /// </summary>
    public class ExcelHeaderColumn
    {
        public string Name { get; set; }
        public int Width { get; set; }

        public ExcelHeaderColumn(string name, int width)
        {
            Name = name;
            Width = width;
        }
        /// <summary>
        /// Uses a default width of 15.
        /// </summary>
        public ExcelHeaderColumn(string name)
        {
            Name = name;
            Width = 15;
        }
    }
    public class BookOfAccountExportLogic : BaseExportToExcelLogic<LedgerAccount>
    {
        BookOfAccountLogic _bookOfAccountLogic;
        ChartOfAccountLogic _chartOfAccountLogic;


        /// <summary>
        /// Written only by SetQuery and read by the three overrides below.
        /// </summary>
        Query _query;


        public BookOfAccountExportLogic(ICurrentProfile currentProfile
            , BookOfAccountLogic bookOfAccountLogic
            , ChartOfAccountLogic chartOfAccountLogic
            , IRootPathProvider pathProvider)
            : base(currentProfile, pathProvider)
        {

            _bookOfAccountLogic = bookOfAccountLogic;
            _chartOfAccountLogic = chartOfAccountLogic;
        }

        /// <summary>
        /// Replaces the whole stored query on each call, so no value from an earlier call carries
        /// over.
        /// </summary>
        public void SetQuery(int chartOfAccountId, string filter, int currentPage, int pageSize, bool showVoid, List<SortBookOfAccount> sorts)
        {
            _query = new Query()
            {
                chartOfAccountId = chartOfAccountId,
                filter = filter,
                currentPage = currentPage,
                pageSize = pageSize,
                showVoid = showVoid,
                sorts = sorts
            };

        }

        /// <summary>
        /// The struct is copied into the field, but sorts stays a reference to the caller's list,
        /// so later changes to that list show up here.
        /// </summary>
        private struct Query
        {
            public int currentPage;
            public int pageSize;
            public string filter;
            public bool showVoid;
            public int chartOfAccountId;
            public List<SortBookOfAccount> sorts;
            public string accountCode;
        }





        /// <summary>
        /// Builds a name like "&lt;company&gt;_GL_&lt;accountCode&gt;_ddMMyyyy_HHmm.xlsx". It reads
        /// the account code from the first row, or from the queried account when the list has no
        /// row with ChartOfAccount set.
        /// </summary>
        public override string GetFileName(List<LedgerAccount> list)
        {

            // If the list is empty and the lookup by id also yields null, the code is null and its
            // segment is empty, giving a name like "Co_GL__ddMMyyyy_HHmm.xlsx".
            string chartOfAccountCode = (list.FirstOrDefault()?.ChartOfAccount ?? _chartOfAccountLogic.GetChartOfAccount(_query.chartOfAccountId))?.Code;
            // Converts the host clock to a fixed zone so the timestamp does not depend on the
            // server's own zone; FindSystemTimeZoneById throws if that zone ID is not known on the
            // host.
            TimeZoneInfo timeZone = TimeZoneInfo.FindSystemTimeZoneById("SE Asia Standard Time");
            DateTime currentDate = TimeZoneInfo.ConvertTime(DateTime.Now, timeZone);


            var fileName = $"{GetCompanyNameForFileName()}_{"GL"}_{chartOfAccountCode}_{currentDate.ToString("ddMMyyyy")}_{ currentDate.ToString("HHmm")}.xlsx";

            // The returned name is percent-escaped; for example, a space in the company name
            // becomes %20. Callers therefore get an escaped string, not a display name.
            byte[] bytes = Encoding.UTF8.GetBytes(fileName);
            return Uri.EscapeDataString(Encoding.UTF8.GetString(bytes));
        }



        /// <summary>
        /// Loads the selected account and puts it on every row, because GetFileName and
        /// CreateExcelPackage read the account from the rows first, and from the query only when
        /// there are no rows.
        /// </summary>
        public override List<LedgerAccount> MakeData()
        {
            // The account is fetched once, and that one object is attached to every row below.
            var chartOfAccount = _chartOfAccountLogic.GetChartOfAccount(_query.chartOfAccountId);

            // The query holds no dates, so the book is exported over all the time.
            var list = _bookOfAccountLogic.GetBookOfAccountTransactionList(_query.chartOfAccountId, _cultureType.ToString(), DataRange.AllTheTime, DateTime.MinValue, DateTime.MaxValue, null, _query.filter, _query.currentPage, _query.pageSize, _query.showVoid, _query.sorts).List.ToList();
            list.ForEach(item => item.ChartOfAccount = chartOfAccount);
            return list;
        }

        public override OfficeOpenXml.ExcelPackage CreateExcelPackage(List<LedgerAccount> list)
        {
            // This method writes only from row 5 down: the summary on row 5, column titles on row
            // 7 and postings from row 8.
            var excelPackage = _initExcelReport();

            var sheet = excelPackage.Workbook.Worksheets.Add($"General ledger");
            _prepareExcelHeaders(ref sheet, Dallanix.Data.Resources.LblGeneralLedger.ResourceManager.TranslateResource("GeneralLedgerReport", _cultureType));



            // The summary row uses the first row's account and balance. With no rows it uses the
            // queried account and a balance of 0.
            var chartOfAccount = list.Select(s => s.ChartOfAccount).FirstOrDefault() ?? _chartOfAccountLogic.GetChartOfAccount(_query.chartOfAccountId);
            // The balance is the first row's own Balance, not a sum over the rows, so which
            // posting it reflects depends on the sort order.
            var balance = list.Select(s => s.Balance).FirstOrDefault();

            sheet.Cells[5, 1].Value = $"{Dallanix.Data.Resources.LblGeneralLedger.ResourceManager.TranslateResource("AccountCode", _cultureType)}";
            sheet.Cells[5, 1].Style.Font.Bold = true;
            // Without a null check, this line needs an account: an empty list plus an id with no
            // account would throw here.
            sheet.Cells[5, 2].Value = chartOfAccount.Code.ToString();
            sheet.Cells[5, 2].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Right;
            // Format "@" marks the cell as text, so a code that looks numeric is kept as typed.
            sheet.Cells[5, 2].Style.Numberformat.Format = "@";
            sheet.Cells[5, 3].Value = $"{Dallanix.Data.Resources.LblGeneralLedger.ResourceManager.TranslateResource("AccountName", _cultureType)}";
            sheet.Cells[5, 3].Style.Font.Bold = true;
            // English always shows the local name. Other cultures show the foreign name when it is
            // present and the local name otherwise.
            sheet.Cells[5, 4].Value = _cultureType == CultureType.EN || String.IsNullOrEmpty(chartOfAccount.NameForeign) ? chartOfAccount.NameLocal : chartOfAccount.NameForeign;
            sheet.Cells[5, 5].Value = $"{Dallanix.Data.Resources.LblGeneralLedger.ResourceManager.TranslateResource("DebitCredit", _cultureType)}";
            sheet.Cells[5, 5].Style.Font.Bold = true;


            // Asset and expense accounts read Debit for a balance of 0 or more and Credit below 0.
            // Any other category reads the opposite, so a balance of -500 there reads Debit.
            if (chartOfAccount.Category == ChartOfAccountCategory.Asset || chartOfAccount.Category == ChartOfAccountCategory.Expense)
            {
                sheet.Cells[5, 6].Value = balance >= 0 ? FinancialTransactionType.Debit.ToString() : FinancialTransactionType.Credit.ToString();
            }
            else
            {
                sheet.Cells[5, 6].Value = balance >= 0 ? FinancialTransactionType.Credit.ToString() : FinancialTransactionType.Debit.ToString();
            }


            // Column 7 stays empty in the summary row.
            sheet.Cells[5, 8].Value = $"{Dallanix.Data.Resources.LblGeneralLedger.ResourceManager.TranslateResource("TotalBalance", _cultureType)}";
            sheet.Cells[5, 8].Style.Font.Bold = true;
            sheet.Cells[5, 9].Value = balance;
            sheet.Cells[5, 9].Style.Numberformat.Format = _numberFormatPattern;
            sheet.Cells[5, 9].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Right;

            // The order of this list sets the column order. The row loop below fills columns in
            // the same order, so the two must change together.
            var headers = new List<ExcelHeaderColumn>();

            headers.Add(new ExcelHeaderColumn(Dallanix.Data.Resources.LblGeneralLedger.ResourceManager.TranslateResource("No", _cultureType), 12));
            headers.Add(new ExcelHeaderColumn(Dallanix.Data.Resources.LblGeneralLedger.ResourceManager.TranslateResource("Date", _cultureType), 12));
            headers.Add(new ExcelHeaderColumn(Dallanix.Data.Resources.LblGeneralLedger.ResourceManager.TranslateResource("AccountName", _cultureType), 17));
            headers.Add(new ExcelHeaderColumn(Dallanix.Data.Resources.LblGeneralLedger.ResourceManager.TranslateResource("Description", _cultureType), 40));
            headers.Add(new ExcelHeaderColumn(Dallanix.Data.Resources.LblGeneralLedger.ResourceManager.TranslateResource("Debit", _cultureType), 15));
            headers.Add(new ExcelHeaderColumn(Dallanix.Data.Resources.LblGeneralLedger.ResourceManager.TranslateResource("Credit", _cultureType), 15));
            headers.Add(new ExcelHeaderColumn(Dallanix.Data.Resources.LblGeneralLedger.ResourceManager.TranslateResource("Balance", _cultureType), 15));
            headers.Add(new ExcelHeaderColumn(Dallanix.Data.Resources.LblGeneralLedger.ResourceManager.TranslateResource("ReferenceDocument", _cultureType), 15));
            headers.Add(new ExcelHeaderColumn(Dallanix.Data.Resources.LblGeneralLedger.ResourceManager.TranslateResource("VoucherType", _cultureType), 15));

            // The lambda captures columnIndex and advances it on each call, so the nine titles
            // fill columns 1 to 9 of row 7.
            var columnIndex = 1;
            headers.ForEach(header =>
            {
                sheet.Cells[7, columnIndex].Value = header.Name;
                sheet.Cells[7, columnIndex].Style.Font.Bold = true;
                sheet.Column(columnIndex).Width = header.Width;
                columnIndex++;
            });

            // Posting i goes to row i + 8: the first posting lands on row 8, just below the
            // titles, and is numbered 1.
            for (int index = 0; index < list.Count(); index++)
            {
                var item = list[index];
                var columnIndex1 = 1;

                //No
                var noCellIndex = columnIndex1++;
                sheet.Cells[index + 8, noCellIndex].Value = index + 1;
                sheet.Cells[index + 8, noCellIndex].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Right;
                
                //date
                sheet.Cells[index + 8, columnIndex1++].Value = item.PostedDate.HasValue ? item.PostedDate.Value.ToString("dd-MM-yyyy") : string.Empty;

                //account name
                sheet.Cells[index + 8, columnIndex1++].Value = _cultureType == CultureType.EN || String.IsNullOrEmpty(item.ChartOfAccount.NameForeign) ? item.ChartOfAccount.NameLocal : item.ChartOfAccount.NameForeign;

                //description
                sheet.Cells[index + 8, columnIndex1++].Value = string.IsNullOrEmpty(item.Description) ? item.JournalEntryDescription : item.Description;

                //debit
                var debitCellIndex = columnIndex1++;
                // Only one of the Debit and Credit cells receives the value. The other is left
                // empty but still gets the number format and alignment.
                if (item.DebitCredit == FinancialTransactionType.Debit)
                {
                    sheet.Cells[index + 8, debitCellIndex].Value = item.Value;
                }
                sheet.Cells[index + 8, debitCellIndex].Style.Numberformat.Format = _numberFormatPattern;
                sheet.Cells[index + 8, debitCellIndex].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Right;

                //Credit
                var creditCellIndex = columnIndex1++;
                if (item.DebitCredit == FinancialTransactionType.Credit)
                {
                    sheet.Cells[index + 8, creditCellIndex].Value = item.Value;

                }
                sheet.Cells[index + 8, creditCellIndex].Style.Numberformat.Format = _numberFormatPattern;
                sheet.Cells[index + 8, creditCellIndex].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Right;

                //Balance
                var balanceCellIndex = columnIndex1++;
                // Each row shows its own Balance as delivered by the ledger logic; nothing is
                // summed here.
                sheet.Cells[index + 8, balanceCellIndex].Value = item.Balance;
                sheet.Cells[index + 8, balanceCellIndex].Style.Numberformat.Format = _numberFormatPattern;
                sheet.Cells[index + 8, balanceCellIndex].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Right;

                sheet.Cells[index + 8, columnIndex1++].Value = item.DocumentSerial;
                // The document type's enum name is used as the resource key for its translated
                // label.
                sheet.Cells[index + 8, columnIndex1++].Value = Dallanix.Data.Resources.LblGeneralLedger.ResourceManager.TranslateResource(item.DocumentType.ToString(), _cultureType);
            }

            // The package is saved but not disposed; the caller owns the returned instance.
            excelPackage.Save();
            return excelPackage;
        }




    }
}
