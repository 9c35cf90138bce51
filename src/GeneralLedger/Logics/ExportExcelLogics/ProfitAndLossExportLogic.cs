/*
 * Builds the Excel export of a profit-and-loss (income statement) report, with an optional second
 * column set that compares it against another period. A caller sets the filter through SetQuery
 * before MakeData runs, because MakeData reads those fields to fetch one
 * ProfitAndLossReportCompare. GetFileName and CreateExcelPackage use only the first element of
 * that list. CreateExcelPackage walks the Revenue and Expenses trees up to four levels deep and
 * writes headings, detail amounts, subtotals and totals. A single mutable row counter drives the
 * walk, and the net-income footer lands in the row just after the last written total.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Web;
using Nancy;
using Dallanix.Logic.GeneralLedger.Models;
using Dallanix.Data.Resources;
using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace Dallanix.Logic.GeneralLedger.Logics.ExportExcelLogics
{
    /// <summary>
    /// Export logic for one report type; the shared header, styling, language and number-format
    /// members it uses (_lang, colFromHex, _numberFormatPattern, _initExcelReport) come from the
    /// base class.
    /// </summary>
    public class ProfitAndLossExportLogic : BaseExportToExcelLogic<ProfitAndLossReportCompare>
    {
        /// <summary>
        /// Supplies the report data; used only in MakeData.
        /// </summary>
        private ProfitAndLossLogic _profitAndLossLogic;
        /// <summary>
        /// Filter mode and value passed straight to GetReportWithCompare; the constructor defaults
        /// them to the current calendar year.
        /// </summary>
        private FilterBy _filterBy;
        private string _queryValue;
        /// <summary>
        /// The constructor sets this to false, but SetQuery defaults it to true, so calling
        /// SetQuery without the argument turns zero-value rows on.
        /// </summary>
        private bool _showZero;
        /// <summary>
        /// Never changed after construction; MakeData passes it plus one, so the report is
        /// requested with a depth of 3.
        /// </summary>
        private int _maxDepth;

        /// <summary>
        /// Selects the comparison layout everywhere in CreateExcelPackage. It decides the extra
        /// columns 7 to 9, the different header routine, and a start row one lower.
        /// </summary>
        private bool _useCompare;
        private string _queryCompare;

        public ProfitAndLossExportLogic(ICurrentProfile currentProfile, IRootPathProvider pathProvider, ProfitAndLossLogic profitAndLossLogic) : base(currentProfile, pathProvider)
        {
            _currentProfile = currentProfile;
            _pathProvider = pathProvider;
            _profitAndLossLogic = profitAndLossLogic;
            _filterBy = FilterBy.Year;
            _queryValue = DateTime.Now.Year.ToString();
            _showZero = false;
            _maxDepth = 2;

            // Comparison is off until SetQuery turns it on, so a bare instance exports a
            // single-period report for the current year.
            _useCompare = false;
            _queryCompare = DateTime.Now.Year.ToString();
        }

        /// <summary>
        /// Overwrites every query field except _maxDepth; it has no effect on data already
        /// produced, so it must be called before MakeData.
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
        /// Builds the download name as company_IncomeStatement_period_ddMMyyyy_HHmm.xlsx, with the
        /// stamp taken from the current time converted to the "SE Asia Standard Time" system zone,
        /// and the whole name percent-encoded.
        /// </summary>
        public override string GetFileName(List<ProfitAndLossReportCompare> list)
        {
            // FindSystemTimeZoneById throws if the host has no zone with this id.
            var _asiaTimezone = TimeZoneInfo.FindSystemTimeZoneById("SE Asia Standard Time");
            var _asiaTime = TimeZoneInfo.ConvertTime(DateTime.Now, _asiaTimezone);
            // The period text comes from the first report only; the list holds a single element in
            // this class.
            var period = list.FirstOrDefault().PeriodShortFormat;
            var _fileName = $"{GetCompanyNameForFileName()}_IncomeStatement_{period}_{_asiaTime.ToString("ddMMyyyy")}_{_asiaTime.ToString("HHmm")}.xlsx";
            // The UTF-8 encode and decode round trip returns the same text, so the result is just
            // Uri.EscapeDataString of the name; a space becomes %20 and non-ASCII letters become
            // percent-escaped UTF-8 bytes.
            var bytes = System.Text.Encoding.UTF8.GetBytes(_fileName);
            return Uri.EscapeDataString(System.Text.Encoding.UTF8.GetString(bytes));
        }
        /// <summary>
        /// Fetches one report with the fields set by the constructor or SetQuery, and wraps it in a
        /// one-element list to fit the base class's list-based contract.
        /// </summary>
        public override List<ProfitAndLossReportCompare> MakeData()
        {
            var _report = _profitAndLossLogic.GetReportWithCompare(_filterBy, _queryValue, _useCompare, _queryCompare, maxDepth: _maxDepth + 1, showZero: _showZero);
            var _result = new List<ProfitAndLossReportCompare>()
            {
                _report
            };
            return _result;
        }
        /// <summary>
        /// Writes the sheet named after the report title: headers first, then the Revenue and
        /// Expenses blocks, then the net-income footer, row styling and print settings, and finally
        /// saves the package.
        /// </summary>
        public override ExcelPackage CreateExcelPackage(List<ProfitAndLossReportCompare> list)
        {
            //Report Config
            var report = list.FirstOrDefault();
            var pkg = _initExcelReport();
            var worksheet = pkg.Workbook.Worksheets.Add(report.Title);

            // The header routine must match the column layout chosen below; the comparison header
            // also receives both period header dates.
            if (!_useCompare)
            {
                _prepareGLReportHeaders(ref worksheet, report.Title, report.Period);
            }
            else
            {
                _prepareGLCompareReportHeaders(ref worksheet, report.Title, report.Period, report.HeaderDate, report.HeaderDateCompare);
            }

            // Revenue is written before Expenses; this order fixes where each block and the footer
            // fall on the sheet.
            var tup = new List<Tuple<string, List<AccountingReportModelCompare>>>();
            tup.Add(new Tuple<string, List<AccountingReportModelCompare>>(LblGeneralLedger.Revenue, report.Revenue));
            tup.Add(new Tuple<string, List<AccountingReportModelCompare>>(LblGeneralLedger.Expenses, report.Expenses));


            // Body rows start just below the header area. maxColumn is the width that headings
            // merge across, and indent is the subtotal label indent.
            int row = 6, maxColumn = 6, indent = 5;

            // In comparison mode, columns 7, 8 and 9 hold the comparison value, the difference and
            // the percent change, so headings merge out to column 9 and the body starts one row
            // lower.
            if (_useCompare)
            {
                maxColumn = 9;
                row = 7;
            }

            tup.ForEach(tuple =>
            {
                var title = tuple.Item1;
                var lv1itemList = tuple.Item2;
                // A missing section list is treated as empty, so that block writes nothing and the
                // row counter is not moved.
                if (lv1itemList == null)
                {
                    lv1itemList = new List<AccountingReportModelCompare>();
                }
                // Each level-1 item takes a heading row at the current row, its children below,
                // and a total row. The counter then moves by two, which leaves one blank row
                // before the next item.
                lv1itemList.ForEach(lv1 =>
                {
                    worksheet.Cells[row, 1, row, maxColumn].Merge = true;
                    // English output uses the foreign name when it is present and not blank; every
                    // other case falls back to the local name.
                    worksheet.Cells[row, 1].Value = _lang == "en" && !string.IsNullOrWhiteSpace(lv1.NameForeign) ? lv1.NameForeign : lv1.NameLocal;

                    worksheet.Cells[row, 1].Style.Indent = 1;
                    worksheet.Cells[row, 1].Style.Font.Size = 13;
                    worksheet.Cells[row, 1].Style.Font.Color.SetColor(Color.White);
                    worksheet.Cells[row, 1].Style.Fill.PatternType = ExcelFillStyle.Solid;
                    worksheet.Cells[row, 1].Style.Fill.BackgroundColor.SetColor(colFromHex);

                    //Detail 
                    if (lv1.Children != null && lv1.Children.Count() > 0)
                    {
                        // Each level-2 item moves to a new row for its heading before writing
                        // anything, so the first one sits directly under the level-1 heading.
                        lv1.Children.ForEach(lv2 =>
                        {
                            row++;
                            worksheet.Cells[row, 1, row, maxColumn].Merge = true;
                            worksheet.Cells[row, 1].Value = _lang == "en" && !string.IsNullOrWhiteSpace(lv2.NameForeign) ? lv2.NameForeign : lv2.NameLocal;

                            worksheet.Cells[row, 1].Style.Font.Color.SetColor(Color.White);
                            worksheet.Cells[row, 1].Style.Fill.PatternType = ExcelFillStyle.Solid;
                            worksheet.Cells[row, 1].Style.Fill.BackgroundColor.SetColor(colFromHex);

                            //Detail 
                            if (lv2.Children != null && lv2.Children.Count() > 0)
                            {
                                // Subtotals are accumulated from level-3 values only; level-4 rows
                                // are shown as detail but never added here.
                                decimal _total = 0;
                                decimal _totalCompare = 0;
                                decimal _totalDiff = 0;
                                lv2.Children.ForEach(lv3 =>
                                {
                                    row++;
                                    // Level-3 labels merge only columns 1 and 2, leaving columns 3
                                    // to 5 empty and the amount in column 6.
                                    worksheet.Cells[row, 1, row, 2].Merge = true;
                                    worksheet.Cells[row, 1].Value = _lang == "en" && !string.IsNullOrWhiteSpace(lv3.NameForeign) ? lv3.NameForeign : lv3.NameLocal;
                                    worksheet.Cells[row, 1].Style.Indent = 2;

                                    worksheet.Cells[row, 6].Value = lv3.Value;
                                    worksheet.Cells[row, 6].Style.Font.Bold = true;
                                    worksheet.Cells[row, 6].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
                                    worksheet.Cells[row, 6].Style.Numberformat.Format = _numberFormatPattern;
                                    worksheet.Cells[row, 6].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;

                                    // Example: two level-3 rows of 100 and 250 give a subtotal of
                                    // 350 in column 6 of the subtotal row.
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

                                        // The percent change is (current − comparison) /
                                        // |comparison|. With current 120 and comparison 100 it
                                        // shows 20.00%; with current −25 and comparison −50 it
                                        // shows 50.00%. When the comparison is 0, the division
                                        // error falls back to SIGN(current), giving 100%, 0% or
                                        // −100%.
                                        worksheet.Cells[row, 9].Formula = string.Format("IFERROR((F{0}-G{1})/ABS(G{2}),SIGN(F{3}))", row, row, row, row);
                                        worksheet.Cells[row, 9].Style.Font.Bold = true;
                                        worksheet.Cells[row, 9].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
                                        worksheet.Cells[row, 9].Style.Numberformat.Format = "0.00%";
                                        worksheet.Cells[row, 9].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                                    }

                                    //Detail 
                                    if (lv3.Children != null && lv3.Children.Count() > 0)
                                    {
                                        // Level-4 rows put the label in column 2, one column right
                                        // of level 3, and are written in normal weight without
                                        // borders.
                                        lv3.Children.ForEach(lv4 =>
                                        {
                                            row++;
                                            worksheet.Cells[row, 2].Value = _lang == "en" && !string.IsNullOrWhiteSpace(lv4.NameForeign) ? lv4.NameForeign : lv4.NameLocal;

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
                                }
                                );

                                // The subtotal goes on the row after the last detail row. The
                                // label in English appends " Total" to the local name; other
                                // languages put a Thai-language prefix before the local name.
                                row++;
                                if (_lang == "en")
                                {
                                    worksheet.Cells[row, 1].Value = lv2.NameLocal + " Total";
                                }
                                else
                                {
                                    worksheet.Cells[row, 1].Value = "รวม" + lv2.NameLocal;
                                }
                                worksheet.Cells[row, 1].Style.Indent = indent;

                                worksheet.Cells[row, 6].Value = _total;
                                worksheet.Cells[row, 6].Style.Font.Bold = true;
                                worksheet.Cells[row, 6].Style.Numberformat.Format = _numberFormatPattern;
                                worksheet.Cells[row, 6].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                                worksheet.Cells[row, 6].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;


                                // The compare and difference subtotals are sums of the level-3
                                // values. The percent cell is a live formula over this row rather
                                // than a computed number.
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

                                    worksheet.Cells[row, 9].Formula = string.Format("IFERROR((F{0}-G{1})/ABS(G{2}),SIGN(F{3}))", row, row, row, row);
                                    worksheet.Cells[row, 9].Style.Font.Bold = true;
                                    worksheet.Cells[row, 9].Style.Numberformat.Format = "0.00%";
                                    worksheet.Cells[row, 9].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                                    worksheet.Cells[row, 9].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
                                }

                                // Moves past the subtotal so the next level-2 heading, or the
                                // level-1 total, gets a fresh row.
                                row++;
                            }
                            else
                            {
                                // A level-2 item with no children takes only its heading row; this
                                // step moves past it.
                                row++;
                            }
                        });

                        // This writes at the current row without moving first, because the level-2
                        // loop has already left row pointing past its last subtotal or heading.
                        if (_lang == "en")
                        {
                            worksheet.Cells[row, 1].Value = lv1.NameLocal + " Total";
                        }
                        else
                        {
                            worksheet.Cells[row, 1].Value = "รวม" + lv1.NameLocal;
                        }
                        // The indent set here is replaced by 0 a few lines later, so the level-1
                        // total label ends up unindented.
                        worksheet.Cells[row, 1].Style.Indent = indent;
                        worksheet.Cells[row, 1, row, 6].Merge = false;
                        // The label spans columns 1 to 5 so that column 6 stays a separate cell
                        // for the amount.
                        worksheet.Cells[row, 1, row, 5].Merge = true;
                        worksheet.Cells[row, 1].Style.Indent = 0;
                        worksheet.Cells[row, 1].Style.Font.Color.SetColor(Color.White);
                        worksheet.Cells[row, 1].Style.Fill.PatternType = ExcelFillStyle.Solid;
                        worksheet.Cells[row, 1].Style.Fill.BackgroundColor.SetColor(colFromHex);

                        // Unlike the level-2 subtotal, the level-1 total is taken from the model's
                        // own Value, not summed from the rows above.
                        worksheet.Cells[row, 6].Value = lv1.Value;
                        worksheet.Cells[row, 6].Style.Font.Bold = true;
                        worksheet.Cells[row, 6].Style.Numberformat.Format = _numberFormatPattern;
                        worksheet.Cells[row, 6].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                        worksheet.Cells[row, 6].Style.Border.Bottom.Style = ExcelBorderStyle.Double;
                        worksheet.Cells[row, 6].Style.Font.Color.SetColor(Color.White);
                        worksheet.Cells[row, 6].Style.Fill.PatternType = ExcelFillStyle.Solid;
                        worksheet.Cells[row, 6].Style.Fill.BackgroundColor.SetColor(colFromHex);

                        if (_useCompare)
                        {
                            worksheet.Cells[row, 7].Value = lv1.ValueCompare;
                            worksheet.Cells[row, 7].Style.Font.Bold = true;
                            worksheet.Cells[row, 7].Style.Numberformat.Format = _numberFormatPattern;
                            worksheet.Cells[row, 7].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                            worksheet.Cells[row, 7].Style.Border.Bottom.Style = ExcelBorderStyle.Double;
                            worksheet.Cells[row, 7].Style.Font.Color.SetColor(Color.White);
                            worksheet.Cells[row, 7].Style.Fill.PatternType = ExcelFillStyle.Solid;
                            worksheet.Cells[row, 7].Style.Fill.BackgroundColor.SetColor(colFromHex);

                            worksheet.Cells[row, 8].Value = lv1.Difference;
                            worksheet.Cells[row, 8].Style.Font.Bold = true;
                            worksheet.Cells[row, 8].Style.Numberformat.Format = _numberFormatPattern;
                            worksheet.Cells[row, 8].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                            worksheet.Cells[row, 8].Style.Border.Bottom.Style = ExcelBorderStyle.Double;
                            worksheet.Cells[row, 8].Style.Font.Color.SetColor(Color.White);
                            worksheet.Cells[row, 8].Style.Fill.PatternType = ExcelFillStyle.Solid;
                            worksheet.Cells[row, 8].Style.Fill.BackgroundColor.SetColor(colFromHex);

                            worksheet.Cells[row, 9].Formula = string.Format("IFERROR((F{0}-G{1})/ABS(G{2}),SIGN(F{3}))", row, row, row, row);
                            worksheet.Cells[row, 9].Style.Font.Bold = true;
                            worksheet.Cells[row, 9].Style.Numberformat.Format = "0.00%";
                            worksheet.Cells[row, 9].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                            worksheet.Cells[row, 9].Style.Border.Bottom.Style = ExcelBorderStyle.Double;
                            worksheet.Cells[row, 9].Style.Font.Color.SetColor(Color.White);
                            worksheet.Cells[row, 9].Style.Fill.PatternType = ExcelFillStyle.Solid;
                            worksheet.Cells[row, 9].Style.Fill.BackgroundColor.SetColor(colFromHex);
                        }
                    }

                    // Two steps: one past the total (or past a childless heading) and one blank
                    // spacer row. Trace without comparison: heading 6, level-2 heading 7, level-3
                    // rows 8 and 9, subtotal 10, total 11, then row becomes 13.
                    row++;
                    row++;
                }
                );
            });

            //Style Footer
            worksheet.Cells[row - 1, 1, row - 1, 5].Merge = true;
            // The footer goes on row − 1, which is the spacer row after the last level-1 total; in
            // the trace above that is row 12 when Expenses is empty. Only the value "th" gets the
            // Thai label; any other language gets the English one.
            worksheet.Cells[row - 1, 1].Value = _lang == "th" ? "กำไร(ขาดทุน) สุทธิ" : "Net Income (Losses)";
            worksheet.Cells[row - 1, 1].Style.Indent = 0;
            worksheet.Cells[row - 1, 1].Style.Font.Color.SetColor(Color.White);
            worksheet.Cells[row - 1, 1].Style.Fill.PatternType = ExcelFillStyle.Solid;
            worksheet.Cells[row - 1, 1].Style.Fill.BackgroundColor.SetColor(colFromHex);
            // Net income comes from the report model, not from the totals written on the sheet.
            worksheet.Cells[row - 1, 6].Value = report.NetProfit;
            worksheet.Cells[row - 1, 6].Style.Font.Bold = true;
            worksheet.Cells[row - 1, 6].Style.Numberformat.Format = _numberFormatPattern;
            worksheet.Cells[row - 1, 6].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
            worksheet.Cells[row - 1, 6].Style.Border.Bottom.Style = ExcelBorderStyle.Double;
            worksheet.Cells[row - 1, 6].Style.Font.Color.SetColor(Color.White);
            worksheet.Cells[row - 1, 6].Style.Fill.PatternType = ExcelFillStyle.Solid;
            worksheet.Cells[row - 1, 6].Style.Fill.BackgroundColor.SetColor(colFromHex);
            if (_useCompare)
            {
                worksheet.Cells[row - 1, 7].Value = report.NetProfitCompare;
                worksheet.Cells[row - 1, 7].Style.Font.Bold = true;
                worksheet.Cells[row - 1, 7].Style.Numberformat.Format = _numberFormatPattern;
                worksheet.Cells[row - 1, 7].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                worksheet.Cells[row - 1, 7].Style.Border.Bottom.Style = ExcelBorderStyle.Double;
                worksheet.Cells[row - 1, 7].Style.Font.Color.SetColor(Color.White);
                worksheet.Cells[row - 1, 7].Style.Fill.PatternType = ExcelFillStyle.Solid;
                worksheet.Cells[row - 1, 7].Style.Fill.BackgroundColor.SetColor(colFromHex);

                worksheet.Cells[row - 1, 8].Value = report.NetProfitDifference;
                worksheet.Cells[row - 1, 8].Style.Font.Bold = true;
                worksheet.Cells[row - 1, 8].Style.Numberformat.Format = _numberFormatPattern;
                worksheet.Cells[row - 1, 8].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                worksheet.Cells[row - 1, 8].Style.Border.Bottom.Style = ExcelBorderStyle.Double;
                worksheet.Cells[row - 1, 8].Style.Font.Color.SetColor(Color.White);
                worksheet.Cells[row - 1, 8].Style.Fill.PatternType = ExcelFillStyle.Solid;
                worksheet.Cells[row - 1, 8].Style.Fill.BackgroundColor.SetColor(colFromHex);

                // Uses the same percent-change formula as the body rows, pointed at the footer
                // row.
                worksheet.Cells[row - 1, 9].Formula = string.Format("IFERROR((F{0}-G{1})/ABS(G{2}),SIGN(F{3}))", row - 1, row - 1, row - 1, row - 1);
                worksheet.Cells[row - 1, 9].Style.Font.Bold = true;
                worksheet.Cells[row - 1, 9].Style.Numberformat.Format = "0.00%";
                worksheet.Cells[row - 1, 9].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                worksheet.Cells[row - 1, 9].Style.Border.Bottom.Style = ExcelBorderStyle.Double;
                worksheet.Cells[row - 1, 9].Style.Font.Color.SetColor(Color.White);
                worksheet.Cells[row - 1, 9].Style.Fill.PatternType = ExcelFillStyle.Solid;
                worksheet.Cells[row - 1, 9].Style.Fill.BackgroundColor.SetColor(colFromHex);
            }

            //Setup Document style
            for (int i = 7; i <= row - 1; i++)
            {
                worksheet.Row(i).Height = 24;
                worksheet.Row(i).Style.VerticalAlignment = ExcelVerticalAlignment.Center;
            }

            // Page breaks after the footer row and after column 6 bound the printed area; in
            // comparison mode, columns 7 to 9 fall past the column break.
            worksheet.Row(row - 1).PageBreak = true;
            worksheet.Column(6).PageBreak = true;

            worksheet.PrinterSettings.PaperSize = ePaperSize.A4;
            worksheet.PrinterSettings.Orientation = eOrientation.Portrait;
            worksheet.PrinterSettings.Scale = 100;

            // The package is saved before it is returned; any writes the caller makes afterwards
            // are not part of this save.
            pkg.Save();
            return pkg;
        }
    }
}
