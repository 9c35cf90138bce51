/*
 * Extension methods that turn ledger data into display and calculation results. A journal entry
 * becomes a grid record with debit and credit totals and descriptions chosen by culture. An
 * expense document's items map to withholding-tax account IDs according to the contact's group. A
 * document summary is computed by one of several calculator services, chosen from the document's
 * flags. The methods share no state and can be called in any order. The two ToRounding overloads
 * use different midpoint rules, so decimal and double results can differ on midpoint values.
 */
using Core.Extensions;
using Dallanix.Data;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Interfaces.GeneralLedger;
using Dallanix.Logic.Models;
using Dallanix.Logic.Models.Grids;
using Dallanix.Logic.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dallanix.Logic.Extensions
{
    public static class GeneralLedgerExtensions
    {

        public static IJournalResult ToGridRecord(this JournalEntry journal, string culture)
        {
            // The entries are materialized once, so the debit sum, the credit sum and the row
            // ordering below all work on the same snapshot instead of enumerating the source
            // again.
            var books = journal.BookOfAccounts.ToList();
            // Debit and Credit sum Value per side and round to 2 places with Math.Round's default
            // to-even midpoint rule. For example, debits of 100.125 and 50 total 150.125, which
            // becomes 150.12. A null TransactionNo becomes 0 and a missing Contact gives ContactId
            // 0.
            var _return = new JournalResult
            {
                Id = journal.Id,
                DocumentDate = journal.DocumentDate,
                DocumentSerial = journal.DocumentSerial,
                DocumentType = journal.DocumentType,
                Debit = Math.Round(books.Where(c => c.DebitCredit == FinancialTransactionType.Debit).Sum(s => s.Value), 2),
                Credit = Math.Round(books.Where(c => c.DebitCredit == FinancialTransactionType.Credit).Sum(s => s.Value), 2),
                Status = journal.Status,
                Remarks = journal.Remarks,
                TransactionNo = journal.TransactionNo ?? 0,
                Note = journal.Note,
                Reference = journal.Reference,
                BookOfAccounts = books.OrderBy(b => b.RowNumber).ToList(),
                ContactId = journal.Contact?.Id ?? 0,
                ContactName = journal.ContactName,
                IsSystemDocument = journal.IsSystemDocument,
                RuleCompileStatus = journal.RuleCompileStatus
            };

            // The culture must equal exactly "th" to count as Thai; a value such as "th-TH" takes
            // the foreign branch when a foreign description exists.
            if (culture == "th" || string.IsNullOrEmpty(journal.DescriptionForeign))
            {
                // Only voided system documents get a suffix: the translated VoidDescription
                // resource is appended after a space, in Thai here and in English in the foreign
                // branch.
                _return.Description = journal.Status == JournalEntryStatus.Void && journal.IsSystemDocument ?
                    $"{journal.Description} {Dallanix.Data.Resources.LblGeneralLedger.ResourceManager.TranslateResource("VoidDescription", CultureType.TH)}" : journal.Description;
            }
            else
            {
                _return.Description = journal.Status == JournalEntryStatus.Void && journal.IsSystemDocument ?
                    $"{journal.DescriptionForeign} {Dallanix.Data.Resources.LblGeneralLedger.ResourceManager.TranslateResource("VoidDescription", CultureType.EN)}" : journal.DescriptionForeign;
            }

            // This pass works on the ordered list that is returned, after the header totals have
            // been fixed.
            _return.BookOfAccounts.ForEach(c =>
            {
                // The label reads "Code / Name", with the name chosen by the same rule as the
                // header: Thai culture or no foreign name gives NameLocal.
                c.ChartOfAccountName = $"{ c.ChartOfAccount.Code} / { (culture == "th" || string.IsNullOrEmpty(c.ChartOfAccount.NameForeign) ? c.ChartOfAccount.NameLocal : c.ChartOfAccount.NameForeign)}";
                // Each line rounds separately, while the totals were summed before rounding, so
                // the lines may not add up to Debit or Credit. For example, two debits of 0.005
                // give a total of 0.01, but each line rounds to 0.00.
                c.Value = Math.Round(c.Value, 2);
                // Unlike the header, a line uses its foreign description only on system documents;
                // lines of other documents always keep Description.
                c.Description = culture == "th" ||
                               string.IsNullOrEmpty(c.DescriptionForeign) ||
                               _return.IsSystemDocument == false
                    ? c.Description
                    : c.DescriptionForeign;
            });

            return _return;
        }

        /// <summary>
        /// Collects the withholding-tax accounts implied by the document's product items, given the
        /// contact's group. Contacts that are neither Corporation nor Individual add nothing,
        /// whatever the items hold.
        /// </summary>
        public static List<ChartOfAccountId> GetWHTType(this IDocumentModel<ExpenseList, MongoDocument> expenseDocument, Contact contact)
        {
            List<ChartOfAccountId> WHTResult = new List<ChartOfAccountId>();
            // Expense codes that map to WithholdingTaxIndividual for individual contacts.
            List<ChartOfAccountId> WHT1 = new List<ChartOfAccountId>();
            WHT1.Add(ChartOfAccountId.ProfessionalServicesFee);
            WHT1.Add(ChartOfAccountId.ConsultantFee);
            WHT1.Add(ChartOfAccountId.AllowancePayment);
            WHT1.Add(ChartOfAccountId.Royalty);

            // Expense codes that map to WithholdingTaxRental for individual contacts.
            List<ChartOfAccountId> WHT2 = new List<ChartOfAccountId>();
            WHT2.Add(ChartOfAccountId.Rental);

            // Expense codes for which an individual contact gets WithholdingTaxNoWithholding.
            List<ChartOfAccountId> No_WHT = new List<ChartOfAccountId>();
            No_WHT.Add(ChartOfAccountId.PaymentForListedProducts);
            No_WHT.Add(ChartOfAccountId.TransportationFare);
            No_WHT.Add(ChartOfAccountId.TelephoneFaxMobile);
            No_WHT.Add(ChartOfAccountId.Internet);
            No_WHT.Add(ChartOfAccountId.Electricity);
            No_WHT.Add(ChartOfAccountId.Water);
            No_WHT.Add(ChartOfAccountId.Insurance);
            No_WHT.Add(ChartOfAccountId.ExcisePaymentTobacco);
            No_WHT.Add(ChartOfAccountId.ExcisePaymentAlcohol);
            No_WHT.Add(ChartOfAccountId.PaymentListedPictures);
            No_WHT.Add(ChartOfAccountId.ExcisePaymentNonAlcohol);
            No_WHT.Add(ChartOfAccountId.ComputerGPSEquipments);


            // Each return inside this lambda only ends the current item, and ForEach moves on to
            // the next one. The blocks are checked in order, and the first block that returns
            // decides the item.
            expenseDocument.CurrentJson.ProductItems.ForEach(c =>
            {
                if (c.ExpenseSystemCode.HasValue)
                {
                    // An item whose code is in the first list gives the corporate account for a
                    // corporation and WithholdingTaxIndividual for an individual. It then returns
                    // even when the contact is in neither group.
                    if (WHT1.Contains(c.ExpenseSystemCode.Value))
                    {
                        if (contact.ContactGroup == ContactGroups.Corporation)
                        {
                            WHTResult.Add(ChartOfAccountId.WithHoldingTaxCorporation);
                        }
                        else if (contact.ContactGroup == ContactGroups.Individual)
                        {
                            WHTResult.Add(ChartOfAccountId.WithholdingTaxIndividual);
                        }
                        return;
                    }
                }
                if (c.ExpenseSystemCode.HasValue)
                {
                    if (WHT2.Contains(c.ExpenseSystemCode.Value))
                    {
                        // Corporations get the corporate account for rental codes as well; only
                        // individuals get WithholdingTaxRental.
                        if (contact.ContactGroup == ContactGroups.Corporation)
                        {
                            WHTResult.Add(ChartOfAccountId.WithHoldingTaxCorporation);
                        }
                        else if (contact.ContactGroup == ContactGroups.Individual)
                        {
                            WHTResult.Add(ChartOfAccountId.WithholdingTaxRental);
                        }
                        return;
                    }
                }

                if (c.ExpenseSystemCode.HasValue)
                {
                    if (No_WHT.Contains(c.ExpenseSystemCode.Value))
                    {
                        // A corporation still gets the corporate account for these codes; only an
                        // individual maps to no withholding.
                        if (contact.ContactGroup == ContactGroups.Corporation)
                        {
                            WHTResult.Add(ChartOfAccountId.WithHoldingTaxCorporation);
                        }
                        else if (contact.ContactGroup == ContactGroups.Individual)
                        {
                            WHTResult.Add(ChartOfAccountId.WithholdingTaxNoWithholding);
                        }
                        return;
                    }
                }

                // Reached only for codes outside all three lists: an individual gets no
                // withholding.
                if (c.ExpenseSystemCode.HasValue)
                {
                    if (contact.ContactGroup == ContactGroups.Individual)
                    {
                        WHTResult.Add(ChartOfAccountId.WithholdingTaxNoWithholding);
                        return;
                    }
                }

                // A corporation with a code outside the lists gets the corporate account. There is
                // no return here, but the later blocks need an item without a code, so this item
                // adds nothing more.
                if (c.ExpenseSystemCode.HasValue)
                {
                    if (contact.ContactGroup == ContactGroups.Corporation)
                    {
                        if (WHT1.Contains(c.ExpenseSystemCode.Value) == false)
                        {
                            WHTResult.Add(ChartOfAccountId.WithHoldingTaxCorporation);
                        }
                    }
                }

                // Items without a code give the corporate account for a corporation and no
                // withholding for an individual.
                if (c.ExpenseSystemCode.HasValue == false)
                {
                    if (contact.ContactGroup == ContactGroups.Corporation)
                    {
                        WHTResult.Add(ChartOfAccountId.WithHoldingTaxCorporation);
                        return;
                    }
                }

                if (c.ExpenseSystemCode.HasValue == false)
                {
                    if (contact.ContactGroup == ContactGroups.Individual)
                    {
                        WHTResult.Add(ChartOfAccountId.WithholdingTaxNoWithholding);
                    }
                }
            });
            // Duplicates are removed, so three corporate items yield a single
            // WithHoldingTaxCorporation entry.
            return WHTResult.Distinct().ToList();
        }

        /// <summary>
        /// Picks the calculator by precedence: the batch flag first, then inline VAT, then inline
        /// discount, otherwise the standard calculator. Every branch copies IsWithholding and
        /// WithHeld into the summary. Only the inline-discount branch also presets VATRate and
        /// IsVat.
        /// </summary>
        public static DocumentSummary Calculate(this DocumentModel<IDocument, MongoDocument> invoiceDocument, bool isVatCompany, bool isBatchDocument = false)
        {
            // Starts as null, but every branch below assigns it, so it is set before use.
            var calculatorService = default(IDocumentCalculatorService);
            var documentSummary = new DocumentSummary();
            if (isBatchDocument)
            {
                documentSummary.IsWithholding = invoiceDocument.CurrentJson.IsWithholding;
                documentSummary.WithHeld = invoiceDocument.CurrentJson.WithHeld;

                calculatorService = new BatchDocumentCalculatorService(invoiceDocument.Current, invoiceDocument.CurrentJson);
            }
            else if (invoiceDocument.Current.IsInlineVat)
            {
                documentSummary.IsWithholding = invoiceDocument.CurrentJson.IsWithholding;
                documentSummary.WithHeld = invoiceDocument.CurrentJson.WithHeld;

                calculatorService = new DocumentInlineVATCalculatorService(invoiceDocument.Current.IsVatInclusive, isVatCompany, invoiceDocument.Current, invoiceDocument.CurrentJson);
            }
            else if (invoiceDocument.Current.IsInlineDiscount)
            {
                documentSummary.VATRate = invoiceDocument.Current.VatRate;
                documentSummary.IsVat = invoiceDocument.CurrentJson.IsVat;
                documentSummary.IsWithholding = invoiceDocument.CurrentJson.IsWithholding;
                documentSummary.WithHeld = invoiceDocument.CurrentJson.WithHeld;

                calculatorService = new DocumentInlineDiscountCalculatorService(invoiceDocument.Current.IsVatInclusive, invoiceDocument.CurrentJson.IsVat, isVatCompany,
                    invoiceDocument.Current, invoiceDocument.CurrentJson);
            }
            else
            {
                documentSummary.IsWithholding = invoiceDocument.CurrentJson.IsWithholding;
                documentSummary.WithHeld = invoiceDocument.CurrentJson.WithHeld;

                calculatorService = new DocumentCalculatorService(invoiceDocument.Current.IsVatInclusive, invoiceDocument.CurrentJson.IsVat, isVatCompany,
                    invoiceDocument.Current, invoiceDocument.CurrentJson, true);
            }

            // Product items must be calculated first: CalculateSummary receives the summary that
            // already holds the item results, and its return value replaces the local summary.
            documentSummary.DocumentProducItemSummary = calculatorService.CalculateProductItems(invoiceDocument.CurrentJson.ProductItems);
            documentSummary = calculatorService.CalculateSummary(documentSummary);
            return documentSummary;
        }

        /// <summary>
        /// Midpoints round away from zero, so 2.345 becomes 2.35 instead of the 2.34 that the
        /// default to-even rule gives.
        /// </summary>
        public static decimal ToRounding(this decimal amount, int decimalplace = 2)
        {
            return Math.Round(amount, decimalplace, MidpointRounding.AwayFromZero);
        }
        /// <summary>
        /// This overload keeps Math.Round's default to-even midpoint rule, unlike the decimal
        /// overload, so the same amount can round differently as a double.
        /// </summary>
        public static double ToRounding(this double amount, int decimalplace = 2)
        {
            return Math.Round(amount, decimalplace);
        }

    }
}
