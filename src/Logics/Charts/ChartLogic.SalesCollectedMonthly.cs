/*
 * Builds year-by-month totals for dashboard charts from billing notes, invoices and credit notes,
 * and works out how much of each invoice, credit note or debit note has been collected from its
 * receipts. Each monthly method filters documents by status and groups them by the year of
 * PublishedOn. Within each year it groups by month number and sums amounts rounded to two
 * decimals, returning years in ascending order with months ascending inside each. The
 * collected-amount helpers match receipts to a document through DocumentReference rows (DocumentId
 * is the receipt, ReferenceId the document), and the collected monthly methods call one of them
 * for each document.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Dallanix.Data;
using Dallanix.Logic.Interfaces;

#endregion

namespace Dallanix.Logic.Logics.Charts
{
    public partial class ChartLogic : BaseDashboardLogic, IChartLogic
    {
        /// <summary>
        /// Counts only non-batch billing notes whose status is New or Partial. Months with no
        /// matching notes get no entry rather than a zero, and an empty or fully filtered input
        /// gives an empty list.
        /// </summary>
        protected List<MonthlyViewModel> GetTotalBillingNoteMonthly(List<BillingNote> list)
        {
            // Statuses outside this list, and every batch document, are left out of the totals.
            var includeInvoiceStatus = new List<BillingNoteStatus> { BillingNoteStatus.New, BillingNoteStatus.Partial };
            
            // Year is read from the first note of the group, which equals the group key. Each note
            // becomes a month item whose VAT is rounded on its own. The items are then merged per
            // month, with each Value rounded before summing. Example: two March notes of 10.005
            // and 20.004 round to 10.01 and 20.00 and give 30.01. Rounding after summing would
            // give round(30.009) = 30.01 here, but the results can differ in other cases.
            var invoices = list.Where(c => includeInvoiceStatus.Contains(c.Status) && !c.IsBatchDocument)
                .GroupBy(c => c.PublishedOn.Year)
                .Select(
                    c =>
                        new MonthlyViewModel
                        {
                            Year = c.Select(s => s.PublishedOn.Year).First(),
                            Months =
                                c.Select(
                                    s =>
                                        new MonthlyItemViewModel
                                        {
                                            Name = s.PublishedOn.Month,
                                            Value = s.Value,
                                            Vat = Math.Round(s.IsInlineVat ? s.InlineVatValue : s.VATValue.GetValueOrDefault(), 2, MidpointRounding.AwayFromZero)
                                        })
                                    .GroupBy(g => g.Name)
                                    .Select(
                                        s =>
                                            new MonthlyItemViewModel
                                            {
                                                Name = s.Select(d => d.Name).First(),
                                                Value = s.Sum(d => Math.Round(d.Value, 2, MidpointRounding.AwayFromZero)),
                                                Vat = s.Sum(d => d.Vat)
                                            })
                                    .OrderBy(o => o.Name)
                                    .ToList()
                        })
                .OrderBy(o => o.Year)
                .ToList();

            return invoices;
        }

        /// <summary>
        /// Same shape as the billing note totals, but it keeps invoices of every status except
        /// Voided (Overdue and Paid included) and does not filter out batch documents.
        /// </summary>
        protected List<MonthlyViewModel> GetTotalInvoiceMonthly(List<Invoice> invoices)
        {
            var excludeInvoiceStatus = new List<InvoiceStatus> { InvoiceStatus.Voided };
            
            // VAT comes from InlineVatValue when IsInlineVat is set, otherwise from VATValue, with
            // a null VATValue counted as zero. It is rounded per invoice before the monthly sum.
            var invoicesGroup = invoices.Where(c => !excludeInvoiceStatus.Contains(c.Status))
                .GroupBy(c => c.PublishedOn.Year)
                .Select(
                    c =>
                        new MonthlyViewModel
                        {
                            Year = c.Select(s => s.PublishedOn.Year).First(),
                            Months =
                                c.Select(
                                    s =>
                                        new MonthlyItemViewModel
                                        {
                                            Name = s.PublishedOn.Month,
                                            Value = s.Value,
                                            Vat = Math.Round(s.IsInlineVat ? s.InlineVatValue : s.VATValue.GetValueOrDefault(), 2, MidpointRounding.AwayFromZero)
                                        })
                                    .GroupBy(g => g.Name)
                                    .Select(
                                        s =>
                                            new MonthlyItemViewModel
                                            {
                                                Name = s.Select(d => d.Name).First(),
                                                Value = s.Sum(d => Math.Round(d.Value, 2, MidpointRounding.AwayFromZero)),
                                                Vat = s.Sum(d => d.Vat)
                                            })
                                    .OrderBy(o => o.Name)
                                    .ToList()
                        })
                .OrderBy(o => o.Year)
                .ToList();
               
            return invoicesGroup;
        }

        /// <summary>
        /// Returns how much of one invoice counts as collected. Paid gives the full invoice value.
        /// Partial, Voided and Overdue are worked out from linked receipts. Any other status gives
        /// zero.
        /// </summary>
        protected decimal _getCollected(Invoice invoice, List<Receipt> receiptHasInvoices, List<DocumentReference> receiptInvoiceRef)
        {
            var collected = 0m;

            if (invoice.Status == InvoiceStatus.Paid)
            {
                collected = invoice.Value;
            }
            else if (invoice.Status == InvoiceStatus.Partial || invoice.Status == InvoiceStatus.Voided || invoice.Status == InvoiceStatus.Overdue)
            {
                // Finds the receipts that point at this invoice. A receipt listed in the
                // references but absent from receiptHasInvoices contributes nothing.
                var receiptIds = receiptInvoiceRef.Where(c => c.ReferenceId == invoice.Id).Select(s => s.DocumentId).ToList();

                // Receipts in the Canceled status are not counted as collected. Receipts with no
                // DocumentReference row pointing at this invoice are ignored.
                var receipts = receiptHasInvoices.Where(c => receiptIds.Contains(c.Id) && c.Status != ReceiptStatus.Canceled).ToList();

                // With no linked, non-canceled receipt the result stays zero. The list comes from
                // ToList, so the null check never fails here.
                if (receipts != null && receipts.Count > 0)
                {
                    // The choice rests on the first matching receipt only, in the order of
                    // receiptHasInvoices. Example: linked receipts of 300 then 200. If the first
                    // is DirectWithhold, the result is 500. If it is a batch document, the result
                    // is the invoice value. Otherwise it is 300, and the second receipt is
                    // ignored.
                    if (receipts.First().PartialPaymentMethod.HasValue && receipts.First().PartialPaymentMethod.Value == PartialPaymentMethod.DirectWithhold)
                    {
                        collected = receipts.Sum(c => c.Value);
                    }
                    else
                    {
                        if (receipts.First().IsBatchDocument)
                        {
                            collected = invoice.Value;
                        }
                        else
                        {
                            collected = receipts.First().Value;
                        }
                    }
                }
            }
            return collected;
        }

        /// <summary>
        /// Credit note version of the same rule. Closed gives the full value, Partial is worked out
        /// from linked non-canceled receipts, and any other status gives zero.
        /// </summary>
        private decimal _getCollectedCN(CreditNote creditNote, List<Receipt> receiptHasCn, List<DocumentReference> receiptCnRef)
        {
            var collected = 0m;

            if (creditNote.Status == CreditNoteStatus.Closed)
            {
                collected = creditNote.Value;
            }
            else if (creditNote.Status == CreditNoteStatus.Partial)
            {
                var receiptIds = receiptCnRef.Where(c => c.ReferenceId == creditNote.Id).Select(s => s.DocumentId).ToList();

                // As with invoices, a receipt is counted only if its id appears in a reference
                // pointing at this credit note and it is not Canceled.
                var receipts = receiptHasCn.Where(c => receiptIds.Contains(c.Id) && c.Status != ReceiptStatus.Canceled).ToList();

                if (receipts != null && receipts.Count > 0)
                {
                    // The first matching receipt decides. DirectWithhold sums all matched
                    // receipts, a batch receipt gives the whole credit note value, and any other
                    // receipt gives only that first receipt's value.
                    if (receipts.First().PartialPaymentMethod.HasValue && receipts.First().PartialPaymentMethod.Value == PartialPaymentMethod.DirectWithhold)
                    {
                        collected = receipts.Sum(c => c.Value);
                    }
                    else
                    {
                        if (receipts.First().IsBatchDocument)
                        {
                            collected = creditNote.Value;
                        }
                        else
                        {
                            collected = receipts.First().Value;
                        }
                    }
                }
            }
            return collected;
        }

        /// <summary>
        /// Debit note version. Only Closed short-circuits to the full value. Every other status,
        /// unlike the invoice and credit note helpers, goes through the receipt lookup, so a debit
        /// note with no linked receipt yields zero.
        /// </summary>
        private decimal _getCollectedDN(DebitNote debitNote, List<Receipt> receiptHasInvoices, List<DocumentReference> receiptInvoiceRef)
        {
            var collected = 0m;

            if (debitNote.Status == DebitNoteStatus.Closed)
            {
                collected = debitNote.Value;
            }
            else
            {
                var receiptIds = receiptInvoiceRef.Where(c => c.ReferenceId == debitNote.Id).Select(s => s.DocumentId).ToList();

                var receipts = receiptHasInvoices.Where(c => receiptIds.Contains(c.Id) && c.Status != ReceiptStatus.Canceled).ToList();

                if (receipts != null && receipts.Count > 0)
                {
                    // Same first-receipt rule as the invoice helper: DirectWithhold sums all
                    // matches, a batch receipt gives the debit note value, and anything else gives
                    // the first receipt's value.
                    if (receipts.First().PartialPaymentMethod.HasValue && receipts.First().PartialPaymentMethod.Value == PartialPaymentMethod.DirectWithhold)
                    {
                        collected = receipts.Sum(c => c.Value);
                    }
                    else
                    {
                        if (receipts.First().IsBatchDocument)
                        {
                            collected = debitNote.Value;
                        }
                        else
                        {
                            collected = receipts.First().Value;
                        }
                    }
                }
            }
            return collected;
        }

        /// <summary>
        /// Collected totals for Partial, Paid and Overdue invoices. Each invoice's collected amount
        /// from _getCollected is rounded to two decimals before the monthly sum. Vat is not set on
        /// these items.
        /// </summary>
        protected List<MonthlyViewModel> GetCollectedInvoiceMonthly(List<Invoice> invoices, List<Receipt> receiptHasInvoices, List<DocumentReference> receiptInvoiceRef)
        {
            // Paid invoices add their full value through _getCollected. Partial and Overdue
            // invoices add what their receipts cover, which can be zero when no receipt links to
            // them.
            var collectedInvoices = invoices.Where(c => c.Status == InvoiceStatus.Partial || c.Status == InvoiceStatus.Paid || c.Status == InvoiceStatus.Overdue)
                .GroupBy(c => c.PublishedOn.Year)
                .Select(
                    c =>
                        new MonthlyViewModel
                        {
                            Year = c.Select(s => s.PublishedOn.Year).First(),
                            Months =
                                c.Select(
                                    s =>
                                        new MonthlyItemViewModel
                                        {
                                            Name = s.PublishedOn.Month,
                                            Value = Math.Round(_getCollected(s, receiptHasInvoices, receiptInvoiceRef), 2, MidpointRounding.AwayFromZero)
                                        })
                                    .GroupBy(g => g.Name)
                                    .Select(
                                        s =>
                                            new MonthlyItemViewModel
                                            {
                                                Name = s.Select(d => d.Name).First(),
                                                Value = s.Sum(d => d.Value)
                                            })
                                    .OrderBy(o => o.Name)
                                    .ToList()
                        })
                .OrderBy(o => o.Year)
                .ToList();

            return collectedInvoices;
        }

        /// <summary>
        /// Collected totals for Voided invoices only. _getCollected handles Voided through the
        /// receipt path, so a voided invoice adds the amount of its linked non-canceled receipts,
        /// or zero when there are none.
        /// </summary>
        protected List<MonthlyViewModel> GetCollectedInvoiceVoidMonthly(List<Invoice> invoices, List<Receipt> receiptHasInvoices, List<DocumentReference> receiptInvoiceRef)
        {
            var collectedInvoices = invoices.Where(c => c.Status == InvoiceStatus.Voided)
                .GroupBy(c => c.PublishedOn.Year)
                .Select(
                    c =>
                        new MonthlyViewModel
                        {
                            Year = c.Select(s => s.PublishedOn.Year).First(),
                            Months =
                                c.Select(
                                    s =>
                                        new MonthlyItemViewModel
                                        {
                                            Name = s.PublishedOn.Month,
                                            Value = Math.Round(_getCollected(s, receiptHasInvoices, receiptInvoiceRef), 2, MidpointRounding.AwayFromZero)
                                        })
                                    .GroupBy(g => g.Name)
                                    .Select(
                                        s =>
                                            new MonthlyItemViewModel
                                            {
                                                Name = s.Select(d => d.Name).First(),
                                                Value = s.Sum(d => d.Value)
                                            })
                                    .OrderBy(o => o.Name)
                                    .ToList()
                        })
                .OrderBy(o => o.Year)
                .ToList();

            return collectedInvoices;
        }

        /// <summary>
        /// Collected totals for Closed and Partial credit notes, using _getCollectedCN per note.
        /// Each note's amount is rounded to two decimals before the monthly sum, and Vat is not
        /// set.
        /// </summary>
        protected List<MonthlyViewModel> GetCollectedCNMonthly(List<CreditNote> creditNotes, List<Receipt> receiptHasCreditNoteRef, List<DocumentReference> receiptCreditNoteRef)
        {
            // Other credit note statuses are dropped here. They would only add zero anyway, since
            // _getCollectedCN returns zero for them.
            var collectedTax = creditNotes
                .Where(c => c.Status == CreditNoteStatus.Closed || c.Status == CreditNoteStatus.Partial)
                .GroupBy(c => c.PublishedOn.Year)
                .Select(
                    c =>
                        new MonthlyViewModel
                        {
                            Year = c.Select(s => s.PublishedOn.Year).First(),
                            Months =
                                c.Select(
                                    s =>
                                        new MonthlyItemViewModel
                                        {
                                            Name = s.PublishedOn.Month,
                                            Value = Math.Round(_getCollectedCN(s, receiptHasCreditNoteRef, receiptCreditNoteRef), 2, MidpointRounding.AwayFromZero)
                                        })
                                    .GroupBy(g => g.Name)
                                    .Select(s =>
                                            new MonthlyItemViewModel
                                            {
                                                Name = s.Select(d => d.Name).First(),
                                                Value = s.Sum(d => d.Value)
                                            })
                                    .OrderBy(o => o.Name)
                                    .ToList()
                        })
                .OrderBy(o => o.Year)
                .ToList();

            return collectedTax;
        }
    }
}
