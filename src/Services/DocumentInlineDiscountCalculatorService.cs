/*
 * Prices each product line with its own percentage or fixed-amount discount and one VAT rate read
 * from configuration, then builds the document summary from running totals. CalculateProductItems
 * must run before CalculateSummary. It adds each line's undiscounted total to _docTotal and each
 * discount to _discountTotal, and the summary derives subtotal, VAT, withholding, deductions and
 * credit or debit note differences from those two fields. Both methods read _document and
 * _mongoDocument, so they need the five-argument constructor. When the document is not being
 * recalculated, or is stored as version 2, _calculatedSummary replaces most summary figures with
 * values stored on the document.
 */
using System;
using System.Collections.Generic;
using Core;
using Core.Util;
using Dallanix.Data;
using Dallanix.Data.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using Dallanix.Data.Models.Mongo;

namespace Dallanix.Logic.Services
{
    public class DocumentInlineDiscountCalculatorService : IDocumentCalculatorService
    {
        /// <summary>
        /// Sum of each line's quantity times unit price before discount, across every
        /// CalculateProductItems call; it becomes the summary's Total.
        /// </summary>
        private decimal _docTotal;
        /// <summary>
        /// Set in CalculateSummary to the pre-VAT base, plus VAT when prices exclude VAT.
        /// </summary>
        private decimal _docGrandTotal;
        /// <summary>
        /// Sum of every line's discount amount; CalculateSummary subtracts it from _docTotal to get
        /// the subtotal.
        /// </summary>
        private decimal _discountTotal;
        private bool _vatInclusive, _isVat, _isVatCompany;
        private IDocument _document;
        private IMongoDocument _mongoDocument;
        private int _vatRate;
        /// <summary>
        /// Each CalculateProductItems call appends to this one list and returns it, so a second
        /// call also returns the earlier lines.
        /// </summary>
        private List<DocumentProducItemSummary> _documentProducItemSummaries = new List<DocumentProducItemSummary>();

        public DocumentInlineDiscountCalculatorService(bool vatInclusive, bool isVat)
        {
            _vatInclusive = vatInclusive;
            _isVat = isVat;
            // The VAT rate is a whole percentage taken from the VATRate app setting; int.Parse
            // throws if the setting is not an integer, such as 7.5.
            _vatRate = int.Parse(ConfigurationManager.GetAppSetting("VATRate").ToString());
        }
        public DocumentInlineDiscountCalculatorService(bool vatInclusive, bool isVat, bool isVatCompany, IDocument document, IMongoDocument mongoDocument)
        {
            _isVatCompany = isVatCompany;
            _vatInclusive = vatInclusive;
            _isVat = isVat;
            _document = document;
            _mongoDocument = mongoDocument;
            _vatRate = int.Parse(ConfigurationManager.GetAppSetting("VATRate").ToString());
        }

        public List<DocumentProducItemSummary> CalculateProductItems(List<ProductItem> productItems)
        {
            foreach (var p in productItems)
            {
                var item = new DocumentProducItemSummary(p);

                // Line gross: for example, quantity 3 at 10 gives 30. The copy taken next is
                // unrounded, and that copy feeds _docTotal even for version 2 documents.
                decimal itemTtotal = Convert.ToDecimal(p.Quantity) * Convert.ToDecimal(p.PricePerUnit);
                var itemTtotalWithoutDiscount = itemTtotal;

                // Version 2 documents round the gross and each discount with ToRounding(2) before
                // using them.
                if (_mongoDocument.Version == 2)
                {
                    itemTtotal = itemTtotal.ToRounding(2);
                }

                decimal itemDiscountValue;
                if (p.ProductDiscountTypes == ProductDiscountTypes.Percentage)
                {
                    decimal itemDiscount = p.DiscountPerItem;
                    // A percentage discount is taken from the gross: 10 percent of 30 is 3,
                    // leaving 27.
                    itemDiscountValue = decimal.Parse(itemDiscount.ToString()) * itemTtotal / 100;
                    if (_mongoDocument.Version == 2)
                    {
                        itemDiscountValue = itemDiscountValue.ToRounding(2);
                    }
                    itemTtotal = itemTtotal - itemDiscountValue;
                    _discountTotal += itemDiscountValue;
                }
                else if (p.ProductDiscountTypes == ProductDiscountTypes.Amount)
                {
                    // An amount discount is a fixed value for the whole line and is not multiplied
                    // by quantity: 5 off 30 leaves 25.
                    decimal itemDiscountAmount = p.DiscountPerItemValue;
                    decimal itemDiscountAmountValue = decimal.Parse(itemDiscountAmount.ToString());
                    if (_mongoDocument.Version == 2)
                    {
                        itemDiscountAmountValue = itemDiscountAmountValue.ToRounding(2);
                    }
                    itemTtotal = itemTtotal - itemDiscountAmountValue;
                    _discountTotal += itemDiscountAmountValue;
                }

                // Inclusive prices already contain VAT, so VAT is extracted. At rate 7, a line of
                // 107 holds 107*7/107 = 7, giving 100 without VAT and 107 with it.
                if (_vatInclusive)
                {
                    var totalVat = (itemTtotal * _vatRate) / (100 + _vatRate);
                    if (totalVat != 0)
                    {
                        item.TotalWithOutVat = itemTtotal - totalVat.ToRounding(2);
                        item.TotalWithVat = itemTtotal;
                    }
                    else
                    {
                        item.TotalWithOutVat = item.TotalWithVat = itemTtotal;
                    }

                    // The unit price is rebuilt from the discounted line. VAT-registered companies
                    // get the net price and others the gross price. A zero quantity yields 0
                    // instead of dividing by zero.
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
                    // For exclusive prices, the unit price starts as the discounted net per unit,
                    // and both totals start equal.
                    if (p.Quantity != 0)
                    {
                        item.PricePerUnit = itemTtotal / p.Quantity;
                    }
                    else
                    {
                        item.PricePerUnit = 0;
                    }

                    item.TotalWithOutVat = itemTtotal;
                    item.TotalWithVat = itemTtotal;

                    // When VAT applies, it is added on top: 100 at rate 7 gives 107 with VAT. Only
                    // non-VAT companies then get a VAT-inclusive unit price.
                    if (_isVat)
                    {
                        var totalVat = (itemTtotal * _vatRate) / 100;
                        item.TotalWithVat += totalVat.ToRounding(2);
                        if (!_isVatCompany)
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
                }

                // The unit price keeps eight decimals and the per-unit discount keeps four, and
                // both round midpoints away from zero.
                item.PricePerUnit = Math.Round(item.PricePerUnit, 8, MidpointRounding.AwayFromZero);
                item.DiscountPerUnit = Math.Round(item.DiscountPerUnit, 4, MidpointRounding.AwayFromZero);

                // The stored line total is replaced with the discounted total only for
                // recalculated documents that are not version 2. In every case, only the N2 text
                // of p.Total is refreshed.
                if (_mongoDocument.Version != 2 && _document.IsReCalculate)
                {
                    p.Total = itemTtotal;
                }

                p.TotalString = p.Total.ToString("N2");

                // _docTotal gets the undiscounted amount; the discount comes off later in
                // CalculateSummary.
                _docTotal += itemTtotalWithoutDiscount;

                _documentProducItemSummaries.Add(item);
            }

            return _documentProducItemSummaries;
        }

        /// <summary>
        /// Fills the given summary from the totals that CalculateProductItems collected and returns
        /// it. Its IsVat, IsWithholding, WithHeld and ReferenceDocumentTotal drive the result.
        /// </summary>
        public DocumentSummary CalculateSummary(DocumentSummary summary)
        {
            decimal docVatRateValue = 0;
            decimal discount = _discountTotal;
            decimal exVatValue = 0;
            decimal whtValue = 0;
            decimal grand = 0;

            var mongoDocument = _mongoDocument as MongoDocument;
            if (mongoDocument != null)
            {
                // A null payment method counts as Full. Any method at or below Full means no
                // partial payment; otherwise PartialAmount is used, and a null amount becomes 0.
                summary.PartialPaymentValue = (mongoDocument.PartialPaymentMethod ?? PartialPaymentMethod.Full) <= PartialPaymentMethod.Full ? 0 : mongoDocument.PartialAmount ?? 0;

                // A partial deposit copies the deposit amount, the total after deposit and the
                // serial. A full deposit copies only the remaining payment amount.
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
            // With a partial payment, the partial amount replaces the subtotal as the base. VAT
            // then comes from the document's stored VatAmount rather than the configured rate.
            var totalBeforeVat = _docGrandTotal = (summary.PartialPaymentValue > 0) ? summary.PartialPaymentValue : subTotal;
            if (summary.PartialPaymentValue > 0)
            {
                docVatRateValue = _document.VatAmount ?? 0;
            }
            else if (summary.IsVat)
            {
                docVatRateValue = VatValue(totalBeforeVat, _vatRate);
            }
            // Exclusive VAT is added to the grand total. Inclusive VAT is already inside it, so
            // the ex-VAT value is the grand total minus VAT. With IsVat false, exVatValue stays 0.
            if (summary.IsVat && !_vatInclusive)
            {
                _docGrandTotal += docVatRateValue;
            }
            else if (summary.IsVat && _vatInclusive)
            {
                exVatValue = _docGrandTotal - docVatRateValue;
            }

            grand = Math.Round(_docGrandTotal, 2, MidpointRounding.AwayFromZero);

            // Withholding is rounded to two places and taken off the payment, not off GrandTotal.
            // For example, an exclusive base of 1000 at rate 7 with 3 percent withholding gives
            // grand 1070 and payment 1040.
            if (summary.IsWithholding)
            {
                whtValue = WithHeldValue(summary.WithHeld, totalBeforeVat, exVatValue);
                grand -= Math.Round(whtValue, 2, MidpointRounding.AwayFromZero);
            }

            decimal correct = 0;
            decimal diff = 0;
            // A credit note reduces the referenced total and a debit note increases it: reference
            // 1000 and subtotal 200 give 800 or 1200, a difference of 200 either way. Other
            // documents leave correct at 0, so the difference equals the reference total.
            if (_document is CreditNote)
            {
                correct = summary.ReferenceDocumentTotal - subTotal;
            }
            else if (_document is DebitNote)
            {
                correct = summary.ReferenceDocumentTotal + subTotal;
            }
            diff = Math.Abs(summary.ReferenceDocumentTotal - correct);
            // A non-MongoDocument has no deduction data, so no deduction applies.
            summary.DeductionAmount = mongoDocument?.DeductionAmount ?? 0;
            summary.DocumentDeductionType = mongoDocument?.DocumentDeductionType ?? DeductionType.None;
            summary.CorrectValueTotal = correct;
            summary.FinanceDifference = diff;

            summary.Total = _docTotal;
            summary.Discount = discount;
            summary.DiscountValue = subTotal;
            summary.VatRateValue = docVatRateValue;
            summary.ExcludingVatValue = exVatValue;
            summary.GrandTotal = _docGrandTotal;
            summary.WithHeldValue = whtValue;

            // A deduction comes off the payment only when a type is set and the amount is
            // positive.
            if (summary.DocumentDeductionType > DeductionType.None && summary.DeductionAmount > 0)
            {
                grand = grand - summary.DeductionAmount;
            }

            summary.PaymentValue = grand;

            // When the document is not being recalculated, or is version 2, the stored document
            // values override the figures just computed.
            if (_document.IsReCalculate == false || _mongoDocument.Version == 2)
            {
                summary = _calculatedSummary(summary);
            }

            return summary;
        }

        /// <summary>
        /// Withholding is a percentage of the ex-VAT value for inclusive prices, or of the pre-VAT
        /// base otherwise; for example, 3 percent of 1000 is 30.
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
        /// VAT on total at rate vat: an inclusive 107 at 7 holds 7, and an exclusive 100 at 7 adds
        /// 7.
        /// </summary>
        private decimal VatValue(decimal total, int vat)
        {
            if (_vatInclusive)
            {
                return (total * vat) / (100 + vat);
            }
            else
            {
                return (vat * total) / 100;
            }
        }

        /// <summary>
        /// Overwrites the totals, discount, VAT, ex-VAT and grand total with the document's stored
        /// fields, and recomputes the note correction from TotalAfterDiscount. The WithHeldValue,
        /// DeductionAmount and DocumentDeductionType set earlier are kept. The deduction is
        /// subtracted whenever a type is set.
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
