/*
 * Builds a balance-sheet Excel workbook that can compare two periods, on top of a shared base
 * export class that supplies the package setup, header helpers, language, colours and number
 * format. The constructor sets defaults, and an optional SetQuery call replaces the period and
 * compare choices before export. MakeData then fetches a single report from BalanceSheetLogic
 * using those fields, and CreateExcelPackage draws it. CreateExcelPackage writes one worksheet
 * each for assets, liabilities and equity, walking up to four levels of accounts and adding
 * subtotal and total rows. GetFileName uses the same report list to build a percent-escaped file
 * name with a timestamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dallanix.Data.Resources;
using Dallanix.Logic.GeneralLedger.Models;
using MongoDB.Bson;
using Nancy;
using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace Dallanix.Logic.GeneralLedger.Logics.ExportExcelLogics
{
    /// <summary>
    /// Fills the base export pipeline for a balance-sheet report list that holds one entry,
    /// produced by MakeData and read back by GetFileName and CreateExcelPackage.
    /// </summary>
    public class BalanceSheetExportLogic : BaseExportToExcelLogic<BalanceSheetReportCompare>
    {
        /// <summary>
        /// Supplies the report data. It is used only in MakeData.
        /// </summary>
        private BalanceSheetLogic _balanceSheetLogic;
        private FilterBy _filterBy;
        private string _queryValue;
        private bool _showZero;
        /// <summary>
        /// Set only in the constructor. MakeData passes it plus one, so the report is requested
        /// with depth 3.
        /// </summary>
        private int _maxDepth;
        private bool _useCompare;
        private string _queryCompare;

        public BalanceSheetExportLogic(
            ICurrentProfile currentProfile, 
            IRootPathProvider pathProvider, 
            BalanceSheetLogic balanceSheetLogic) 
            : base(currentProfile, pathProvider)
        {
            _currentProfile = currentProfile;
            _pathProvider = pathProvider;
            _balanceSheetLogic = balanceSheetLogic;

            // Defaults give a yearly report for the current year with zero rows hidden, used when
            // SetQuery is never called.
            _filterBy = FilterBy.Year;
            _queryValue = DateTime.Now.Year.ToString();
            _showZero = false;
            _maxDepth = 2;

            _useCompare = false;
            _queryCompare = DateTime.Now.Year.ToString();
        }

        /// <summary>
        /// Call this before MakeData, because MakeData reads these fields. If showZero is omitted
        /// here it becomes true, unlike the constructor default of false. The depth is left
        /// unchanged.
        /// </summary>
        public void SetQuery(FilterBy filterBy, string value, bool useCompare, string queryCompare, bool showZero = true)
        {
            _filterBy = filterBy;
            _queryValue = value;
            _showZero = showZero;

            _useCompare = useCompare;
            _queryCompare = queryCompare;
        }

        /// <summary>
        /// Expects a non-empty list, because the period text comes from its first entry.
        /// </summary>
        public override string GetFileName(List<BalanceSheetReportCompare> list)
        {
            // The timestamp is taken in this fixed time zone, whatever the server clock zone is.
            TimeZoneInfo tst = TimeZoneInfo.FindSystemTimeZoneById("SE Asia Standard Time");
            DateTime tstDate = TimeZoneInfo.ConvertTime(DateTime.Now, tst);

            string period = list.FirstOrDefault().PeriodShortFormat;

            // Produces company_BalanceSheet_period_day-month-year_hour-minute.xlsx. For example, a
            // time of 14:05 contributes "1405".
            string fileName = string.Format(
                    "{0}_{1}_{2}_{3}_{4}.xlsx",
                    GetCompanyNameForFileName(),
                    "BalanceSheet",
                    period,
                    tstDate.ToString("ddMMyyyy"),
                    tstDate.ToString("HHmm")
                );

            // The name goes through a UTF-8 round trip and is then percent-escaped, so a space
            // becomes %20 and non-ASCII company names turn into escaped byte sequences.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(fileName);
            return Uri.EscapeDataString(System.Text.Encoding.UTF8.GetString(bytes));
        }

        /// <summary>
        /// Wraps the single report in a list so it fits the base class's list-based pipeline.
        /// </summary>
        public override List<BalanceSheetReportCompare> MakeData()
        {
            BalanceSheetReportCompare report = _balanceSheetLogic.GetReportWithCompare(
                        _filterBy,
                        _queryValue,
                        _useCompare,
                        _queryCompare,
                        _maxDepth + 1,
                        _showZero);
            return new List<BalanceSheetReportCompare> { report };
        }

        public override ExcelPackage CreateExcelPackage(List<BalanceSheetReportCompare> list)
        {
            // Creates the package through the base class helper, which every sheet below is added
            // to.
            var pck = _initExcelReport();

            var report = list.FirstOrDefault();

            // Each pair is a sheet name from the resource labels and the top-level account list
            // drawn on that sheet, in the order assets, liabilities, equity.
            var data = new List<Tuple<string, List<AccountingReportModelCompare>>>();

            data.Add(new Tuple<string, List<AccountingReportModelCompare>>(LblGeneralLedger.Assets, report.Assets));
            data.Add(new Tuple<string, List<AccountingReportModelCompare>>(LblGeneralLedger.Liabilities, report.Liabilities));
            data.Add(new Tuple<string, List<AccountingReportModelCompare>>(LblGeneralLedger.Equity, report.Equity));

            // Indent is the level applied to subtotal labels. Row is the first data row, and
            // maxColumn is the last column that header rows merge across.
            var indent = 5;
            var row = 6;
            var maxColumn = 6;
            if(_useCompare)
            {
                maxColumn = 9;
            }

            data.ForEach(tuple =>
            {
                string sheetName = tuple.Item1;
                // A null section list becomes empty, so that sheet still gets its headers but no
                // data rows.
                var datas = tuple.Item2 ?? new List<AccountingReportModelCompare>();

                var worksheet = pck.Workbook.Worksheets.Add(sheetName);
                if(!_useCompare)
                    _prepareGLReportHeaders(ref worksheet, report.Title, report.Period);
                else
                    _prepareGLCompareReportHeaders(ref worksheet, report.Title, report.Period, report.HeaderDate, report.HeaderDateCompare);

                // The compare header layout uses one more row, so data starts at row 7 instead of
                // 6. Both values are reset here because row keeps the last sheet's position.
                row = 6;
                if (_useCompare)
                {
                    maxColumn = 9;
                    row = 7;
                }
                // Level 1: a full-width merged, filled heading row for each top-level account.
                datas.ForEach(lv1 =>
                {
                    worksheet.Cells[row, 1, row, maxColumn].Merge = true;
                    // English output uses the foreign name only when it is not blank; otherwise
                    // the local name is used. The same rule applies at every level.
                    worksheet.Cells[row, 1].Value = _lang == "en" && !string.IsNullOrWhiteSpace(lv1.NameForeign) ? lv1.NameForeign : lv1.NameLocal;
                    worksheet.Cells[row, 1].Style.Indent = 1;
                    worksheet.Cells[row, 1].Style.Font.Size = 13;

                    worksheet.Cells[row, 1].Style.Font.Color.SetColor(System.Drawing.Color.White);
                    worksheet.Cells[row, 1].Style.Fill.PatternType = ExcelFillStyle.Solid;
                    // colFromHex comes from the base class and is the fill used for every heading
                    // and level-1 total cell here.
                    worksheet.Cells[row, 1].Style.Fill.BackgroundColor.SetColor(colFromHex);

                    // A level-1 account without children gets only its heading row, with no total
                    // row.
                    if (lv1.Children != null && lv1.Children.Count() > 0)
                    {
                        // Level 2: each child gets a merged heading row. Row is advanced first, so
                        // it lands just below the previous content.
                        lv1.Children.ForEach(lv2 =>
                        {
                            row++;

                            worksheet.Cells[row, 1, row, maxColumn].Merge = true;
                            worksheet.Cells[row, 1].Value = _lang == "en" && !string.IsNullOrWhiteSpace(lv2.NameForeign) ? lv2.NameForeign : lv2.NameLocal;
                            worksheet.Cells[row, 1].Style.Font.Color.SetColor(System.Drawing.Color.White);
                            worksheet.Cells[row, 1].Style.Fill.PatternType = ExcelFillStyle.Solid;
                            worksheet.Cells[row, 1].Style.Fill.BackgroundColor.SetColor(colFromHex);

                            // Only a level-2 account with children gets detail rows and a subtotal
                            // row. The else branch just skips one row, which leaves it blank.
                            if (lv2.Children != null && lv2.Children.Count() > 0)                            
                            {
                                // Running subtotals for this level-2 group, reset for each group
                                // and filled from the level-3 rows only.
                                decimal _total = 0;
                                decimal _totalCompare = 0;
                                decimal _totalDiff = 0;
                                decimal _totalDiffPercent = 0;

                                // Level 3: a bold, bordered line per account, with its name merged
                                // over A:B and indented.
                                lv2.Children.ForEach(lv3 =>
                                {
                                    row++;

                                    worksheet.Cells[row, 1, row, 2].Merge = true;
                                    worksheet.Cells[row, 1].Value = _lang == "en" && !string.IsNullOrWhiteSpace(lv3.NameForeign) ? lv3.NameForeign : lv3.NameLocal;
                                    worksheet.Cells[row, 1].Style.Indent = 2;

                                    worksheet.Cells[row, 6].Value = lv3.Value;
                                    worksheet.Cells[row, 6].Style.Font.Bold = true;
                                    worksheet.Cells[row, 6].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
                                    worksheet.Cells[row, 6].Style.Numberformat.Format = _numberFormatPattern;
                                    worksheet.Cells[row, 6].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;

                                    // The subtotal adds only level-3 values, not level-4 ones. For
                                    // example, children of 100 and 250 give a subtotal of 350,
                                    // whatever lv2.Value holds.
                                    _total += lv3.Value;

                                    if (_useCompare)
                                    {
                                        worksheet.Cells[row, 7].Value = lv3.ValueCompare;
                                        worksheet.Cells[row, 7].Style.Font.Bold = true;
                                        worksheet.Cells[row, 7].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
                                        worksheet.Cells[row, 7].Style.Numberformat.Format = _numberFormatPattern;
                                        worksheet.Cells[row, 7].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;

                                        _totalCompare += lv3.ValueCompare;

                                        worksheet.Cells[row, 8].Value = lv3.Difference;
                                        worksheet.Cells[row, 8].Style.Font.Bold = true;
                                        worksheet.Cells[row, 8].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
                                        worksheet.Cells[row, 8].Style.Numberformat.Format = _numberFormatPattern;
                                        worksheet.Cells[row, 8].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;

                                        _totalDiff += lv3.Difference;

                                        // Percent change is (F-G)/ABS(G). For example, F=120 and
                                        // G=100 give 20.00%, and F=-50 with G=-100 gives 50.00%,
                                        // because ABS keeps a rise positive. When G is zero the
                                        // division fails, and IFERROR returns SIGN(F), so F=50
                                        // shows 100.00%.
                                        worksheet.Cells[row, 9].Formula = string.Format("IFERROR((F{0}-G{1})/ABS(G{2}),SIGN(F{3}))", row, row, row, row);
                                        worksheet.Cells[row, 9].Style.Font.Bold = true;
                                        worksheet.Cells[row, 9].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
                                        worksheet.Cells[row, 9].Style.Numberformat.Format = "0.00%";
                                        worksheet.Cells[row, 9].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;

                                        _totalDiffPercent += lv3.DifferencePercent;
                                    }

                                    if (lv3.Children != null && lv3.Children.Count() > 0)
                                    {
                                        // Level 4: plain, non-bold detail lines with the name in
                                        // column B, so they sit one column right of their level-3
                                        // parent.
                                        lv3.Children.ForEach(lv4 =>
                                        {
                                            row++;

                                            // A missing name is written as an empty string, not
                                            // left as null.
                                            worksheet.Cells[row, 2].Value = (_lang == "en" && !string.IsNullOrWhiteSpace(lv4.NameForeign) ? lv4.NameForeign : lv4.NameLocal) ?? "";

                                            worksheet.Cells[row, 6].Value = lv4.Value;
                                            worksheet.Cells[row, 6].Style.Numberformat.Format = _numberFormatPattern;
                                            worksheet.Cells[row, 6].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;

                                            if (_useCompare)
                                            {
                                                worksheet.Cells[row, 7].Value = lv4.ValueCompare;
                                                worksheet.Cells[row, 7].Style.Numberformat.Format = _numberFormatPattern;
                                                worksheet.Cells[row, 7].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;

                                                worksheet.Cells[row, 8].Value = lv4.Difference;
                                                worksheet.Cells[row, 8].Style.Numberformat.Format = _numberFormatPattern;
                                                worksheet.Cells[row, 8].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;

                                                worksheet.Cells[row, 9].Formula = string.Format("IFERROR((F{0}-G{1})/ABS(G{2}),SIGN(F{3}))", row, row, row, row);
                                                worksheet.Cells[row, 9].Style.Numberformat.Format = "0.00%";
                                                worksheet.Cells[row, 9].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                                            }
                                        });
                                    }
                                });

                                // The subtotal row follows straight after the last level-3 or
                                // level-4 line.
                                row++;

                                if (_lang == "en")
                                {
                                    // The label uses the local name in both branches: English
                                    // appends " Total", and other languages prepend a fixed word.
                                    worksheet.Cells[row, 1].Value = lv2.NameLocal + " Total";
                                }
                                else
                                {
                                    worksheet.Cells[row, 1].Value = "รวม" + lv2.NameLocal;
                                }
                                worksheet.Cells[row, 1].Style.Indent = indent;

                                // Writes the summed subtotal computed above, not a value taken
                                // from the report.
                                worksheet.Cells[row, 6].Value = _total;
                                worksheet.Cells[row, 6].Style.Font.Bold = true;
                                worksheet.Cells[row, 6].Style.Numberformat.Format = _numberFormatPattern;
                                worksheet.Cells[row, 6].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                                worksheet.Cells[row, 6].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;

                                if (_useCompare)
                                {
                                    worksheet.Cells[row, 7].Value = _totalCompare;
                                    worksheet.Cells[row, 7].Style.Font.Bold = true;
                                    worksheet.Cells[row, 7].Style.Numberformat.Format = _numberFormatPattern;
                                    worksheet.Cells[row, 7].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                                    worksheet.Cells[row, 7].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;

                                    worksheet.Cells[row, 8].Value = _totalDiff;
                                    worksheet.Cells[row, 8].Style.Font.Bold = true;
                                    worksheet.Cells[row, 8].Style.Numberformat.Format = _numberFormatPattern;
                                    worksheet.Cells[row, 8].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                                    worksheet.Cells[row, 8].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;

                                    // The same percent-change rule as the detail rows, applied
                                    // here to the subtotal cells F and G of this row.
                                    worksheet.Cells[row, 9].Formula = string.Format("IFERROR((F{0}-G{1})/ABS(G{2}),SIGN(F{3}))", row, row, row, row);
                                    worksheet.Cells[row, 9].Style.Font.Bold = true;
                                    worksheet.Cells[row, 9].Style.Numberformat.Format = "0.00%";
                                    worksheet.Cells[row, 9].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                                    worksheet.Cells[row, 9].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
                                }

                                // Steps past the subtotal so the next level-2 heading leaves one
                                // blank row. After the last group, the level-1 total lands on this
                                // row.
                                row++;
                            }
                            else
                            {
                                row++;
                            }
                        });

                        // The level-1 total row sits directly after the last level-2 block. It
                        // uses the same label rule as the subtotals.
                        if (_lang == "en")
                        {
                            worksheet.Cells[row, 1].Value = lv1.NameLocal + " Total";
                        }
                        else
                        {
                            worksheet.Cells[row, 1].Value = "รวม" + lv1.NameLocal;
                        }
                        worksheet.Cells[row, 1].Style.Indent = indent;

                        // Merges A to E so the label spans up to the value column F. The earlier
                        // indent is then overridden to 0.
                        worksheet.Cells[row, 1, row, 6 -1].Merge = true;
                        worksheet.Cells[row, 1].Style.Indent = 0;

                        worksheet.Cells[row, 1].Style.Font.Color.SetColor(System.Drawing.Color.White);
                        worksheet.Cells[row, 1].Style.Fill.PatternType = ExcelFillStyle.Solid;
                        worksheet.Cells[row, 1].Style.Fill.BackgroundColor.SetColor(colFromHex);

                        // Unlike the subtotals, the level-1 total shows the report's own lv1.Value
                        // and lv1.ValueCompare, with a double bottom border and the heading fill.
                        worksheet.Cells[row, 6].Value = lv1.Value;
                        worksheet.Cells[row, 6].Style.Font.Bold = true;
                        worksheet.Cells[row, 6].Style.Numberformat.Format = _numberFormatPattern;
                        worksheet.Cells[row, 6].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                        worksheet.Cells[row, 6].Style.Border.Bottom.Style = ExcelBorderStyle.Double;

                        worksheet.Cells[row, 6].Style.Font.Color.SetColor(System.Drawing.Color.White);
                        worksheet.Cells[row, 6].Style.Fill.PatternType = ExcelFillStyle.Solid;
                        worksheet.Cells[row, 6].Style.Fill.BackgroundColor.SetColor(colFromHex);

                        if (_useCompare)
                        {
                            worksheet.Cells[row, 7].Value = lv1.ValueCompare;
                            worksheet.Cells[row, 7].Style.Font.Bold = true;
                            worksheet.Cells[row, 7].Style.Numberformat.Format = _numberFormatPattern;
                            worksheet.Cells[row, 7].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                            worksheet.Cells[row, 7].Style.Border.Bottom.Style = ExcelBorderStyle.Double;

                            worksheet.Cells[row, 7].Style.Font.Color.SetColor(System.Drawing.Color.White);
                            worksheet.Cells[row, 7].Style.Fill.PatternType = ExcelFillStyle.Solid;
                            worksheet.Cells[row, 7].Style.Fill.BackgroundColor.SetColor(colFromHex);

                            worksheet.Cells[row, 8].Value = lv1.Difference;
                            worksheet.Cells[row, 8].Style.Font.Bold = true;
                            worksheet.Cells[row, 8].Style.Numberformat.Format = _numberFormatPattern;
                            worksheet.Cells[row, 8].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                            worksheet.Cells[row, 8].Style.Border.Bottom.Style = ExcelBorderStyle.Double;

                            worksheet.Cells[row, 8].Style.Font.Color.SetColor(System.Drawing.Color.White);
                            worksheet.Cells[row, 8].Style.Fill.PatternType = ExcelFillStyle.Solid;
                            worksheet.Cells[row, 8].Style.Fill.BackgroundColor.SetColor(colFromHex);

                            // The percent-change formula for the level-1 total row, styled like
                            // the cells next to it.
                            worksheet.Cells[row, 9].Formula = string.Format("IFERROR((F{0}-G{1})/ABS(G{2}),SIGN(F{3}))", row, row, row, row);
                            worksheet.Cells[row, 9].Style.Font.Bold = true;
                            worksheet.Cells[row, 9].Style.Numberformat.Format = "0.00%";
                            worksheet.Cells[row, 9].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                            worksheet.Cells[row, 9].Style.Border.Bottom.Style = ExcelBorderStyle.Double;

                            worksheet.Cells[row, 9].Style.Font.Color.SetColor(System.Drawing.Color.White);
                            worksheet.Cells[row, 9].Style.Fill.PatternType = ExcelFillStyle.Solid;
                            worksheet.Cells[row, 9].Style.Fill.BackgroundColor.SetColor(colFromHex);
                        }
                    }

                    // Moves past either the lone heading or the level-1 total, so the next level-1
                    // heading follows with no blank row.
                    row++;
                });

                // Row now points one past the last written row, so this loop also sizes one
                // trailing empty row. Starting at 6 also covers the first data row in compare
                // mode.
                for (int i = 6; i <= row; i++)
                {                    
                    worksheet.Row(i).Height = 24;
                    worksheet.Row(i).Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                }

                // Places a row page break at the trailing row and a column page break at column F
                // before the sheet's print settings are applied.
                worksheet.Row(row).PageBreak = true; 
                worksheet.Column(6).PageBreak = true;

                // Every sheet prints on A4 portrait at full scale.
                worksheet.PrinterSettings.PaperSize = ePaperSize.A4;
                worksheet.PrinterSettings.Orientation = eOrientation.Portrait;
                worksheet.PrinterSettings.Scale = 100;
            });
            
            // Saves the package once after all three sheets are built, then returns it to the
            // caller.
            pck.Save();

            return pck;
        }

    }

}
