/*
 * Adds up product item lines into document totals and builds a document summary from them.
 * CalculateProductItems fills the running total fields, and CalculateSummary later copies those
 * fields, so the items must go in first. Billing note lines count negatively. Unless the document
 * is a recalculation whose stored version is not 2, _calculatedSummary then replaces most figures
 * with values read from the document itself.
 */
using System;
using System.Collections.Generic;
using Dallanix.Data;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using Dallanix.Data.Mongo;

namespace Dallanix.Logic.Services
{
    public class BatchDocumentCalculatorService : IDocumentCalculatorService
    {
        /// <summary>
        /// These running totals are shared by CalculateProductItems and CalculateSummary. They
        /// start at zero and are never reset, so they cover every item passed to this instance.
        /// </summary>
        private decimal _docGrandTotal;
        private decimal _docVatTotal;
        private decimal _discountTotal;
        private decimal _docVatableTotal;
        private decimal _docNonVatableTotal;
        private decimal _docTotal;
        private IDocument _document;
        private IMongoDocument _mongoDocument;
        private List<DocumentProducItemSummary> _documentProducItemSummaries;
        private int _vatRate;
        public BatchDocumentCalculatorService(IDocument document, IMongoDocument mongoDocument)
        {
            _mongoDocument = mongoDocument;
            _document = document;
            _documentProducItemSummaries = new List<DocumentProducItemSummary>();

            // The VATRate setting must hold an integer, since int.Parse throws on anything else
            // and construction then fails.
            _vatRate = int.Parse(Core.Util.ConfigurationManager.GetAppSetting("VATRate").ToString());
        }

        /// <summary>
        /// The returned list is the instance's own list and keeps growing across calls, so a second
        /// call returns the earlier summaries too and adds to the same totals. Each nullable amount
        /// read here must have a value, because .Value throws on null.
        /// </summary>
        public List<DocumentProducItemSummary> CalculateProductItems(List<ProductItem> productItems)
        {
            DocumentProducItemSummary summary;
            foreach (var item in productItems)
            {
                if (item.DocumentType == DocumentTypes.BillingNote)
                {
                    summary = new DocumentProducItemSummary(item);

                    // The grand total takes the partial amount only when the document pays by
                    // partial amount. The line summary below still uses the full grand total.
                    _docGrandTotal -= _document.PartialPaymentMethod == PartialPaymentMethod.PartialAmount ? item.PartialAmount.Value.ToRounding(2)  : item.DocumentGrandTotal.Value.ToRounding(2);
                    _docVatTotal -= item.DocumentVat.Value.ToRounding(2);
                    _docNonVatableTotal -= item.DocumentExemptAmount.Value.ToRounding(2);
                    _docVatableTotal -= item.DocumentVatableAmount.Value.ToRounding(2);
                    _docTotal -= item.DocumentTotalWithoutVat.Value.ToRounding(2);

                    // Here the line amounts are subtracted from whatever the summary constructor
                    // set, whereas the other branch assigns them.
                    summary.TotalWithOutVat -= item.DocumentTotalWithoutVat.Value.ToRounding(2);
                    summary.TotalWithVat -= item.DocumentGrandTotal.Value.ToRounding(2);
                }
                else
                {
                    summary = new DocumentProducItemSummary(item);

                    _docGrandTotal += _document.PartialPaymentMethod == PartialPaymentMethod.PartialAmount ? item.PartialAmount.Value.ToRounding(2) : item.DocumentGrandTotal.Value.ToRounding(2);
                    _docVatTotal += item.DocumentVat.Value.ToRounding(2);
                    _docNonVatableTotal += item.DocumentExemptAmount.Value.ToRounding(2);
                    _docVatableTotal += item.DocumentVatableAmount.Value.ToRounding(2);
                    _docTotal += item.DocumentTotalWithoutVat.Value.ToRounding(2);

                    summary.TotalWithOutVat = item.DocumentTotalWithoutVat.Value.ToRounding(2);
                    summary.TotalWithVat = item.DocumentGrandTotal.Value.ToRounding(2);
                }

                _documentProducItemSummaries.Add(summary);
            }

            return _documentProducItemSummaries;
        }

        public DocumentSummary CalculateSummary(DocumentSummary summary)
        {
            // The stored document must be a MongoDocument; otherwise the as-cast gives null and
            // the next line throws.
            var mongoDocument = _mongoDocument as MongoDocument;
            summary.DeductionAmount = mongoDocument.DeductionAmount.HasValue ? mongoDocument.DeductionAmount.Value : 0;
            summary.DocumentDeductionType = mongoDocument.DocumentDeductionType.HasValue ? mongoDocument.DocumentDeductionType.Value : DeductionType.None;
            summary.VATRate = _vatRate;
            summary.Total = _docTotal;
            summary.NonVatableValue = _docNonVatableTotal;
            summary.VatableValue = _docVatableTotal;
            summary.VatRateValue = _docVatTotal;
            summary.GrandTotal = _docGrandTotal;
            // Payment starts at the grand total and is reduced only when a deduction type above
            // None is set. For example, a grand total of 1070 with a deduction of 30 gives a
            // payment of 1040.
            summary.PaymentValue = summary.GrandTotal;

            if (summary.DocumentDeductionType > DeductionType.None)
            {
                summary.PaymentValue = summary.PaymentValue - summary.DeductionAmount;
            }

            // The deduction fields are set above first because _calculatedSummary reuses them when
            // it recomputes the payment.
            if (!_document.IsReCalculate || _mongoDocument.Version == 2)
            {
                summary = _calculatedSummary(summary);
            }

            return summary;
        }

        /// <summary>
        /// Returns the given percentage of the amount excluding VAT; for example, 1000 at 3 gives
        /// 30.
        /// </summary>
        private decimal WithHeldValue(decimal withHeld, decimal excludingVatValue)
        {
            return Convert.ToDecimal(excludingVatValue) * Convert.ToDecimal(withHeld) / 100;
        }

        /// <summary>
        /// Credit notes subtract the sub total from the reference total and debit notes add it, so
        /// for these the finance difference is the absolute sub total. For any other document the
        /// corrected total stays 0 and the difference is the absolute reference total. Example: a
        /// reference total of 1000 with a credit note sub total of 200 gives 800 and 200.
        /// </summary>
        DocumentSummary _calculatedSummary(DocumentSummary summary)
        {
            decimal correctValueTotal = 0;
            decimal financeDifference = 0;

            if (_document is CreditNote)
            {
                correctValueTotal = summary.ReferenceDocumentTotal - _document.SubTotal;
            }
            else if (_document is DebitNote)
            {
                correctValueTotal = summary.ReferenceDocumentTotal + _document.SubTotal;
            }

            financeDifference = Math.Abs(summary.ReferenceDocumentTotal - correctValueTotal);

            summary.CorrectValueTotal = correctValueTotal;
            summary.FinanceDifference = financeDifference;

            summary.Total = _document.SubTotal;
            summary.Discount = _mongoDocument.Discount;
            summary.DiscountValue = _document.TotalAfterDiscount;
            summary.VatRateValue = _document.VatAmount.HasValue ? _document.VatAmount.Value : 0;
            // The excluding-VAT value is filled only for VAT-inclusive documents.
            summary.ExcludingVatValue = _document.IsVatInclusive ? _document.VatableAmount : 0;
            summary.GrandTotal = _document.Value;
            // The grand total and payment are replaced by the document value, and then the same
            // deduction rule as in CalculateSummary applies.
            summary.PaymentValue = summary.GrandTotal;

            if (summary.DocumentDeductionType > DeductionType.None)
            {
                summary.PaymentValue = summary.PaymentValue - summary.DeductionAmount;
            }

            return summary;
        }
    }
}
