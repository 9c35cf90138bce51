/*
 * Builds report spreadsheets as an in-memory Excel file plus a download file name, leaving the
 * report content to derived classes. GetExcelFile sets the label culture, then calls MakeData once
 * and passes the same list to CreateExcelPackage and GetFileName. SaveAsMemoryStream writes the
 * package to a per-user temp file and copies it back into memory. The protected helpers lay out
 * the title block and column headers for several report layouts, and GetCompanyNameForFileName
 * builds a file-name-friendly company name. Shared state is the profile, the label culture and the
 * styling fields; the culture is set before any derived method runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Nancy;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using Dallanix.Data.Resources;
using Core.Util;
using Core.Extensions;
using System.Drawing;
using System.Globalization;

namespace Dallanix.Logic.GeneralLedger.Logics.ExportExcelLogics
{
    /// <summary>
    /// T is the row type that MakeData returns; the base class never reads its members and only
    /// passes the list between the derived methods.
    /// </summary>
    public abstract class BaseExportToExcelLogic<T>
    {
        /// <summary>
        /// Derived from the thread's CurrentCulture, not from the culture argument given to
        /// GetExcelFile, so the hard-coded Thai or English labels below can differ in language from
        /// labels translated through _cultureType.
        /// </summary>
        protected string _lang
        {
            get
            {
                // TwoLetterISOLanguageName is already lower case for the .NET cultures, so for a
                // th-TH culture this yields "th" and the Thai branches are taken.
                return CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower();
            }
        }
        /// <summary>
        /// Supplies the user id for the temp path, the user email for the export-by cell, and both
        /// company names used in headers and file names.
        /// </summary>
        protected ICurrentProfile _currentProfile;
        protected IRootPathProvider _pathProvider;
        /// <summary>
        /// Only GetExcelFile assigns this, so it holds the requested culture only during and after
        /// an export call; TranslateResource calls in the headers depend on it.
        /// </summary>
        protected CultureType _cultureType;

        /// <summary>
        /// Built once per instance from the UI culture's currency separators at construction time.
        /// With "." as decimal and "," as group separator the pattern becomes
        /// "#,##0.00;[Black](#,##0.00)", so 1234.5 shows as 1,234.50 and -1234.5 shows as
        /// (1,234.50) in black.
        /// </summary>
        protected string _numberFormatPattern = string.Format("#{1}##0{0}00;[Black](#{1}##0{0}00)", System.Threading.Thread.CurrentThread.CurrentUICulture.NumberFormat.CurrencyDecimalSeparator, System.Threading.Thread.CurrentThread.CurrentUICulture.NumberFormat.CurrencyGroupSeparator);

        /// <summary>
        /// Fill colour applied to the shaded header cells of the comparison layout.
        /// </summary>
        protected System.Drawing.Color colFromHex = System.Drawing.ColorTranslator.FromHtml("#4AAEEA");
        protected System.Drawing.Color redFromHex = System.Drawing.ColorTranslator.FromHtml("#FF0000");
        public BaseExportToExcelLogic(ICurrentProfile currentProfile, IRootPathProvider pathProvider) {
            _currentProfile = currentProfile;
            _pathProvider = pathProvider;
        }

        /// <summary>
        /// Returns the finished workbook bytes, positioned at 0, together with the file name the
        /// derived class chooses.
        /// </summary>
        public Tuple<MemoryStream, string> GetExcelFile(string culture)
        {
            // Only the exact string "th" selects Thai; any other value, including "TH", "th-TH" or
            // null, falls back to English.
            _cultureType = culture == "th" ? CultureType.th : CultureType.en;
            // MakeData runs once, and the same list instance feeds both the workbook and the file
            // name, so they are built from one data snapshot.
            var list = this.MakeData();
            var excelPackage = this.CreateExcelPackage(list);
            var stream = SaveAsMemoryStream(excelPackage);
            var filenName = this.GetFileName(list);
            return new Tuple<MemoryStream, string>(stream, filenName);
        }

        /// <summary>
        /// Loads the rows for the report; it runs after _cultureType is set, so it may use the
        /// requested culture.
        /// </summary>
        public abstract List<T> MakeData();

        /// <summary>
        /// Builds the workbook from the rows, typically starting from _initExcelReport and one of
        /// the header helpers below.
        /// </summary>
        public abstract ExcelPackage CreateExcelPackage(List<T> list);

        /// <summary>
        /// Produces the download file name; GetCompanyNameForFileName gives a company name already
        /// stripped of characters that are invalid in file names.
        /// </summary>
        public abstract string GetFileName(List<T> list);
        /// <summary>
        /// Returns a temp file path unique per user id, creating the user's folder on first use.
        /// </summary>
        protected string GetFilePath()
        {
            var userId = _currentProfile.User.Id.ToString();
            var tempFileName = "_temp_excel_" + userId + ".xlsx";
            // The setting value is expected in "~/folder/" form; the "~/" prefix is removed before
            // the path is joined onto the application base directory.
            var tempFolderPath = ConfigurationManager.GetAppSetting("TempHtmlPath");
            // Example: with setting "~/TempHtml/" and user id 42 the folder is BaseDirectory +
            // "TempHtml/" joined with "42", and the file is _temp_excel_42.xlsx inside it.
            var tmpFolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory + tempFolderPath.Replace("~/", string.Empty), userId);
            // CreateDirectory also builds any missing parent folders, so a missing base temp
            // folder is created here too.
            if (!Directory.Exists(tmpFolderPath))
            {
                Directory.CreateDirectory(tmpFolderPath);
            }
            return Path.Combine(tmpFolderPath, tempFileName);
        }

        /// <summary>
        /// Any leftover file from an earlier export by the same user is removed before a new empty
        /// file is opened for writing.
        /// </summary>
        protected Stream CreateFileStream(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            return File.Create(path);
        }

        /// <summary>
        /// Round-trips the package through a file on disk and returns its bytes as a MemoryStream;
        /// the temp file stays on disk until the next export by the same user replaces it.
        /// </summary>
        protected MemoryStream SaveAsMemoryStream(ExcelPackage excelPackage)
        {
            var pathString = GetFilePath();
            var fileStream = CreateFileStream(pathString);
            fileStream.Seek(0, SeekOrigin.Begin);
            // SaveAs writes the full workbook into the open file stream.
            excelPackage.SaveAs(fileStream);
            // The write handle must be closed before the file is reopened for reading below,
            // otherwise the bytes may not be flushed and the open could fail.
            fileStream.Close();

            var stream = new MemoryStream();

            using (FileStream file = new FileStream(pathString, FileMode.Open, FileAccess.Read))
            {
                // The whole file is read in one buffer sized from its length, so the file must fit
                // in memory and in an int-sized array.
                byte[] bytes = new byte[file.Length];
                file.Read(bytes, 0, (int)file.Length);
                stream.Write(bytes, 0, (int)file.Length);
                file.Close();
            }
            // Rewinding is required because Write leaves the position at the end, and callers
            // would otherwise read zero bytes.
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Picks the Thai local name when _lang is "th", otherwise the foreign name, falling back
        /// to the local name when that is blank.
        /// </summary>
        protected string GetCompanyNameForFileName()
        {
            var name = (_lang == "th" ? _currentProfile.Company.NameLocal : _currentProfile.Company.NameForeign);
            if (string.IsNullOrWhiteSpace(name))
            {
                name = _currentProfile.Company.NameLocal;
            }
            // Caps the name at 200 characters: a 250-character name becomes its first 197
            // characters plus "...", exactly 200.
            if (name.Length > 200)
            {
                name = string.Format("{0}...", name.Substring(0, 197));
            }
            // Splitting on every invalid file-name character and joining with "_" replaces each
            // one, so "A/B" becomes "A_B" and two invalid characters in a row become "__".
            name = string.Join("_", name.Split(Path.GetInvalidFileNameChars()));
            return name;
        }

        /// <summary>
        /// The package is backed by its own new MemoryStream; SaveAsMemoryStream later writes it to
        /// a file stream instead.
        /// </summary>
        protected ExcelPackage _initExcelReport()
        {
            var memStream = new MemoryStream();
            var excelPackage = new ExcelPackage(memStream);
            return excelPackage;
        }

        /// <summary>
        /// Lays out a simple title block: title in A1, entity-name and date-range labels in A2 and
        /// A3 with the company name in merged B2:D2, and export date and user in G1:H2.
        /// </summary>
        protected void _prepareExcelHeaders(ref ExcelWorksheet worksheet, string reportTitle)
        {
            // Same company-name choice as GetCompanyNameForFileName but without truncation or
            // character replacement.
            var name = (_lang == "th" ? _currentProfile.Company.NameLocal : _currentProfile.Company.NameForeign);
            if (string.IsNullOrWhiteSpace(name))
            {
                name = _currentProfile.Company.NameLocal;
            }
            // Gridlines are hidden for this layout, unlike the three report layouts below, which
            // show them.
            worksheet.View.ShowGridLines = false;
            worksheet.Cells["B2:D2"].Merge = true;
            worksheet.Cells["B3:D3"].Merge = true;
            // B4:D4 is merged but nothing is written to it in this method.
            worksheet.Cells["B4:D4"].Merge = true;

            worksheet.Cells[1, 1].Value = reportTitle;
            worksheet.Cells[1, 1].Style.Font.Bold = true;
            worksheet.Cells[2, 1].Value = LblGeneralLedger.ResourceManager.TranslateResource("EntityName", _cultureType);
            worksheet.Cells[2, 1].Style.Font.Bold = true;
            worksheet.Cells[3, 1].Value = LblGeneralLedger.ResourceManager.TranslateResource("DateRange", _cultureType);
            worksheet.Cells[3, 1].Style.Font.Bold = true;
            worksheet.Cells[2, 2].Value = name;
            // The date-range value cell is set to an empty string; a derived class can overwrite
            // B3 after this call.
            worksheet.Cells[3, 2].Value = "";

            worksheet.Cells[1, 7].Value = LblGeneralLedger.ResourceManager.TranslateResource("ExportDate", _cultureType);
            worksheet.Cells[1, 7].Style.Font.Bold = true;
            worksheet.Cells[2, 7].Value = LblGeneralLedger.ResourceManager.TranslateResource("ExportBy", _cultureType);
            worksheet.Cells[2, 7].Style.Font.Bold = true;
            // "SE Asia Standard Time" is a Windows time zone id; FindSystemTimeZoneById throws
            // TimeZoneNotFoundException on a host that does not know it.
            TimeZoneInfo reportTimeZone = TimeZoneInfo.FindSystemTimeZoneById("SE Asia Standard Time");
            DateTime reportDateTime = TimeZoneInfo.ConvertTime(DateTime.Now, reportTimeZone);
            // The timestamp is written as text in day-month-year, 24-hour form, so Excel will not
            // treat it as a date value.
            worksheet.Cells[1, 8].Value = reportDateTime.ToString("dd-MM-yyyy HH:mm:ss");
            worksheet.Cells[2, 8].Value = _currentProfile.User.Email;
        }
        
        /// <summary>
        /// Sets up a six-column report: rows 1 to 4 span A to F and hold company name, title,
        /// period and currency unit.
        /// </summary>
        protected void _prepareGLReportHeaders(ref ExcelWorksheet worksheet, string reportTitle, string period)
        {
            worksheet.View.ShowGridLines = true;
            // Each title row is merged across A:F so the centre alignment below centres the text
            // over the whole table width.
            worksheet.Cells["A1:F1"].Merge = true;
            worksheet.Cells["A2:F2"].Merge = true;
            worksheet.Cells["A3:F3"].Merge = true;
            worksheet.Cells["A4:F4"].Merge = true;


            worksheet.Column(1).Width = 11.4;
            worksheet.Column(2).Width = 47.6;
            worksheet.Column(3).Width = 10.8;
            worksheet.Column(4).Width = 20.4;
            // Column E at width 0.5 is a narrow spacer between the D and F amount columns.
            worksheet.Column(5).Width = 0.5;
            worksheet.Column(6).Width = 20.8;
            worksheet.Row(1).Height = 24;
            worksheet.Row(2).Height = 24;
            worksheet.Row(3).Height = 24;
            worksheet.Row(4).Height = 24;

            var name = (_lang == "th" ? _currentProfile.Company.NameLocal : _currentProfile.Company.NameForeign);
            if (string.IsNullOrWhiteSpace(name))
            {
                name = _currentProfile.Company.NameLocal;
            }
            worksheet.Cells[1, 1].Value = name;
            worksheet.Cells[2, 1].Value = reportTitle;
            worksheet.Cells[3, 1].Value = period;
            // The unit label follows _lang, so it matches the company-name language rather than
            // the culture argument.
            worksheet.Cells[4, 1].Value = _lang == "th" ? "หน่วย:บาท" : "unit:Baht";

            worksheet.Cells[1, 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
            worksheet.Cells[1, 1].Style.VerticalAlignment = OfficeOpenXml.Style.ExcelVerticalAlignment.Center;
            worksheet.Cells[1, 1].Style.Font.Size = 13;
            worksheet.Cells[2, 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
            worksheet.Cells[2, 1].Style.VerticalAlignment = OfficeOpenXml.Style.ExcelVerticalAlignment.Center;
            worksheet.Cells[2, 1].Style.Font.Size = 13;
            worksheet.Cells[3, 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
            worksheet.Cells[3, 1].Style.VerticalAlignment = OfficeOpenXml.Style.ExcelVerticalAlignment.Center;
            worksheet.Cells[3, 1].Style.Font.Size = 13;
            // Only the unit row is right-aligned and smaller; the first three rows are centred at
            // size 13.
            worksheet.Cells[4, 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Right;
            worksheet.Cells[4, 1].Style.VerticalAlignment = OfficeOpenXml.Style.ExcelVerticalAlignment.Center;
            worksheet.Cells[4, 1].Style.Font.Size = 11;
        }

        /// <summary>
        /// Comparison layout over nine columns: the title block spans A to I, and rows 5 and 6 hold
        /// two-level headers over F to I.
        /// </summary>
        protected void _prepareGLCompareReportHeaders(ref ExcelWorksheet worksheet, string reportTitle, string period, string headerDate, string headerDateCompare)
        {
            worksheet.View.ShowGridLines = true;
            worksheet.Cells["A1:I1"].Merge = true;
            worksheet.Cells["A2:I2"].Merge = true;
            worksheet.Cells["A3:I3"].Merge = true;
            worksheet.Cells["A4:I4"].Merge = true;
            // F5:G5 heads the two period columns F6 and G6, and H5:I5 heads the difference amount
            // and percentage columns H6 and I6.
            worksheet.Cells["F5:G5"].Merge = true;
            worksheet.Cells["H5:I5"].Merge = true;

            worksheet.Column(1).Width = 11.4;
            worksheet.Column(2).Width = 47.6;
            worksheet.Column(3).Width = 10.8;
            worksheet.Column(4).Width = 20.4;
            worksheet.Column(5).Width = 0.5;

            worksheet.Column(6).Width = 29.8;
            worksheet.Column(7).Width = 29.8;
            worksheet.Column(8).Width = 29.8;
            worksheet.Column(9).Width = 29.8;
            worksheet.Row(1).Height = 24;
            worksheet.Row(2).Height = 24;
            worksheet.Row(3).Height = 24;
            worksheet.Row(4).Height = 24;

            var name = (_lang == "th" ? _currentProfile.Company.NameLocal : _currentProfile.Company.NameForeign);
            if (string.IsNullOrWhiteSpace(name))
            {
                name = _currentProfile.Company.NameLocal;
            }
            worksheet.Cells[1, 1].Value = name;
            worksheet.Cells[2, 1].Value = reportTitle;
            worksheet.Cells[3, 1].Value = period;
            worksheet.Cells[4, 1].Value = _lang == "th" ? "หน่วย:บาท" : "unit:Baht";
            worksheet.Cells[5, 6].Value = _lang == "th" ? "ยอดรวมสุทธิตั้งแต่" : "Grand Total";
            worksheet.Cells[5, 8].Value = _lang == "th" ? "ผลต่าง" : "Difference";
            // headerDate and headerDateCompare are written as given, so their format is up to the
            // caller.
            worksheet.Cells[6, 6].Value = headerDate;
            worksheet.Cells[6, 7].Value = headerDateCompare;
            worksheet.Cells[6, 8].Value = _lang == "th" ? "จำนวนเงิน" : "Amount";
            worksheet.Cells[6, 9].Value = _lang == "th" ? "เปอร์เซ็นต์" : "Percentage";

            worksheet.Cells[1, 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
            worksheet.Cells[1, 1].Style.VerticalAlignment = OfficeOpenXml.Style.ExcelVerticalAlignment.Center;
            worksheet.Cells[1, 1].Style.Font.Size = 13;
            worksheet.Cells[2, 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
            worksheet.Cells[2, 1].Style.VerticalAlignment = OfficeOpenXml.Style.ExcelVerticalAlignment.Center;
            worksheet.Cells[2, 1].Style.Font.Size = 13;
            worksheet.Cells[3, 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
            worksheet.Cells[3, 1].Style.VerticalAlignment = OfficeOpenXml.Style.ExcelVerticalAlignment.Center;
            worksheet.Cells[3, 1].Style.Font.Size = 13;
            worksheet.Cells[4, 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Right;
            worksheet.Cells[4, 1].Style.VerticalAlignment = OfficeOpenXml.Style.ExcelVerticalAlignment.Center;
            worksheet.Cells[4, 1].Style.Font.Size = 11;

            // Only the top-left cell of each merged header is styled; in a merged range Excel
            // shows the top-left cell's value and formatting.
            worksheet.Cells[5, 6].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
            worksheet.Cells[5, 6].Style.VerticalAlignment = OfficeOpenXml.Style.ExcelVerticalAlignment.Center;
            worksheet.Cells[5, 6].Style.Font.Size = 11;
            worksheet.Cells[5, 6].Style.Font.Color.SetColor(System.Drawing.Color.White);
            worksheet.Cells[5, 6].Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
            worksheet.Cells[5, 6].Style.Fill.BackgroundColor.SetColor(this.colFromHex);

            worksheet.Cells[5, 8].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
            worksheet.Cells[5, 8].Style.VerticalAlignment = OfficeOpenXml.Style.ExcelVerticalAlignment.Center;
            worksheet.Cells[5, 8].Style.Font.Size = 11;
            worksheet.Cells[5, 8].Style.Font.Color.SetColor(System.Drawing.Color.White);
            worksheet.Cells[5, 8].Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
            worksheet.Cells[5, 8].Style.Fill.BackgroundColor.SetColor(this.colFromHex);

            worksheet.Cells[6, 6].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
            worksheet.Cells[6, 6].Style.VerticalAlignment = OfficeOpenXml.Style.ExcelVerticalAlignment.Center;
            worksheet.Cells[6, 6].Style.Font.Size = 11;
            worksheet.Cells[6, 6].Style.Font.Color.SetColor(System.Drawing.Color.White);
            worksheet.Cells[6, 6].Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
            worksheet.Cells[6, 6].Style.Fill.BackgroundColor.SetColor(this.colFromHex);

            worksheet.Cells[6, 7].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
            worksheet.Cells[6, 7].Style.VerticalAlignment = OfficeOpenXml.Style.ExcelVerticalAlignment.Center;
            worksheet.Cells[6, 7].Style.Font.Size = 11;
            worksheet.Cells[6, 7].Style.Font.Color.SetColor(System.Drawing.Color.White);
            worksheet.Cells[6, 7].Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
            worksheet.Cells[6, 7].Style.Fill.BackgroundColor.SetColor(this.colFromHex);

            worksheet.Cells[6, 8].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
            worksheet.Cells[6, 8].Style.VerticalAlignment = OfficeOpenXml.Style.ExcelVerticalAlignment.Center;
            worksheet.Cells[6, 8].Style.Font.Size = 11;
            worksheet.Cells[6, 8].Style.Font.Color.SetColor(System.Drawing.Color.White);
            worksheet.Cells[6, 8].Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
            worksheet.Cells[6, 8].Style.Fill.BackgroundColor.SetColor(this.colFromHex);

            worksheet.Cells[6, 9].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
            worksheet.Cells[6, 9].Style.VerticalAlignment = OfficeOpenXml.Style.ExcelVerticalAlignment.Center;
            worksheet.Cells[6, 9].Style.Font.Size = 11;
            worksheet.Cells[6, 9].Style.Font.Color.SetColor(System.Drawing.Color.White);
            worksheet.Cells[6, 9].Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
            worksheet.Cells[6, 9].Style.Fill.BackgroundColor.SetColor(this.colFromHex);
        }

        /// <summary>
        /// Trial balance layout over thirteen columns: rows 1 to 4 hold the title block across A to
        /// M, and rows 5 and 6 hold two-level headers.
        /// </summary>
        protected void _prepareTrialBalanceReportHeaders(ref ExcelWorksheet worksheet, string reportTitle, string period)
        {
            // DefaultRowHeight sets the height for data rows added later; rows 1 to 5 are also
            // given 24 explicitly.
            worksheet.DefaultRowHeight = 24;
            worksheet.View.ShowGridLines = true;
            worksheet.Cells["A1:M1"].Merge = true;
            worksheet.Cells["A2:M2"].Merge = true;
            worksheet.Cells["A3:M3"].Merge = true;
            worksheet.Cells["A4:M4"].Merge = true;

            worksheet.Row(1).Height = 24;
            worksheet.Row(2).Height = 24;
            worksheet.Row(3).Height = 24;
            worksheet.Row(4).Height = 24;
            worksheet.Row(5).Height = 24;

            var name = (_lang == "th" ? _currentProfile.Company.NameLocal : _currentProfile.Company.NameForeign);
            if (string.IsNullOrWhiteSpace(name))
            {
                name = _currentProfile.Company.NameLocal;
            }
            worksheet.Cells[1, 1].Value = name;
            worksheet.Cells[2, 1].Value = reportTitle;
            worksheet.Cells[3, 1].Value = period;
            worksheet.Cells[4, 1].Value = _lang == "th" ? "หน่วย:บาท" : "unit:baht";

            worksheet.Cells[1, 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
            worksheet.Cells[1, 1].Style.VerticalAlignment = OfficeOpenXml.Style.ExcelVerticalAlignment.Center;
            worksheet.Cells[1, 1].Style.Font.Size = 13;
            worksheet.Cells[2, 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
            worksheet.Cells[2, 1].Style.VerticalAlignment = OfficeOpenXml.Style.ExcelVerticalAlignment.Center;
            worksheet.Cells[2, 1].Style.Font.Size = 13;
            worksheet.Cells[3, 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
            worksheet.Cells[3, 1].Style.VerticalAlignment = OfficeOpenXml.Style.ExcelVerticalAlignment.Center;
            worksheet.Cells[3, 1].Style.Font.Size = 13;
            worksheet.Cells[4, 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Right;
            worksheet.Cells[4, 1].Style.VerticalAlignment = OfficeOpenXml.Style.ExcelVerticalAlignment.Center;
            worksheet.Cells[4, 1].Style.Font.Size = 11;
            worksheet.Column(1).Width = 11.4;
            worksheet.Column(2).Width = 47.6;
            worksheet.Column(3).Width = 0.4;
            worksheet.Column(4).Width = 20.3;
            worksheet.Column(5).Width = 20.3;
            worksheet.Column(6).Width = 0.4;
            worksheet.Column(7).Width = 20.3;
            worksheet.Column(8).Width = 20.3;
            worksheet.Column(9).Width = 0.4;
            worksheet.Column(10).Width = 20.3;
            worksheet.Column(11).Width = 20.3;
            worksheet.Column(12).Width = 0.4;
            worksheet.Column(13).Width = 20.3;

            //Table Headers 
            var backgroundColor = System.Drawing.ColorTranslator.FromHtml("#4AAEEA");

            // Account label goes in A6; B6 and C6 get only the fill and white font so the header
            // band looks continuous.
            var accountCell = worksheet.Cells[6, 1];
            // These labels come from the resource class's static properties, not from
            // TranslateResource with _cultureType, so their language follows the resource lookup
            // culture.
            accountCell.Value = Dallanix.Data.Resources.LblGeneralLedger.Account;
            accountCell.Style.Font.Color.SetColor(System.Drawing.Color.White);
            accountCell.Style.Fill.PatternType = ExcelFillStyle.Solid;
            accountCell.Style.Fill.BackgroundColor.SetColor(backgroundColor);
            accountCell.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
            var accountNameCell = worksheet.Cells[6, 2];
            accountNameCell.Style.Font.Color.SetColor(System.Drawing.Color.White);
            accountNameCell.Style.Fill.PatternType = ExcelFillStyle.Solid;
            accountNameCell.Style.Fill.BackgroundColor.SetColor(backgroundColor);
            var accountLabelCell = worksheet.Cells[6, 3];
            accountLabelCell.Style.Font.Color.SetColor(System.Drawing.Color.White);
            accountLabelCell.Style.Fill.PatternType = ExcelFillStyle.Solid;
            accountLabelCell.Style.Fill.BackgroundColor.SetColor(backgroundColor);
            // H6 is styled here and again as the in-period credit cell below; the later settings
            // produce the same look and add a value.
            var valueCell = worksheet.Cells[6, 8];
            valueCell.Style.Font.Color.SetColor(System.Drawing.Color.White);
            valueCell.Style.Fill.PatternType = ExcelFillStyle.Solid;
            valueCell.Style.Fill.BackgroundColor.SetColor(backgroundColor);
            // Each group header is merged over its debit and credit pair: D5:E5 beginning balance,
            // G5:H5 in-period, J5:K5 ending balance.
            worksheet.Cells["D5:E5"].Merge = true;
            var beginningBalanceCell = worksheet.Cells[5, 4];
            beginningBalanceCell.Value = _lang == "th" ? "ยอดยกมา" : "Beginning Balance";
            beginningBalanceCell.Style.Font.Color.SetColor(System.Drawing.Color.White);
            beginningBalanceCell.Style.Fill.PatternType = ExcelFillStyle.Solid;
            beginningBalanceCell.Style.Fill.BackgroundColor.SetColor(backgroundColor);
            beginningBalanceCell.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
            beginningBalanceCell.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            worksheet.Cells["G5:H5"].Merge = true;
            var inPeriodCell = worksheet.Cells[5, 7];
            inPeriodCell.Value = _lang == "th" ? "ยอดประจำงวด" : "In Period";
            inPeriodCell.Style.Font.Color.SetColor(System.Drawing.Color.White);
            inPeriodCell.Style.Fill.PatternType = ExcelFillStyle.Solid;
            inPeriodCell.Style.Fill.BackgroundColor.SetColor(backgroundColor);
            inPeriodCell.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
            inPeriodCell.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            worksheet.Cells["J5:K5"].Merge = true;
            var endingBalanceCell = worksheet.Cells[5, 10];
            endingBalanceCell.Value = _lang == "th" ? "ยอดสะสม" : "Ending Balance";
            endingBalanceCell.Style.Font.Color.SetColor(System.Drawing.Color.White);
            endingBalanceCell.Style.Fill.PatternType = ExcelFillStyle.Solid;
            endingBalanceCell.Style.Fill.BackgroundColor.SetColor(backgroundColor);
            endingBalanceCell.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
            endingBalanceCell.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            // Row 6 places Debit and Credit under each merged group in D/E, G/H and J/K, skipping
            // the divider columns.
            var beginningBalanceDebitCell = worksheet.Cells[6, 4];
            beginningBalanceDebitCell.Value = Dallanix.Data.Resources.LblGeneralLedger.Debit;
            beginningBalanceDebitCell.Style.Font.Color.SetColor(System.Drawing.Color.White);
            beginningBalanceDebitCell.Style.Fill.PatternType = ExcelFillStyle.Solid;
            beginningBalanceDebitCell.Style.Fill.BackgroundColor.SetColor(backgroundColor);
            beginningBalanceDebitCell.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
            beginningBalanceDebitCell.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            var beginningBalanceCreditCell = worksheet.Cells[6, 5];
            beginningBalanceCreditCell.Value = Dallanix.Data.Resources.LblGeneralLedger.Credit;
            beginningBalanceCreditCell.Style.Font.Color.SetColor(System.Drawing.Color.White);
            beginningBalanceCreditCell.Style.Fill.PatternType = ExcelFillStyle.Solid;
            beginningBalanceCreditCell.Style.Fill.BackgroundColor.SetColor(backgroundColor);
            beginningBalanceCreditCell.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
            beginningBalanceCreditCell.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            var inPeriodDebitCell = worksheet.Cells[6, 7];
            inPeriodDebitCell.Value = Dallanix.Data.Resources.LblGeneralLedger.Debit;
            inPeriodDebitCell.Style.Font.Color.SetColor(System.Drawing.Color.White);
            inPeriodDebitCell.Style.Fill.PatternType = ExcelFillStyle.Solid;
            inPeriodDebitCell.Style.Fill.BackgroundColor.SetColor(backgroundColor);
            inPeriodDebitCell.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
            inPeriodDebitCell.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            var inPeriodCreditCell = worksheet.Cells[6, 8];
            inPeriodCreditCell.Value = Dallanix.Data.Resources.LblGeneralLedger.Credit;
            inPeriodCreditCell.Style.Font.Color.SetColor(System.Drawing.Color.White);
            inPeriodCreditCell.Style.Fill.PatternType = ExcelFillStyle.Solid;
            inPeriodCreditCell.Style.Fill.BackgroundColor.SetColor(backgroundColor);
            inPeriodCreditCell.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
            inPeriodCreditCell.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            var endingBalanceDebitCell = worksheet.Cells[6, 10];
            endingBalanceDebitCell.Value = Dallanix.Data.Resources.LblGeneralLedger.Debit;
            endingBalanceDebitCell.Style.Font.Color.SetColor(System.Drawing.Color.White);
            endingBalanceDebitCell.Style.Fill.PatternType = ExcelFillStyle.Solid;
            endingBalanceDebitCell.Style.Fill.BackgroundColor.SetColor(backgroundColor);
            endingBalanceDebitCell.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
            endingBalanceDebitCell.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            var endingBalanceCreditCell = worksheet.Cells[6, 11];
            endingBalanceCreditCell.Value = Dallanix.Data.Resources.LblGeneralLedger.Credit;
            endingBalanceCreditCell.Style.Font.Color.SetColor(System.Drawing.Color.White);
            endingBalanceCreditCell.Style.Fill.PatternType = ExcelFillStyle.Solid;
            endingBalanceCreditCell.Style.Fill.BackgroundColor.SetColor(backgroundColor);
            endingBalanceCreditCell.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
            endingBalanceCreditCell.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            // The total header spans both header rows in column M, since it has no debit/credit
            // split beneath it.
            worksheet.Cells["M5:M6"].Merge = true;
            var totalCell = worksheet.Cells[5, 13];
            totalCell.Value = Dallanix.Data.Resources.LblGeneralLedger.Total;
            totalCell.Style.Font.Color.SetColor(System.Drawing.Color.White);
            totalCell.Style.Fill.PatternType = ExcelFillStyle.Solid;
            totalCell.Style.Fill.BackgroundColor.SetColor(backgroundColor);
            totalCell.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
            totalCell.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
        }

        /// <summary>
        /// Returns an empty string on every call, so any text built from it gains nothing.
        /// </summary>
        protected string _getFileDateRange()
        {
            return "";
        }
    }
}
