/*
 * Prices each product line with its own discount and its own VAT rate, splits the document into
 * vatable and exempt amounts, and builds the summary from those running totals.
 * CalculateProductItems must run before CalculateSummary. It accumulates the undiscounted total,
 * the discounts, the VAT and the vatable and non-vatable bases in fields that the summary reads.
 * Both methods dereference _document and _mongoDocument, so they need the four-argument
 * constructor. A positive VAT total marks the summary as VAT-bearing. For documents not being
 * recalculated, or stored as version 2, _calculatedSummary replaces most figures with stored
 * values.
 */
using System;
using System.Collections.Generic;
using Core;
using Dallanix.Data;
using Dallanix.Data.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using Dallanix.Data.Models.Mongo;
using Dallanix.Data.Models;

namespace Dallanix.Logic.Services
{
    public class DocumentInlineVATCalculatorService : IDocumentCalculatorService
    {
        private decimal _docTotal;
        private decimal _docGrandTotal;
        /// <summary>
        /// Sum of the unrounded VAT of every line.
        /// </summary>
        private decimal _totalVat;
        /// <summary>
        /// Discounted totals of lines that carry no VAT because their rate is zero or less.
        /// </summary>
        private decimal _totalNonVatable;
        /// <summary>
        /// Discounted bases of lines with VAT: net of VAT for inclusive prices, and the whole line
        /// total for exclusive ones.
        /// </summary>
        private decimal _totalVatable;
        private decimal _discountTotal;
        private bool _vatInclusive, _isVatCompany;
        private IDocument _document;
        private IMongoDocument _mongoDocument;
        /// <summary>
        /// Every CalculateProductItems call appends to this one list and returns it.
        /// </summary>
        private List<DocumentProducItemSummary> _documentProducItemSummaries = new List<DocumentProducItemSummary>();

        public DocumentInlineVATCalculatorService(bool vatInclusive)
        {
            _vatInclusive = vatInclusive;
        }

        public DocumentInlineVATCalculatorService(bool vatInclusive, bool isVatCompany, IDocument document, IMongoDocument mongoDocument)
        {
            _vatInclusive = vatInclusive;
            _document = document;
            _mongoDocument = mongoDocument;
            _isVatCompany = isVatCompany;
        }

        public List<DocumentProducItemSummary> CalculateProductItems(List<ProductItem> productItems)
        {
            foreach (var p in productItems)
            {
                var item = new DocumentProducItemSummary(p);

                // Gross line total: for example, 4 at 25 gives 100. The unrounded copy taken next
                // feeds _docTotal.
                decimal itemTtotal = Convert.ToDecimal(p.Quantity) * Convert.ToDecimal(p.PricePerUnit);
                var itemTtotalWithoutDiscount = itemTtotal;

                // Version 2 documents round the gross and the discount to two places before using
                // them.
                if (_mongoDocument.Version == 2)
                {
                    itemTtotal = itemTtotal.ToRounding(2);
                }

                decimal itemDiscountValue;
                if (p.ProductDiscountTypes == ProductDiscountTypes.Percentage)
                {
                    decimal itemDiscount = p.DiscountPerItem;
                    // A percentage discount is taken from the gross: 10 percent of 100 is 10,
                    // leaving 90.
                    itemDiscountValue = Convert.ToDecimal(itemDiscount.ToString()) * itemTtotal / 100;
                    if (_mongoDocument.Version == 2)
                    {
                        itemDiscountValue = itemDiscountValue.ToRounding(2);
                    }
                    itemTtotal = itemTtotal - itemDiscountValue;

                    _discountTotal += itemDiscountValue;

                }
                else if (p.ProductDiscountTypes == ProductDiscountTypes.Amount)
                {
                    // A fixed amount comes off the whole line, not off each unit.
                    decimal itemDiscountAmount = p.DiscountPerItemValue;
                    decimal itemDiscountAmountValue = decimal.Parse(itemDiscountAmount.ToString());
                    if (_mongoDocument.Version == 2)
                    {
                        itemDiscountAmountValue = itemDiscountAmountValue.ToRounding(2);
                    }
                    itemTtotal = itemTtotal - itemDiscountAmountValue;

                    _discountTotal += itemDiscountAmountValue;
                }

                if (_vatInclusive)
                {
                    // Each item uses its own rate; a rate of 0 or less means no VAT, and the line
                    // counts as non-vatable. At rate 7, an inclusive line of 107 holds 7 VAT and
                    // adds 100 to _totalVatable.
                    var totalVat = p.VatRate > 0 ? (itemTtotal * p.VatRate) / (100 + p.VatRate) : 0;
                    _totalVat += totalVat;
                    if (totalVat != 0)
                    {
                        _totalVatable += itemTtotal - totalVat;
                        // The item's net total uses VAT rounded to two places, while _totalVatable
                        // above used the unrounded VAT.
                        item.TotalWithOutVat = itemTtotal - totalVat.ToRounding(2);
                        item.TotalWithVat = itemTtotal;
                    }
                    else
                    {
                        item.TotalWithOutVat = item.TotalWithVat = itemTtotal;
                        _totalNonVatable += itemTtotal;
                    }
                    // VAT companies get the net unit price and others the gross price; a zero
                    // quantity gives 0.
                    if (p.Quantity != 0)
                    {
                        item.PricePerUnit = _isVatCompany ? item.TotalWithOutVat / p.Quantity : item.TotalWithVat / p.Quantity;
                    }
                    else
                    {
                        item.PricePerUnit = 0;
                    }
                }
                else
                {
                    // Exclusive VAT is added on top, so 100 at rate 7 gives 7, and the whole line
                    // total counts as vatable.
                    var totalVat = p.VatRate > 0 ? (itemTtotal * p.VatRate) / 100 : 0;
                    _totalVat += totalVat;
                    if (totalVat != 0)
                    {
                        _totalVatable += itemTtotal;
                    }
                    else
                    {
                        _totalNonVatable += itemTtotal;
                    }
                    if (p.Quantity != 0)
                    {
                        item.PricePerUnit = itemTtotal / p.Quantity;
                    }
                    else
                    {
                        item.PricePerUnit = 0;
                    }

                    item.TotalWithOutVat = itemTtotal;
                    // TotalWithVat adds VAT rounded to two places, while _totalVat keeps the
                    // unrounded amount.
                    item.TotalWithVat = itemTtotal + totalVat.ToRounding(2);

                    // Non-VAT companies get a VAT-inclusive unit price, but only for lines that
                    // carry a VAT rate.
                    if (!_isVatCompany && p.VatRate > 0)
                    {
                        if (p.Quantity != 0)
                        {
                            item.PricePerUnit = item.TotalWithVat / p.Quantity;
                        }
                        else
                        {
                            item.PricePerUnit = 0;
                        }
                    }
                }

                // The unit price keeps eight decimals and the per-unit discount keeps four, and
                // both round midpoints away from zero.
                item.PricePerUnit = Math.Round(item.PricePerUnit, 8, MidpointRounding.AwayFromZero);
                item.DiscountPerUnit = Math.Round(item.DiscountPerUnit, 4, MidpointRounding.AwayFromZero);

                // Only recalculated documents that are not version 2 have p.Total replaced by the
                // discounted line total; the N2 text is refreshed in every case.
                if (_mongoDocument.Version != 2 && _document.IsReCalculate)
                {
                    p.Total = itemTtotal;
                }

                p.TotalString = p.Total.ToString("N2");

                _docTotal += itemTtotalWithoutDiscount;

                _documentProducItemSummaries.Add(item);
            }

            return _documentProducItemSummaries;
        }

        /// <summary>
        /// VAT starts as the sum of per-line VAT collected by CalculateProductItems.
        /// </summary>
        public DocumentSummary CalculateSummary(DocumentSummary summary)
        {
            decimal docVatRateValue = _totalVat;
            decimal discount = _discountTotal;
            decimal exVatValue = 0;
            decimal whtValue = 0;
            decimal grand = 0;

            var mongoDocument = _mongoDocument as MongoDocument;
            if (mongoDocument != null)
            {
                // A null method counts as Full; any method at or below Full means no partial
                // payment.
                summary.PartialPaymentValue = (mongoDocument.PartialPaymentMethod ?? PartialPaymentMethod.Full) <= PartialPaymentMethod.Full ? 0 : mongoDocument.PartialAmount ?? 0;

                if ((mongoDocument.DepositDocumentType ?? DepositDocumentType.None) == DepositDocumentType.Partial)
                {
                    summary.DepositAmount = mongoDocument.DepositAmount ?? 0;
                    summary.TotalAfterDeposit = mongoDocument.TotalAfterDeposit ?? 0;
                    summary.DepositDocumentSerial = mongoDocument.DepositDocumentSerial;
                }
                else if ((mongoDocument.DepositDocumentType ?? DepositDocumentType.None) == DepositDocumentType.Full)
                {
                    summary.RemainingPaymentAmount = (decimal)mongoDocument.RemainingPaymentAmount;
                }
            }
            else
            {
                summary.PartialPaymentValue = 0;
            }


            var subTotal = _docTotal - discount;
            // A partial payment swaps in the document's stored exempt, vatable and inline VAT
            // amounts, and the partial amount becomes the base.
            if (summary.PartialPaymentValue > 0)
            {
                _totalNonVatable = _document.ExemptAmount;
                _totalVatable = _document.VatableAmount;
                docVatRateValue = _document.InlineVatValue;
            }
            var totalBeforeVat = _docGrandTotal = (summary.PartialPaymentValue > 0) ? summary.PartialPaymentValue : subTotal;

            // Base minus VAT, whatever the mode; withholding uses it only for inclusive prices.
            // For example, inclusive 107 with 7 VAT gives 100.
            exVatValue = totalBeforeVat - docVatRateValue;

            // Inclusive VAT is already inside the base, while exclusive VAT is added: 100 plus 7
            // gives 107.
            if (_vatInclusive)
            {
                _docGrandTotal = totalBeforeVat;
            }
            else
            {
                _docGrandTotal = totalBeforeVat + docVatRateValue;
            }

            grand = Math.Round(_docGrandTotal, 2, MidpointRounding.AwayFromZero);

            // The rounded withholding comes off the payment only; GrandTotal keeps the full
            // amount.
            if (summary.IsWithholding)
            {
                whtValue = WithHeldValue(summary.WithHeld, totalBeforeVat, exVatValue);
                grand -= Math.Round(whtValue, 2, MidpointRounding.AwayFromZero);
            }

            decimal correct = 0;
            decimal diff = 0;
            // A credit note subtracts the subtotal from the referenced total and a debit note adds
            // it: reference 500 and subtotal 50 give 450 or 550, a difference of 50. Other
            // documents leave correct at 0.
            if (_document is CreditNote)
            {
                correct = summary.ReferenceDocumentTotal - subTotal;
            }
            else if (_document is DebitNote)
            {
                correct = summary.ReferenceDocumentTotal + subTotal;
            }
            diff = Math.Abs(summary.ReferenceDocumentTotal - correct);
            // A non-MongoDocument carries no deduction.
            summary.DeductionAmount = mongoDocument?.DeductionAmount ?? 0;
            summary.DocumentDeductionType = mongoDocument?.DocumentDeductionType ?? DeductionType.None;
            summary.CorrectValueTotal = correct;
            summary.FinanceDifference = diff;

            summary.Total = _docTotal;
            summary.NonVatableValue = _totalNonVatable;
            summary.VatableValue = _totalVatable;
            summary.Discount = discount;
            summary.DiscountValue = subTotal;
            summary.VatRateValue = docVatRateValue;
            summary.ExcludingVatValue = exVatValue;
            summary.GrandTotal = _docGrandTotal;
            summary.WithHeldValue = whtValue;

            // A deduction applies only when a type is set and the amount is positive.
            if (summary.DocumentDeductionType > DeductionType.None && summary.DeductionAmount > 0)
            {
                grand = grand - summary.DeductionAmount;
            }

            summary.PaymentValue = grand;

            // Any VAT marks the summary as VAT-bearing and takes the rate from Constants.VATRate,
            // not from the item rates.
            if (docVatRateValue > 0)
            {
                summary.IsVat = true;
                summary.VATRate = Constants.VATRate;
            }

            // When the document is not being recalculated, or is version 2, the stored document
            // values override the computed ones.
            if (_document.IsReCalculate == false || _mongoDocument.Version == 2)
            {
                summary = _calculatedSummary(summary);
            }

            return summary;
        }

        /// <summary>
        /// Withholding is a percentage of the ex-VAT value when prices are inclusive, or of the
        /// pre-VAT base otherwise: 3 percent of 1000 is 30.
        /// </summary>
        private decimal WithHeldValue(decimal withHeld, decimal discountValue, decimal excludingVatValue)
        {
            if (_vatInclusive)
            {
                return excludingVatValue * Convert.ToDecimal(withHeld) / 100;
            }
            else
            {
                return discountValue * Convert.ToDecimal(withHeld) / 100;
            }
        }

        /// <summary>
        /// Overwrites the computed figures with stored ones: exempt and vatable amounts come from
        /// _mongoDocument, and the rest from _document. Withholding and deduction fields already
        /// set are kept. PaymentValue becomes the grand total minus the rounded withholding, minus
        /// the deduction whenever a type is set.
        /// </summary>
        private DocumentSummary _calculatedSummary(DocumentSummary summary)
        {
            decimal correct = 0;
            decimal diff = 0;
            if (_document is CreditNote)
            {
                correct = summary.ReferenceDocumentTotal - _document.TotalAfterDiscount;
            }
            else if (_document is DebitNote)
            {
                correct = summary.ReferenceDocumentTotal + (_document.TotalAfterDiscount);
            }
            diff = Math.Abs(summary.ReferenceDocumentTotal - correct);

            summary.CorrectValueTotal = correct;
            summary.FinanceDifference = diff;

            summary.Total = _document.SubTotal;
            summary.NonVatableValue = _mongoDocument.ExemptAmount;
            summary.VatableValue = _mongoDocument.VatableAmount;
            summary.Discount = _document.InlineDiscountValue;
            summary.DiscountValue = _document.TotalAfterDiscount;
            summary.VatRateValue = _document.VatAmount.HasValue ? _document.VatAmount.Value : 0;
            summary.ExcludingVatValue = _document.IsVatInclusive ? _document.VatableAmount : 0;
            summary.GrandTotal = _document.Value;

            summary.PaymentValue = summary.GrandTotal - Math.Round(summary.WithHeldValue, 2, MidpointRounding.AwayFromZero);
            if (summary.DocumentDeductionType > DeductionType.None)
            {
                summary.PaymentValue = summary.PaymentValue - summary.DeductionAmount;
            }

            return summary;
        }
    }
}
