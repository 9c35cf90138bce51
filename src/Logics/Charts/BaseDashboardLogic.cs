/*
 * Gives dashboard chart logic a shared base. The constructor stores the current profile, one data
 * handler per document type, a document reference service and a Mongo handler in protected fields
 * for subclasses to query. GetMonths builds month picker items, and GetPeriod turns a FilterChart
 * choice into the start and end dates a chart covers, read from the local clock at each call.
 */
using Dallanix.Data;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Core;
using Dallanix.Data.Extensions;
using Dallanix.Data.Interfaces.MongoDocument;
using Dallanix.Data.Models;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Interfaces;

namespace Dallanix.Logic.Logics.Charts
{
    /// <summary>
    /// Logic responsible for the BaseDashboard.
    /// </summary>
    public abstract class BaseDashboardLogic
    {
        #region Protected Fields

        /// <summary>
        /// Set once by the constructor and never reassigned here; subclasses read these to load
        /// each kind of document.
        /// </summary>
        protected ICurrentProfile _currentProfile;
        protected IDataHandler<Quotation> _quotationHandler;
        protected IDataHandler<BillingNote> _billingNoteHandler;
        protected IDataHandler<Invoice> _invoiceHandler;
        protected IDataHandler<Receipt> _receiptHandler;
        protected IDataHandler<CashInvoice> _cashInvoiceHandler;
        protected IDataHandler<PurchaseOrder> _purchaseOrderHandler;
        protected IDataHandler<Purchase> _purchaseHandler;
        protected IDataHandler<CreditNote> _creditNoteHandler;
        protected IDataHandler<DebitNote> _debitNoteHandler;
        protected IDataHandler<WithholdingTax> _withholdingTaxHandler;
        protected IDataHandler<ExpenseList> _expenseHandler;
        protected IDataHandler<PayrollDetail> _payrollDetailHandler;
        protected IDataHandler<DocumentReference> _documentReferenceHandler;
        protected IMongoDataHandler<MongoDocument, Core.Interface.IMongoDBContext> _mongoHandler;
        protected IDocumentReferenceService _documentReferenceService;
        #endregion

        #region Constructors

        /// <summary>
        /// Each argument is copied into its field with no null check, so a missing handler only
        /// shows up when a subclass uses it. The parameter order differs from the field order (the
        /// document reference handler comes second), so match by name when adding one.
        /// </summary>
        public BaseDashboardLogic(ICurrentProfile currentProfile,
            IDataHandler<DocumentReference> documentReferenceHandler,
            IDataHandler<Quotation> quotationHandler,
            IDataHandler<BillingNote> billingNoteHandler,
            IDataHandler<Invoice> invoiceHandler,
            IDataHandler<Receipt> receiptHandler,
            IDataHandler<CashInvoice> cashInvoiceHandler,
            IDataHandler<PurchaseOrder> purchaseOrderHandler,
            IDataHandler<Purchase> purchaseHandler,
            IDataHandler<CreditNote> creditNoteHandler,
            IDataHandler<DebitNote> debitNoteHandler,
            IDataHandler<WithholdingTax> withholdingTaxHandler,
            IDataHandler<ExpenseList> expenseHandler,
            IDataHandler<PayrollDetail> payrollDetailHandler,
            IDocumentReferenceService documentReferenceService,
            IMongoDataHandler<MongoDocument, Core.Interface.IMongoDBContext> mongoHandler)
        {
            _currentProfile = currentProfile;
            _documentReferenceHandler = documentReferenceHandler;
            _quotationHandler = quotationHandler;
            _billingNoteHandler = billingNoteHandler;
            _invoiceHandler = invoiceHandler;
            _receiptHandler = receiptHandler;
            _cashInvoiceHandler = cashInvoiceHandler;
            _purchaseOrderHandler = purchaseOrderHandler;
            _purchaseHandler = purchaseHandler;
            _creditNoteHandler = creditNoteHandler;
            _debitNoteHandler = debitNoteHandler;
            _withholdingTaxHandler = withholdingTaxHandler;
            _expenseHandler = expenseHandler;
            _payrollDetailHandler = payrollDetailHandler;
            _documentReferenceService = documentReferenceService;
            _mongoHandler = mongoHandler;
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Gets a list of months.
        /// </summary>
        /// <returns>A collection of months.</returns>
        protected List<ListItem> GetMonths()
        {
            // Month numbers come from the position in MonthNames, so January is "1". The invariant
            // array holds 13 entries and the last is an empty string, so only the first 12 are
            // used. Display text is looked up in the shared resources
            // using the English month name as the key.
            return DateTimeFormatInfo.InvariantInfo.MonthNames.Take(12).Select((monthName, index) => new ListItem()
            {
                Value = (index + 1).ToString(),
                Text = Core.Resources.LblCommon.ResourceManager.GetString(monthName)
            }).ToList();
        }

        /// <summary>
        /// Gets the date period.
        /// </summary>
        /// <param name="filterChart">Period to filter in chart.</param>
        /// <returns>The period for calculate.</returns>
        protected Tuple<DateTime, DateTime> GetPeriod(FilterChart filterChart)
        {
            var monthFilter = 0;
            DateTime endPeriod;
            DateTime startPeriod;

            // ThisYear is the only case that spans the whole calendar year, including months that
            // have not come yet.
            if (filterChart == FilterChart.ThisYear)
            {
                endPeriod = new DateTime(DateTime.Now.Year, 12, 31).Date;
                startPeriod = new DateTime(DateTime.Now.Year, 1, 1).Date;
            }
            else
            {
                // Each day count maps to a number of whole calendar months. A value not listed
                // here leaves monthFilter at 0.
                switch (filterChart)
                {
                    case FilterChart.ThirtyDay:
                        monthFilter = 1;
                        break;
                    case FilterChart.SixtyDay:
                        monthFilter = 2;
                        break;
                    case FilterChart.NinetyDay:
                        monthFilter = 3;
                        break;
                    case FilterChart.OneHundredEightyDay:
                        monthFilter = 6;
                        break;
                    case FilterChart.ThreeHundredSixtyFiveDay:
                        monthFilter = 12;
                        break;
                }

                // The range always ends on the final day of the current month, reckoned from
                // DateTime.Now, so results follow the machine's local date rather than UTC.
                endPeriod = DateTime.Now.Date.LastDayOfMonth();

                // Stepping back monthFilter months and then taking that month's last day evens out
                // AddMonths clamping (a 31st moved into a shorter month lands on that month's last
                // day) before one day is added. Taking the extensions at their names, with today
                // in May, NinetyDay gives an end of May 31, steps back to the last day of
                // February, and adds one day, so the start is March 1 and the range covers March,
                // April and May. With monthFilter at 0 the start falls on the day after the end.
                startPeriod = monthFilter == 1 ? endPeriod.FirstDayOfMonth() : endPeriod.AddMonths(-monthFilter).LastDayOfMonth().AddDays(1);
            }

            return new Tuple<DateTime, DateTime>(startPeriod, endPeriod);
        }
        #endregion

    }
}
