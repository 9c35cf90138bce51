/*
 * Works out line and document totals for a sales document: the line subtotals, a document discount
 * spread across the lines, VAT, withholding, other deductions and the differences for credit and
 * debit notes. One instance serves one document and keeps running totals in fields.
 * CalculateProductItems must run before CalculateSummary, because it fills _docTotal,
 * _discountTotal and _docGrandTotal, which the summary reads and then changes. When the document
 * is not being recalculated, or is version 2, the summary figures are finally replaced by amounts
 * stored on the document, and the fields are reset from them.
 */
using Dallanix.Data;
using Dallanix.Data.Mongo;
using System;
using System.Collections.Generic;
using System.Transactions;
using Dallanix.Logic.Interfaces;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Models;
using Dallanix.Logic.Extensions;

namespace Dallanix.Logic.Services
{
    public class DocumentCalculatorService : IDocumentCalculatorService
    {

        /// <summary>
        /// Sum of quantity times unit price over all lines before any discount; CalculateSummary
        /// uses it for credit and debit note differences.
        /// </summary>
        private decimal _docTotal = 0.00M;
        /// <summary>
        /// Total after the document discount; CalculateSummary rounds it and, for VAT-exclusive
        /// documents, adds VAT to it.
        /// </summary>
        private decimal _docGrandTotal = 0.00M;
        private bool _vatInclusive;
        private bool _isVat;
        /// <summary>
        /// Whole document discount amount, which CalculateProductItems spreads across the lines.
        /// </summary>
        private decimal _discountTotal = 0.00M;
        private bool _isVatCompany;


        private IDocument _document;
        private IMongoDocument _mongoDocument;
        private List<DocumentProducItemSummary> _documentProducItemSummaries;
        /// <summary>
        /// Precision used for the document-level totals, VAT and withholding: either 8 or 2.
        /// </summary>
        private int _decimalPlaces;
        /// <summary>
        /// Whole-number VAT percentage read from the "VATRate" app setting; int.Parse throws if the
        /// setting is not an integer.
        /// </summary>
        private int _vatRate;

        public DocumentCalculatorService(bool vatInclusive, bool isVat, bool isVatCompany, IDocument document, IMongoDocument mongoDocument, bool isAdvance = true)
        {
            _vatInclusive = vatInclusive;
            _isVat = isVat;
            _mongoDocument = mongoDocument;
            _document = document;
            _documentProducItemSummaries = new List<DocumentProducItemSummary>();
            _vatRate = int.Parse(Core.Util.ConfigurationManager.GetAppSetting("VATRate").ToString());

            // For example, an advance document at version 1 gets 8 places, while version 2 or a
            // non-advance document gets 2.
            _decimalPlaces = isAdvance && mongoDocument.Version != 2 ? 8 : 2;
            //If Migrate document then value fixed to round nearest of 2
            if (document.IsMigrate && mongoDocument.Version != 2 )
            {
                // Migrated documents not at version 2 use 2 places even when isAdvance is true.
                _decimalPlaces = 2;
            }
            _isVatCompany = isVatCompany;

        }



        /// <summary>
        /// Makes one pass to total the lines, derives the document discount, then makes a second
        /// pass that gives each line its share of the discount and its VAT figures. _docTotal and
        /// the returned list are not cleared, so a second call on the same instance adds to the
        /// values from the first.
        /// </summary>
        public List<DocumentProducItemSummary> CalculateProductItems(List<ProductItem> productItems)
        {
            //Step 0 Calulate Total without vat and discount
            MongoDocument document = (MongoDocument)_mongoDocument;
            // lastIndex marks the last line with a positive value; that line later absorbs the
            // discount rounding remainder.
            int lastIndex = 0, index = 0;

            foreach (ProductItem p in productItems)
            {
                this._docTotal += Convert.ToDecimal(p.Quantity) * Convert.ToDecimal(p.PricePerUnit);
                // Lines with a zero or negative value are never chosen, so if no line is positive,
                // lastIndex stays 0.
                if (Convert.ToDecimal(p.Quantity) * Convert.ToDecimal(p.PricePerUnit) > 0.00M)
                {
                    lastIndex = index;
                }
                index++;

            }
            //Step 1 Calculate Doc-discount per unit
            if (_mongoDocument.IsDicountAsPercentage)
            {
                // The discount is rounded to 2 places from the unrounded total, which is only
                // rounded on the next line; 10% of 333.335 gives 33.3335, which becomes 33.33.
                this._discountTotal = Math.Round(_mongoDocument.DiscountPercentage * _docTotal / 100, 2, MidpointRounding.AwayFromZero);
                this._docTotal = Math.Round(_docTotal, _decimalPlaces, MidpointRounding.AwayFromZero);
                // The grand total is derived from the percentage rather than as total minus
                // _discountTotal, so it stays unrounded until CalculateSummary rounds it.
                this._docGrandTotal = this._docTotal * ((100.00M - _mongoDocument.DiscountPercentage) / 100.00M);
            }
            else
            {

                // A fixed discount is used as given; a discount larger than the total makes the
                // grand total negative.
                this._discountTotal = _mongoDocument.Discount;
                this._docGrandTotal = _docTotal - _discountTotal;
            }

            //Calculate Each Item
            index = 0;
            decimal totalDiscountUnit = 0.00M;
            foreach (ProductItem productItem in productItems)
            {
                DocumentProducItemSummary productItemSummary = new DocumentProducItemSummary(productItem);
                var DocitemTotal = Convert.ToDecimal(productItem.Quantity) * Convert.ToDecimal(productItem.PricePerUnit);
                var newTotal = DocitemTotal;
                if (_mongoDocument.Version == 2)
                {
                    // Version 2 documents round each line value with ToRounding(2) before the
                    // discount is applied.
                    newTotal = DocitemTotal = DocitemTotal.ToRounding(2);
                }

                //Step 2 Caculate discount per item
                if (_discountTotal > 0.00M)
                {

                    var itemDiscount = 0.00M;
                    // index only advances when there is a discount, and it is compared before the
                    // increment, so it matches the positions counted in the first loop.
                    if (index++ == lastIndex)
                    {
                        // The last positive line takes whatever is left so the line discounts add
                        // up exactly to _discountTotal; a discount of 10 across three lines of 100
                        // gives 3.33, 3.33 and 3.34.
                        itemDiscount = this._discountTotal - totalDiscountUnit;
                    }
                    else
                    {
                        // Gives a share in proportion to the line value; a _docTotal of zero makes
                        // this division throw.
                        itemDiscount = Math.Round(DocitemTotal / _docTotal * _discountTotal, 2, MidpointRounding.AwayFromZero);
                    }

                    totalDiscountUnit += itemDiscount;

                    newTotal = Math.Round(DocitemTotal - itemDiscount, 2, MidpointRounding.AwayFromZero);
                }

                //Step 2
                //Re-Calculate item price per with after deducted doc-level discounts
                if (this._vatInclusive)
                {
                    //Derived value of item level VAT amount
                    var itemLevelVat = newTotal * _vatRate / (_vatRate + 100);

                    // Takes the VAT out of a VAT-inclusive amount; at 7%, 107 gives VAT 7 and a
                    // net amount of 100.
                    productItemSummary.TotalWithOutVat = newTotal - itemLevelVat.ToRounding(2);
                    productItemSummary.TotalWithVat = newTotal;

                    if (productItem.Quantity != 0.00M)
                    {
                        // A VAT-registered company sees the net unit price; any other sees the
                        // gross unit price. A zero quantity gives 0 instead of dividing.
                        productItemSummary.PricePerUnit = _isVatCompany ? productItemSummary.TotalWithOutVat / productItem.Quantity : productItemSummary.TotalWithVat / productItem.Quantity;
                    }
                    else
                    {
                        productItemSummary.PricePerUnit = 0.00M;
                    }
                }
                else
                {
                    if (productItem.Quantity != 0.00M)
                    {
                        // For VAT-exclusive pricing, the unit price starts as the net amount after
                        // discount per unit.
                        productItemSummary.PricePerUnit = newTotal / productItem.Quantity;
                    }
                    else
                    {
                        productItemSummary.PricePerUnit = 0.00M;
                    }
                    productItemSummary.TotalWithOutVat = newTotal;
                    productItemSummary.TotalWithVat = newTotal;

                    if (this._isVat)
                    {
                        //Adding tax 
                        decimal itemLevelVat = newTotal * _vatRate / 100;
                        // VAT is added on top at 2 places; 100 at 7% becomes 107.
                        productItemSummary.TotalWithVat += itemLevelVat.ToRounding(2);
                        // Only non-VAT companies have the unit price switched to the gross amount.
                        if (!this._isVatCompany)
                        {
                            if (productItem.Quantity != 0.00M)
                            {
                                productItemSummary.PricePerUnit = productItemSummary.TotalWithVat / productItem.Quantity;
                            }
                            else
                            {
                                productItemSummary.PricePerUnit = 0.00M;
                            }
                        }
                    }

                    //GL v1.5 Rounding TotalwithoutVat and TotalWithVat for portal
                    if (productItems.Count == 1)
                    {
                        // With a single line, the gross total is taken from the document's stored
                        // Value rather than the computed one, but only on this VAT-exclusive path.
                        productItemSummary.TotalWithVat = _document.Value.ToRounding(2);
                    }

                }

                //Advance Draging to BulkPayment
                productItemSummary.PricePerUnit = Math.Round(productItemSummary.PricePerUnit, 8, MidpointRounding.AwayFromZero);
                // The unit price is kept to 8 places and the discount per unit to 4 places.
                productItemSummary.DiscountPerUnit = Math.Round(productItemSummary.DiscountPerUnit, 4, MidpointRounding.AwayFromZero);

                //Advance Note & Deposit Document
                if (_mongoDocument.Version != 2 && _document.IsReCalculate)
                    productItem.Total = DocitemTotal;
                //Store Calculated Number back to ProductItem
                productItem.TotalString = productItem.Total.ToString("N2");

                _documentProducItemSummaries.Add(productItemSummary);
            }

            // Returns the field list itself, so later calls to this method add to the same list
            // the caller holds.
            return this._documentProducItemSummaries;
        }

        /// <summary>
        /// Fills the summary from the totals left by CalculateProductItems, so that method must run
        /// first.
        /// </summary>
        public DocumentSummary CalculateSummary(DocumentSummary summary)
        {
            decimal vatRateValue = 0.00M;
            decimal excludingVatValue = 0.00M;
            // Keeps the discount amount before _calculatedSummary overwrites _discountTotal.
            decimal totalDiscount = _discountTotal;
            decimal withHeldValue = 0.00M;
            decimal paymentValue = 0.00M;

            if (_mongoDocument is MongoDocument)
            {
                var mongoDocument = _mongoDocument as MongoDocument;
                // Partial payment counts only when a method other than Normal is set; a missing
                // amount counts as 0.
                summary.PartialPaymentValue = mongoDocument.PartialPaymentMethod == null || mongoDocument.PartialPaymentMethod == PartialPaymentMethod.Normal ? 0 :
                    mongoDocument.PartialAmount == null ? 0 : mongoDocument.PartialAmount.Value;

                // A missing deposit type is treated as Normal, so no deposit fields are filled.
                var depositDocumentType = mongoDocument.DepositDocumentType == null ? DepositDocumentType.Normal : mongoDocument.DepositDocumentType;
                if (depositDocumentType == DepositDocumentType.DepositDocument)
                {
                    summary.DepositAmount = mongoDocument.DepositAmount == null ? 0 : mongoDocument.DepositAmount.Value;
                    summary.TotalAfterDeposit = mongoDocument.TotalAfterDeposit == null ? 0 : mongoDocument.TotalAfterDeposit.Value;
                    summary.DepositDocumentSerial = mongoDocument.DepositDocumentSerial;
                }
                else if (depositDocumentType == DepositDocumentType.RemainingPaymentDocument)
                {
                    summary.RemainingPaymentAmount = mongoDocument.RemainingPaymentAmount.Value;
                }
            }
            else
            {
                summary.PartialPaymentValue = 0.00M;
            }

            //Round if 8 then 2
            var grandTotal = Math.Round(_docGrandTotal, _decimalPlaces, MidpointRounding.AwayFromZero);
            // A positive partial payment replaces the rounded grand total as the base for VAT and
            // withholding, and _docGrandTotal is overwritten with that base.
            var stagingTotal = _docGrandTotal = summary.PartialPaymentValue > 0 ? summary.PartialPaymentValue : grandTotal;


            //CN Advance BP
            if (summary.PartialPaymentValue > 0)
            {
                // For a partial payment, VAT comes from the document's stored VatAmount instead of
                // being computed.
                vatRateValue = _document.VatAmount == null ? 0.00M : _document.VatAmount.Value;
            }
            else if (_mongoDocument.IsVat)
            {
                vatRateValue = VatValue(stagingTotal, _vatRate);
            }

            if (((MongoDocument)_mongoDocument).IsVat && !_vatInclusive)
            {
                // Exclusive VAT raises the grand total; 1000 at 7% becomes 1070.
                _docGrandTotal += vatRateValue;
            }
            else if (_vatInclusive)
            {
                // An inclusive total is split into its net part; 1070 at 7% gives VAT 70 and a net
                // amount of 1000.
                excludingVatValue = Math.Round(_docGrandTotal - vatRateValue, _decimalPlaces, MidpointRounding.AwayFromZero);
            }



            paymentValue = _docGrandTotal;
            if (summary.IsWithholding)
            {
                // Withholding is charged on the amount without VAT in both modes; 3% of 1000 is
                // 30, so 1070 leaves a payment of 1040.
                withHeldValue = WithHeldValue(summary.WithHeld, stagingTotal, excludingVatValue);
                paymentValue -= withHeldValue;
            }


            //V3 Advance
            decimal _correctValueTotal = 0.00M;
            decimal _financeDifference = 0.00M;
            // A credit note takes the pre-discount total away from the referenced document's
            // total, and a debit note adds it. Other document types leave the corrected total at
            // 0.
            if (_document is CreditNote)
            {
                _correctValueTotal = summary.ReferenceDocumentTotal - _docTotal;
            }
            else if (_document is DebitNote)
            {
                _correctValueTotal = summary.ReferenceDocumentTotal + _docTotal;
            }


            // For example, a reference total of 5000 and a credit of 1000 give a corrected total
            // of 4000 and a difference of 1000.
            _financeDifference = Math.Abs(summary.ReferenceDocumentTotal - _correctValueTotal);


            summary.DeductionAmount = ((MongoDocument)_mongoDocument).DeductionAmount == null ? 0 : ((MongoDocument)_mongoDocument).DeductionAmount.Value;
            summary.DocumentDeductionType = ((MongoDocument)_mongoDocument).DocumentDeductionType == null ? DeductionType.Normal : ((MongoDocument)_mongoDocument).DocumentDeductionType.Value;

            summary.CorrectValueTotal = _correctValueTotal;
            summary.FinanceDifference = _financeDifference;

            summary.Total = _docTotal;
            summary.Discount = totalDiscount;
            // DiscountValue holds the rounded total after discount, not the discount amount.
            summary.DiscountValue = grandTotal;
            summary.VatRateValue = vatRateValue;
            summary.ExcludingVatValue = excludingVatValue;
            summary.GrandTotal = _docGrandTotal;
            summary.WithHeldValue = withHeldValue;

            //กรณี หักเงินอื่นๆ
            if (summary.DocumentDeductionType > 0 && summary.DeductionAmount > 0)
            {
                paymentValue -= summary.DeductionAmount;
            }

            summary.PaymentValue = paymentValue;

            // Unless the document is being recalculated at a version other than 2, the figures are
            // replaced by the document's stored amounts.
            if (!_document.IsReCalculate || _mongoDocument.Version == 2)
            {
                summary = _calculatedSummary(summary);
            }

            return summary;
        }

        /// <summary>
        /// withHeld is a percentage; the second argument receives the VAT and withholding base from
        /// CalculateSummary.
        /// </summary>
        private decimal WithHeldValue(decimal withHeld, decimal discountValue, decimal excludingVatValue)
        {
            decimal withHeldValue = 0.00M;
            if (_vatInclusive)
            {
                withHeldValue = excludingVatValue * Convert.ToDecimal(withHeld) / 100;
            }
            else
            {
                withHeldValue = discountValue * Convert.ToDecimal(withHeld) / 100;
            }
            withHeldValue = Math.Round(withHeldValue, _decimalPlaces, MidpointRounding.AwayFromZero);
            return withHeldValue;
        }

        /// <summary>
        /// Gives 70 from 1070 inclusive or from 1000 exclusive at 7%, rounded to _decimalPlaces.
        /// </summary>
        private decimal VatValue(decimal total, int vat)
        {
            decimal vatValue = 0.00M;
            if (_vatInclusive)
            {
                //Derived Vat from xxx
                vatValue = total * vat / (vat + 100);
            }
            else
            {
                vatValue = vat * total / 100;
            }

            vatValue = Math.Round(vatValue, _decimalPlaces, MidpointRounding.AwayFromZero);
            return vatValue;
        }


        /// <summary>
        /// Overwrites the summary with amounts stored on the document and resets the service fields
        /// to match.
        /// </summary>
        private DocumentSummary _calculatedSummary(DocumentSummary summary)
        {
            decimal _correctValueTotal = 0.00M;
            decimal _financeDifference = 0.00M;
            if (_document is CreditNote)
            {
                _correctValueTotal = summary.ReferenceDocumentTotal - _document.SubTotal;
            }
            else if (_document is DebitNote)
            {
                _correctValueTotal = summary.ReferenceDocumentTotal + _document.SubTotal;
            }
            _financeDifference = Math.Abs(summary.ReferenceDocumentTotal - _correctValueTotal);


            summary.CorrectValueTotal = _correctValueTotal;
            summary.FinanceDifference = _financeDifference;

            summary.Total = _document.SubTotal;
            summary.Discount = _mongoDocument.Discount;
            summary.DiscountValue = _document.TotalAfterDiscount;
            summary.VatRateValue = _document.VatAmount ?? 0.00M;

            summary.ExcludingVatValue = _document.IsVatInclusive ? _document.VatableAmount : 0.00M;

            summary.GrandTotal = _document.Value;
            // Subtracts the withholding already set in CalculateSummary, rounded to 2 places;
            // unlike CalculateSummary, the deduction below does not check for a positive amount.
            summary.PaymentValue = summary.GrandTotal - Math.Round(summary.WithHeldValue, 2, MidpointRounding.AwayFromZero);
            if (summary.DocumentDeductionType > 0)
            {
                summary.PaymentValue = summary.PaymentValue - summary.DeductionAmount;
            }

            ////PortalHotFix
            _docTotal = summary.Total;
            // _discountTotal now holds the total after discount, not the discount amount.
            _discountTotal = summary.DiscountValue;
            _docGrandTotal = summary.GrandTotal;
            // VAT is treated as on when pricing is inclusive or when the stored VAT amount is
            // positive.
            _vatInclusive = _document.IsVatInclusive;
            if (_vatInclusive)
            {
                _isVat = true;
            }
            else if (summary.VatRateValue > 0)
            {
                _isVat = true;
            }
            else
            {
                _isVat = false;
            }



            return summary;
        }

    }
}
