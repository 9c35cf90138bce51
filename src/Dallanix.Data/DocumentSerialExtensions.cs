using System;
using System.Data.SQLite;
using System.Linq;
using Dallanix.APIClient;
using StackExchange.Redis;

namespace Dallanix.Data
{
    /// <summary>
    /// Document numbering. A serial is the prefix, the period of the running number type
    /// (yyyyMM, yyyy or nothing) and the running number, padded to 4 digits in a monthly period
    /// and to 6 digits otherwise, e.g. "QT2026120001" or "JV2023000007". The last number issued
    /// in a period is kept in one DocumentSerialTicket row per company, document type, running
    /// number type, year and month; Redis keeps a copy under the same key.
    /// </summary>
    public static class DocumentSerialExtensions
    {
        private const string TicketFilter =
            " WHERE CompanyId = @companyId AND DocumentType = @documentType AND RunningNumberType = @runningNumberType" +
            " AND ((@year IS NULL AND RunningNumberYear IS NULL) OR RunningNumberYear = @year)" +
            " AND ((@month IS NULL AND RunningNumberMonth IS NULL) OR RunningNumberMonth = @month)";

        public static string GetDocumentIntial(this DocumentTypes documentType)
        {
            switch (documentType)
            {
                case DocumentTypes.Quotation:
                    return "QT";
                case DocumentTypes.BillingNote:
                    return "BL";
                case DocumentTypes.Invoice:
                    return "IV";
                case DocumentTypes.CashInvoice:
                    return "CI";
                case DocumentTypes.Receipt:
                    return "RE";
                case DocumentTypes.PurchaseOrder:
                    return "PO";
                case DocumentTypes.Purchase:
                    return "PU";
                case DocumentTypes.WithholdingTax:
                    return "WT";
                case DocumentTypes.ReceivableInvoice:
                    return "RI";
                case DocumentTypes.CreditNote:
                    return "CN";
                case DocumentTypes.DebitNote:
                    return "DN";
                case DocumentTypes.Expense:
                case DocumentTypes.EXP:
                    return "EXP";
                default:
                    return documentType.ToString();
            }
        }

        /// <summary>
        /// The prefix a serial of this type starts with when the company has set none.
        /// </summary>
        public static string GetDocumentSerialConfigIntial(this DocumentTypes documentType)
        {
            return documentType.GetDocumentIntial();
        }

        /// <summary>
        /// The serial the next document would get, without taking a number. In DocumentSerialMode.Auto
        /// the number is taken. An unset date (DateTime.MinValue) is changed to today.
        /// </summary>
        public static string InitDocumentSerialTicket(this Company company, InvoicingEntities context, DocumentTypes documentType, ref DateTime documentDate, string objName, DocumentSerialMode mode)
        {
            if (documentDate == DateTime.MinValue)
            {
                documentDate = DateTime.Today;
            }
            var runningNumberType = company.CompanyPreferences.RunningNumberType;
            long number;
            if (mode == DocumentSerialMode.Auto)
            {
                number = context.GenerateDocumentSerial(company.Id, GetTicketDocumentType(documentType), runningNumberType, documentDate);
            }
            else
            {
                number = ReadTicketNumber(context, company.Id, GetTicketDocumentType(documentType), runningNumberType, documentDate) + 1;
            }
            return FormatSerial(GetPrefix(company, documentType), runningNumberType, documentDate, number);
        }

        /// <summary>
        /// The serial a new document dated documentDate would get, shown until the real one is taken.
        /// </summary>
        public static string GetDocumentSerialHolder(this Company company, InvoicingEntities context, DocumentTypes documentType, DateTime documentDate)
        {
            var runningNumberType = company.CompanyPreferences.RunningNumberType;
            var number = ReadTicketNumber(context, company.Id, GetTicketDocumentType(documentType), runningNumberType, documentDate) + 1;
            return FormatSerial(GetPrefix(company, documentType), runningNumberType, documentDate, number);
        }

        /// <summary>
        /// Takes the next number of the company's running number type and returns the serial;
        /// sequenceTicket is the number taken.
        /// </summary>
        public static string GetDocumentSerialTicket(this Company company, InvoicingEntities context, DocumentTypes documentType, DateTime documentDate, out int sequenceTicket)
        {
            var runningNumberType = company.CompanyPreferences.RunningNumberType;
            var number = context.GenerateDocumentSerial(company.Id, GetTicketDocumentType(documentType), runningNumberType, documentDate);
            sequenceTicket = (int)number;
            return FormatSerial(GetPrefix(company, documentType), runningNumberType, documentDate, number);
        }

        /// <summary>
        /// Gives back the last number of the period (the counter goes down by one) when the deleted
        /// document's serial is the last one taken; otherwise the counter stays. Returns the counter.
        /// </summary>
        public static int ReverseDocumentSerialTicket(this Company company, InvoicingEntities context, DocumentTypes documentType, RunningNumberType runningNumberType, DateTime documentDate, string documentSerial)
        {
            var current = ReadTicketNumber(context, company.Id, GetTicketDocumentType(documentType), runningNumberType, documentDate);
            return (int)(documentSerial == FormatSerial(GetPrefix(company, documentType), runningNumberType, documentDate, current)
                ? company.GetRecentDocumentSerialTicket(context, documentType, runningNumberType, documentDate)
                : current);
        }

        /// <summary>
        /// Releases the number of a deleted entry: the counter goes down by one when it still
        /// stands at documentSerialNoPrefix, the number part of the entry's serial (or whenever no
        /// number is given). Returns the counter.
        /// </summary>
        public static long GetRecentDocumentSerialTicket(this Company company, InvoicingEntities context, DocumentTypes documentType, RunningNumberType runningNumberType, DateTime documentDate, long? documentSerialNoPrefix = null)
        {
            var ticketType = GetTicketDocumentType(documentType);
            var current = ReadTicketNumber(context, company.Id, ticketType, runningNumberType, documentDate);
            if (current > 0 && (!documentSerialNoPrefix.HasValue || documentSerialNoPrefix == GetSerialNumber(FormatSerial(string.Empty, runningNumberType, documentDate, current))))
            {
                context.Database.ExecuteSqlCommand(
                    "UPDATE DocumentSerialTicket SET RunningNumber = RunningNumber - 1" + TicketFilter,
                    TicketParameters(company.Id, ticketType, runningNumberType, documentDate));
                current = current - 1;
            }
            return current;
        }

        /// <summary>
        /// The number part of a serial: its last digits, the period and running number that follow
        /// the prefix (2026030002 of JV2026030002); null when it ends in none.
        /// </summary>
        public static long? GetSerialNumber(string serial)
        {
            long number;
            var digits = new string((serial ?? string.Empty).Reverse().TakeWhile(char.IsDigit).Reverse().ToArray());
            return long.TryParse(digits, out number) ? number : (long?)null;
        }

        /// <summary>
        /// Makes the next document of the period containing date take the number given.
        /// </summary>
        public static void SetDocumentSerialTicket(this Company company, InvoicingEntities context, DocumentTypes documentType, DateTime date, long number)
        {
            var ticketType = GetTicketDocumentType(documentType);
            var runningNumberType = company.CompanyPreferences.RunningNumberType;
            var last = number - 1;
            var parameters = TicketParameters(company.Id, ticketType, runningNumberType, date).ToList();
            parameters.Add(new SQLiteParameter("@runningNumber", last));
            var updated = context.Database.ExecuteSqlCommand(
                "UPDATE DocumentSerialTicket SET RunningNumber = @runningNumber" + TicketFilter,
                parameters.ToArray());
            if (updated == 0)
            {
                InsertTicket(context, company.Id, ticketType, runningNumberType, date, last);
            }
        }

        public static void SetDocumentSerialToRedis(this Company company, DocumentTypes documentType, DateTime documentDate, RunningNumberType runningNumberType, long number)
        {
            RedisService.Connect().StringSet(GetRedisKey(company.Id, documentType, runningNumberType, documentDate), number);
        }

        /// <summary>
        /// The number kept in Redis, or 0 when there is none.
        /// </summary>
        public static long GetDocumentSerialFromRedis(this Company company, DocumentTypes documentType, DateTime documentDate, RunningNumberType runningNumberType)
        {
            var value = RedisService.Connect().StringGet(GetRedisKey(company.Id, documentType, runningNumberType, documentDate));
            return value.HasValue ? (long)value : 0;
        }

        /// <summary>
        /// The year and month a running number type counts in: a monthly type both, a yearly
        /// type the year only, any other type neither.
        /// </summary>
        internal static void GetRunningPeriod(RunningNumberType runningNumberType, DateTime date, out int? year, out int? month)
        {
            switch (runningNumberType)
            {
                case RunningNumberType.DEFAULT:
                case RunningNumberType.MonthlyAndGlobal:
                case RunningNumberType.YearMonth:
                case RunningNumberType.Document:
                    year = date.Year;
                    month = date.Month;
                    break;
                case RunningNumberType.yyyyForever:
                case RunningNumberType.YearlyAndGlobal:
                case RunningNumberType.Year:
                    year = date.Year;
                    month = null;
                    break;
                default:
                    year = null;
                    month = null;
                    break;
            }
        }

        internal static object[] TicketParameters(long companyId, DocumentTypes documentType, RunningNumberType runningNumberType, DateTime date)
        {
            int? year;
            int? month;
            GetRunningPeriod(runningNumberType, date, out year, out month);
            return new object[]
            {
                new SQLiteParameter("@companyId", companyId),
                new SQLiteParameter("@documentType", (int)documentType),
                new SQLiteParameter("@runningNumberType", (int)runningNumberType),
                new SQLiteParameter("@year", year.HasValue ? (object)year.Value : DBNull.Value),
                new SQLiteParameter("@month", month.HasValue ? (object)month.Value : DBNull.Value)
            };
        }

        internal static long ReadTicketNumber(InvoicingEntities context, long companyId, DocumentTypes documentType, RunningNumberType runningNumberType, DateTime date)
        {
            return context.Database.SqlQuery<long>(
                "SELECT RunningNumber FROM DocumentSerialTicket" + TicketFilter,
                TicketParameters(companyId, documentType, runningNumberType, date)).FirstOrDefault();
        }

        internal static void InsertTicket(InvoicingEntities context, long companyId, DocumentTypes documentType, RunningNumberType runningNumberType, DateTime date, long runningNumber)
        {
            var parameters = TicketParameters(companyId, documentType, runningNumberType, date).ToList();
            parameters.Add(new SQLiteParameter("@runningNumber", runningNumber));
            context.Database.ExecuteSqlCommand(
                "INSERT INTO DocumentSerialTicket (CompanyId, DocumentType, RunningNumberType, RunningNumberYear, RunningNumberMonth, RunningNumber)" +
                " VALUES (@companyId, @documentType, @runningNumberType, @year, @month, @runningNumber)",
                parameters.ToArray());
        }

        /// <summary>
        /// Expenses keep their tickets under EXP, the type the expense migration writes them with.
        /// </summary>
        private static DocumentTypes GetTicketDocumentType(DocumentTypes documentType)
        {
            switch (documentType)
            {
                case DocumentTypes.Expense:
                    return DocumentTypes.EXP;
                default:
                    return documentType;
            }
        }

        private static string FormatSerial(string prefix, RunningNumberType runningNumberType, DateTime date, long number)
        {
            int? year;
            int? month;
            GetRunningPeriod(runningNumberType, date, out year, out month);
            var period = string.Empty;
            if (year.HasValue)
            {
                period = year.Value.ToString("0000");
            }
            if (month.HasValue)
            {
                period = period + month.Value.ToString("00");
            }
            var digits = month.HasValue ? number.ToString("0000") : number.ToString("000000");
            return prefix + period + digits;
        }

        private static string GetPrefix(Company company, DocumentTypes documentType)
        {
            var preferences = company.CompanyPreferences;
            string prefix = null;
            switch (documentType)
            {
                case DocumentTypes.Quotation:
                    prefix = preferences.QuotationPrefix;
                    break;
                case DocumentTypes.BillingNote:
                    prefix = preferences.BillingNotePrefix;
                    break;
                case DocumentTypes.Invoice:
                    prefix = preferences.InvoicePrefix;
                    break;
                case DocumentTypes.CashInvoice:
                    prefix = preferences.CashInvoicePrefix;
                    break;
                case DocumentTypes.Receipt:
                    prefix = preferences.ReceiptPrefix;
                    break;
                case DocumentTypes.PurchaseOrder:
                    prefix = preferences.PurchaseOrderPrefix;
                    break;
                case DocumentTypes.Purchase:
                    prefix = preferences.PurchasePrefix;
                    break;
                case DocumentTypes.CreditNote:
                    prefix = preferences.CreditNotePrefix;
                    break;
                case DocumentTypes.DebitNote:
                    prefix = preferences.DebitNotePrefix;
                    break;
                case DocumentTypes.ReceivableInvoice:
                    prefix = preferences.ReceivableInvoicePrefix;
                    break;
                case DocumentTypes.Expense:
                case DocumentTypes.EXP:
                    prefix = preferences.ExpensePrefix;
                    break;
                case DocumentTypes.WithholdingTax:
                    prefix = preferences.WithHoldingTaxPrefix;
                    break;
            }
            return string.IsNullOrEmpty(prefix) ? documentType.GetDocumentSerialConfigIntial() : prefix;
        }

        private static string GetRedisKey(long companyId, DocumentTypes documentType, RunningNumberType runningNumberType, DateTime date)
        {
            int? year;
            int? month;
            GetRunningPeriod(runningNumberType, date, out year, out month);
            return string.Format("DocumentSerial:{0}:{1}:{2}:{3}:{4}", companyId, (int)GetTicketDocumentType(documentType), (int)runningNumberType, year, month);
        }
    }
}
