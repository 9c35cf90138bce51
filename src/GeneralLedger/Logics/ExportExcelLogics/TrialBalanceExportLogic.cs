/*
 * Builds a trial balance Excel workbook from one report fetched through TrialBalanceLogic.
 * SetQuery stores the filter, MakeData uses it to fetch the report and wrap it in a one-item list,
 * and GetFileName and CreateExcelPackage each read only the first item of that list. SetQuery must
 * be called before MakeData for its values to take effect; otherwise the constructor defaults
 * apply. The sheet has account code and name in columns 1 and 2, three debit/credit pairs in
 * columns 4/5, 7/8 and 10/11, and a signed net of the third pair in column 13, followed by a bold
 * total row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dallanix.CurrentProfile;
using Dallanix.Logic.GeneralLedger.Models;
using Nancy;
using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace Dallanix.Logic.GeneralLedger.Logics.ExportExcelLogics
{
    public class TrialBalanceExportLogic : BaseExportToExcelLogic<TrialBalanceReport>
    {
        private TrialBalanceLogic _trialBalanceLogic;
        /// <summary>
        /// Query state read by MakeData. The constructor sets the current year, hidden zero rows,
        /// and, by the bool default, no drafts.
        /// </summary>
        private FilterBy _filterBy;
        private string _queryValue;
        private bool _showZero;
        private bool _showDraft;

        public TrialBalanceExportLogic(ICurrentProfile currentProfile, IRootPathProvider pathProvider, TrialBalanceLogic trialBalanceLogic) : base(currentProfile, pathProvider)
        {
            _currentProfile = currentProfile;
            _pathProvider = pathProvider;
            _trialBalanceLogic = trialBalanceLogic;
            _filterBy = FilterBy.Year;
            // The year is taken from the server's local clock and stored as text, because the
            // query value is a string for every filter kind.
            _queryValue = DateTime.Now.Year.ToString();
            _showZero = false;
        }

        /// <summary>
        /// When showZero is omitted here it defaults to true, unlike the constructor's default of
        /// false. Omitting showDraft resets it to false.
        /// </summary>
        public void SetQuery(FilterBy filterBy, string value, bool showZero = true, bool showDraft = false)
        {
            _filterBy = filterBy;
            _queryValue = value;
            _showZero = showZero;
            _showDraft = showDraft;
        }

        public override string GetFileName(List<TrialBalanceReport> list)
        {
            // FindSystemTimeZoneById throws TimeZoneNotFoundException if the host has no zone with
            // this id, so the file name depends on the host's time zone data.
            TimeZoneInfo timeZone = TimeZoneInfo.FindSystemTimeZoneById("SE Asia Standard Time");
            DateTime bkkTime = TimeZoneInfo.ConvertTime(DateTime.Now, timeZone);

            // FirstOrDefault returns null on an empty list, and reading PeriodShortFormat then
            // throws NullReferenceException. The caller must pass the list from MakeData, which
            // always holds one report.
            string period = list.FirstOrDefault().PeriodShortFormat;
            // The name is company, report kind, period, the converted date as ddMMyyyy and the
            // time as HHmm, joined by underscores.
            string fileName = $"{GetCompanyNameForFileName()}_TrialBalance_{period}_{bkkTime.ToString("ddMMyyyy")}_{bkkTime.ToString("HHmm")}.xlsx";

            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(fileName);

            // Uri.EscapeDataString percent-encodes spaces and non-ASCII characters as their UTF-8
            // bytes, so a space in the company name becomes %20.
            return Uri.EscapeDataString(System.Text.Encoding.UTF8.GetString(bytes));
        }

        /// <summary>
        /// The report is wrapped in a one-item list because the base class works with lists of
        /// rows.
        /// </summary>
        public override List<TrialBalanceReport> MakeData()
        {
            TrialBalanceReport trialBalanceReport = _trialBalanceLogic.GetReport(_filterBy, _queryValue, _showZero, _showDraft);
            return new List<TrialBalanceReport>()
            {
                trialBalanceReport
            };
        }

        public override ExcelPackage CreateExcelPackage(List<TrialBalanceReport> list)
        {
            // Only the first report is rendered. An empty list makes the Title read below throw.
            TrialBalanceReport trialBalanceReport = list.FirstOrDefault();
            var pkg = _initExcelReport();

            ExcelWorksheet worksheet = pkg.Workbook.Worksheets.Add(trialBalanceReport.Title);
            _prepareTrialBalanceReportHeaders(ref worksheet, trialBalanceReport.Title, trialBalanceReport.Period);
            // Data rows start at row 7, below the header rows written by the helper above.
            int excelRow = 7;

            // The five account sections are written in this fixed order.
            List<Tuple<string, List<ChartOfAccountItem>>> ListData = new List<Tuple<string, List<ChartOfAccountItem>>>();
            ListData.Add(new Tuple<string, List<ChartOfAccountItem>>(Data.Resources.LblGeneralLedger.Assets, trialBalanceReport.Assets));
            ListData.Add(new Tuple<string, List<ChartOfAccountItem>>(Data.Resources.LblGeneralLedger.Liabilities, trialBalanceReport.Liabilities));
            ListData.Add(new Tuple<string, List<ChartOfAccountItem>>(Data.Resources.LblGeneralLedger.Equity, trialBalanceReport.Equity));
            ListData.Add(new Tuple<string, List<ChartOfAccountItem>>(Data.Resources.LblGeneralLedger.Revenue, trialBalanceReport.Revenue));
            ListData.Add(new Tuple<string, List<ChartOfAccountItem>>(Data.Resources.LblGeneralLedger.Expenses, trialBalanceReport.Expenses));
            decimal total = default;
            // Sections with no accounts are skipped entirely, so they add no rows.
            ListData.Where(c => c.Item2.Count() > 0).ToList().ForEach(tuple =>
            {
                tuple.Item2.ForEach(c =>
                {
                    worksheet.Cells[excelRow, 1].Value = c.Code.ToString();
                    // Text format keeps codes such as leading-zero codes exactly as given instead
                    // of turning them into numbers.
                    worksheet.Cells[excelRow, 1].Style.Numberformat.Format = "@";
                    worksheet.Cells[excelRow, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;

                    // The foreign name is used only when the language is "en" and that name is not
                    // blank. Otherwise the local name is used.
                    worksheet.Cells[excelRow, 2].Value = _lang == "en" && !string.IsNullOrWhiteSpace(c.NameForeign) ? c.NameForeign : c.NameLocal;

                    // Zero amounts leave the cell empty rather than showing 0.
                    if (c.DebitValue != 0)
                    {
                        worksheet.Cells[excelRow, 4].Value = c.DebitValue;
                    }

                    if (c.CreditValue != 0)
                    {
                        worksheet.Cells[excelRow, 5].Value = c.CreditValue;
                    }

                    if (c.DebitValue2 != 0)
                    {
                        worksheet.Cells[excelRow, 7].Value = c.DebitValue2;
                    }

                    if (c.CreditValue2 != 0)
                    {
                        worksheet.Cells[excelRow, 8].Value = c.CreditValue2;
                    }

                    // Column 13 holds the net of the third pair, with debit positive and credit
                    // negative, and the running total follows the same sign. For example, a row
                    // with DebitValue3 500 writes 500 and adds 500, and a later row with
                    // CreditValue3 200 writes -200, leaving the total at 300.
                    if (c.DebitValue3 != 0)
                    {
                        worksheet.Cells[excelRow, 10].Value = c.DebitValue3;
                        worksheet.Cells[excelRow, 13].Value = c.DebitValue3;
                        total += c.DebitValue3;
                    }

                    if (c.CreditValue3 != 0)
                    {
                        worksheet.Cells[excelRow, 11].Value = c.CreditValue3;
                        // If a row has both third-pair values nonzero, this write replaces the
                        // debit in column 13, so the cell shows only the negated credit, while the
                        // total still gets both.
                        worksheet.Cells[excelRow, 13].Value = c.CreditValue3 * -1;
                        total -= c.CreditValue3;
                    }

                    // Formats are set on every amount cell in the row, including empty ones, so
                    // the columns stay uniform.
                    worksheet.Cells[excelRow, 4].Style.Numberformat.Format = _numberFormatPattern;
                    worksheet.Cells[excelRow, 4].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                    worksheet.Cells[excelRow, 5].Style.Numberformat.Format = _numberFormatPattern;
                    worksheet.Cells[excelRow, 5].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;

                    worksheet.Cells[excelRow, 7].Style.Numberformat.Format = _numberFormatPattern;
                    worksheet.Cells[excelRow, 7].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                    worksheet.Cells[excelRow, 8].Style.Numberformat.Format = _numberFormatPattern;
                    worksheet.Cells[excelRow, 8].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;

                    worksheet.Cells[excelRow, 10].Style.Numberformat.Format = _numberFormatPattern;
                    worksheet.Cells[excelRow, 10].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                    worksheet.Cells[excelRow, 11].Style.Numberformat.Format = _numberFormatPattern;
                    worksheet.Cells[excelRow, 11].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;

                    worksheet.Cells[excelRow, 13].Style.Numberformat.Format = _numberFormatPattern;
                    worksheet.Cells[excelRow, 13].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;

                    excelRow++;
                });
            });


            // The total row sits directly after the last account row. If every section was empty,
            // it lands on row 7.
            worksheet.Cells[excelRow, 2].Value = Data.Resources.LblGeneralLedger.Total;
            worksheet.Cells[excelRow, 2].Style.Font.Bold = true;
            // Columns 4 to 11 show the totals stored on the report, not sums of the rows written
            // above.
            worksheet.Cells[excelRow, 4].Value = trialBalanceReport.TotalDebit;
            worksheet.Cells[excelRow, 4].Style.Font.Bold = true;
            worksheet.Cells[excelRow, 4].Style.Numberformat.Format = _numberFormatPattern;
            worksheet.Cells[excelRow, 4].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
            worksheet.Cells[excelRow, 4].Style.Border.Top.Style = ExcelBorderStyle.Thin;
            worksheet.Cells[excelRow, 4].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;

            worksheet.Cells[excelRow, 5].Value = trialBalanceReport.TotalCredit;
            worksheet.Cells[excelRow, 5].Style.Font.Bold = true;
            worksheet.Cells[excelRow, 5].Style.Numberformat.Format = _numberFormatPattern;
            worksheet.Cells[excelRow, 5].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
            worksheet.Cells[excelRow, 5].Style.Border.Top.Style = ExcelBorderStyle.Thin;
            worksheet.Cells[excelRow, 5].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;

            worksheet.Cells[excelRow, 7].Value = trialBalanceReport.TotalDebit2;
            worksheet.Cells[excelRow, 7].Style.Font.Bold = true;
            worksheet.Cells[excelRow, 7].Style.Numberformat.Format = _numberFormatPattern;
            worksheet.Cells[excelRow, 7].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
            worksheet.Cells[excelRow, 7].Style.Border.Top.Style = ExcelBorderStyle.Thin;
            worksheet.Cells[excelRow, 7].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;

            worksheet.Cells[excelRow, 8].Value = trialBalanceReport.TotalCredit2;
            worksheet.Cells[excelRow, 8].Style.Font.Bold = true;
            worksheet.Cells[excelRow, 8].Style.Numberformat.Format = _numberFormatPattern;
            worksheet.Cells[excelRow, 8].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
            worksheet.Cells[excelRow, 8].Style.Border.Top.Style = ExcelBorderStyle.Thin;
            worksheet.Cells[excelRow, 8].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;

            worksheet.Cells[excelRow, 10].Value = trialBalanceReport.TotalDebit3;
            worksheet.Cells[excelRow, 10].Style.Font.Bold = true;
            worksheet.Cells[excelRow, 10].Style.Numberformat.Format = _numberFormatPattern;
            worksheet.Cells[excelRow, 10].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
            worksheet.Cells[excelRow, 10].Style.Border.Top.Style = ExcelBorderStyle.Thin;
            worksheet.Cells[excelRow, 10].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;

            worksheet.Cells[excelRow, 11].Value = trialBalanceReport.TotalCredit3;
            worksheet.Cells[excelRow, 11].Style.Font.Bold = true;
            worksheet.Cells[excelRow, 11].Style.Numberformat.Format = _numberFormatPattern;
            worksheet.Cells[excelRow, 11].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
            worksheet.Cells[excelRow, 11].Style.Border.Top.Style = ExcelBorderStyle.Thin;
            worksheet.Cells[excelRow, 11].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;

            // Column 13 shows the signed total accumulated in the loop, that is, the third-pair
            // debits minus the third-pair credits.
            worksheet.Cells[excelRow, 13].Value = total;
            worksheet.Cells[excelRow, 13].Style.Font.Bold = true;
            worksheet.Cells[excelRow, 13].Style.Numberformat.Format = _numberFormatPattern;
            worksheet.Cells[excelRow, 13].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
            worksheet.Cells[excelRow, 13].Style.Border.Top.Style = ExcelBorderStyle.Thin;
            worksheet.Cells[excelRow, 13].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;

            // Rows 6 through the total row get a uniform height of 24 and vertical centering. The
            // range starts one row above the first data row, so it includes the last header row.
            for(int i = 6; i <= excelRow; i++)
            {
                worksheet.Row(i).Height = 24;
                worksheet.Row(i).Style.VerticalAlignment = ExcelVerticalAlignment.Center;
            }

            // The package is saved before it is returned.
            pkg.Save();
            return pkg;
        }
    }
}
