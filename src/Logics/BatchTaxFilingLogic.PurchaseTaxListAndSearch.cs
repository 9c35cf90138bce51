/*
 * Two read operations over the current company's tax data. GetSupplierInvoiceListPurchase gathers
 * unfiled purchase, tax invoice and expense documents tied by tax flag date or publish date to the
 * month before the given date. It pairs each with the open supplier invoices that reference it,
 * and returns totals over all of them plus the rows that have supplier invoices. Search filters,
 * sorts and pages batch tax filings, then adds linked documents or a deletable flag, and payment
 * details from bank, bank account and petty cash lookups. GetSupplierInvoiceListPurchase reassigns
 * three shared handler fields, and Search also queries one of them, _dataHandlerPurchaseTax.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using Dallanix.APIClient;
using Dallanix.Data;
using Dallanix.Data.Extensions;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Models;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Logics;
using Dallanix.Logic.Models;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using PagedList;

namespace Dallanix.Logic.Logics
{
    public partial class BatchTaxFilingLogic : DocumentLogic<BatchTaxFiling>
    {
        /// <summary>
        /// Get purchase and tax invoice list within the month and put in
        /// include supplier invoice
        /// </summary>
        /// <param name="currentMonth"></param>
        /// <returns></returns>
        public PurchaseTaxListResult GetSupplierInvoiceListPurchase(DateTime currentMonth)
        {
            // Each handler field is overwritten with what ReplaceStudyMode returns for the current
            // profile. The queries below, and later uses of these fields on this instance, go
            // through the returned handlers; that includes the purchase query in Search.
            _dataHandlerSupplierInvoice = _dataHandlerSupplierInvoice.ReplaceStudyMode(_currentProfile);
            _dataHandlerPurchaseTax = _dataHandlerPurchaseTax.ReplaceStudyMode(_currentProfile);
            _dataHandlerExpense = _dataHandlerExpense.ReplaceStudyMode(_currentProfile);

            // This is the first day of the month before currentMonth. Example: 2024-03-31 gives
            // AddMonths(-1) 2024-02-29, whose Day is 29, so AddDays(-28) yields 2024-02-01. Any
            // time of day on currentMonth is kept in both window bounds.
            var prevStartMonthDate = currentMonth.AddMonths(-1).AddDays(1 - currentMonth.AddMonths(-1).Day);
            
            // These are open, undeleted supplier invoices of the company that reference a
            // purchase, tax invoice or expense. Each document below is matched against them by
            // reference type and id.
            var suplierInvoices = _dataHandlerSupplierInvoice.FindList(v =>
                v.CompanyId == _currentProfile.Company.Id && v.Status == SupplierInvoiceStatus.Open && !v.IsDelete
                && (v.ReferenceDocumentType == DocumentTypes.Purchase
                    || v.ReferenceDocumentType == DocumentTypes.TaxInvoice
                    || v.ReferenceDocumentType == DocumentTypes.Expense)
            );

            // Exclusive end of the window: the first day of currentMonth, e.g. currentMonth
            // 2024-03-15 gives 2024-03-01. The window bounds below use strict "<" against this value.
            var endDateOfMonth = prevStartMonthDate.AddMonths(1);

            var purchaseIds = new List<long>();
            var expenseIds = new List<long>();

            // Loads unfiled purchases and tax invoices, leaving out the Created, Voided and
            // Canceled statuses. A row qualifies when its TaxFlagDate lies in the window. It also
            // qualifies when TaxFlagDate is at or after the window end and PublishedOn lies in the
            // window. Example for currentMonth March 2024: a row published 2024-02-10 with
            // TaxFlagDate 2024-04-05 is included, and one published 2024-01-15 with TaxFlagDate
            // 2024-03-10 is not.
            var purchases = _dataHandlerPurchaseTax.FindList(
                w => w.CompanyId == _currentProfile.Company.Id
                     && w.IsDelete == false
                     && w.Status != (int)PurchaseTaxStatus.Created
                     && w.Status != (int)PurchaseTaxStatus.Voided
                     && w.Status != (int)PurchaseTaxStatus.Canceled
                     && (w.DocumentTypes == (int)DocumentTypes.Purchase
                         || w.DocumentTypes == (int)DocumentTypes.TaxInvoice)
                     && w.FilingVat == false
                     && ((w.TaxFlagDate >= endDateOfMonth && w.PublishedOn >= prevStartMonthDate && w.PublishedOn < endDateOfMonth)
                         || (w.TaxFlagDate >= prevStartMonthDate && w.TaxFlagDate < endDateOfMonth))
            ).ToList();

            // Expenses use the same date window as purchases. Only purchase-item and
            // purchase-non-item expenses count, and only when they are not voided and have no
            // PaymentVoucherId.
            var expenses = _dataHandlerExpense.FindList(w => w.CompanyId == _currentProfile.Company.Id
                                                             && w.IsDelete == false
                                                             && !w.Voided
                                                             && w.PaymentVoucherId == null
                                                             && (w.ExpenseType == ExpenseType.PurchaseItem ||
                                                                 w.ExpenseType == ExpenseType.PurchaseNonItem)
                                                             && w.FilingVat == false
                                                             && ((w.TaxFlagDate >= endDateOfMonth && w.PublishedOn >= prevStartMonthDate && w.PublishedOn < endDateOfMonth)
                                                                 || (w.TaxFlagDate >= prevStartMonthDate && w.TaxFlagDate < endDateOfMonth))
            ).ToList();

            purchaseIds = purchases.Select(purchases1 => purchases1.Id).ToList();
            expenseIds = expenses.Select(expense1 => expense1.Id).ToList();

            var result = new PurchaseTaxListResult();

            // Each purchase becomes one row. Its SupplierInvoices are built only from supplier
            // invoices whose reference type and id match this document. The type is compared as an
            // int because doc.DocumentTypes holds an int here.
            var docBuys = purchases.Select(
                doc =>
                {
                    var referenceInvoices = suplierInvoices.Where(sup =>
                        (int)sup.ReferenceDocumentType == doc.DocumentTypes && sup.ReferenceDocumentId == doc.Id).ToList();
                    // VAT is the inline value for inline-VAT documents and VATValue otherwise. The
                    // base amount for a purchase is VatableAmount, whereas expenses below use
                    // their Value.
                    var vatValue = doc.IsInlineVat ? doc.InlineVatValue : doc.VATValue.Value;
                    var value = doc.VatableAmount;

                    var modifiedDoc = new PurchaseTaxResult();
                    modifiedDoc.RecordId = doc.Id;
                    modifiedDoc.DocumentSerial = doc.DocumentSerial;
                    modifiedDoc.PublishedOn = doc.PublishedOn;
                    // string.Join treats null parts as empty. Branch "Main" with BranchCode
                    // "00001" gives "Main 00001", while a null code gives "Main " with a trailing
                    // space.
                    modifiedDoc.ContactBranch = string.Join(" ", doc.Branch, doc.BranchCode);
                    modifiedDoc.ContactName = doc.NameLocal;
                    modifiedDoc.ContactTaxId = doc.CompanyTaxid;
                    modifiedDoc.Name = doc.Name;
                    modifiedDoc.VatValue = vatValue;
                    modifiedDoc.Value = value;
                    modifiedDoc.DocumentType = doc.GetDocumentType();
                    modifiedDoc.Status = doc.Status;
                    // The purchase's int Status is read as a SupplierInvoiceStatus, both for this
                    // label and for the status passed to ToGridRecord.
                    modifiedDoc.StatusString = ((SupplierInvoiceStatus)doc.Status).ToCamelize();
                    modifiedDoc.SupplierInvoices = referenceInvoices.ToGridRecord(doc.Id, doc.GetDocumentType(),
                        (SupplierInvoiceStatus)doc.Status, value, vatValue, _currentProfile);

                    return modifiedDoc;
                }
            ).ToList();

            var docExpenses = expenses.Select(
                doc =>
                {
                    var modifiedDoc = new PurchaseTaxResult();
                    // The branch depends on whether any supplier invoice references this expense
                    // by id and document type. Otherwise both branches fill the row from the
                    // expense's own fields.
                    if (suplierInvoices.Any(sup =>
                        sup.ReferenceDocumentId == doc.Id && sup.ReferenceDocumentType == doc.GetDocumentType())
                    )
                    {
                        modifiedDoc.RecordId = doc.Id;
                        modifiedDoc.DocumentSerial = doc.DocumentSerial;
                        modifiedDoc.PublishedOn = doc.PublishedOn;
                        modifiedDoc.ContactBranch = string.Join(" ", doc.Branch, doc.BranchCode);
                        modifiedDoc.ContactName = doc.ContactName;
                        modifiedDoc.ContactTaxId = doc.CompanyTaxid;
                        modifiedDoc.Name = doc.Name;
                        modifiedDoc.VatValue = doc.IsInlineVat ? doc.InlineVatValue : doc.VATValue.Value;
                        modifiedDoc.Value = doc.Value;
                        modifiedDoc.DocumentType = doc.GetDocumentType();
                        modifiedDoc.Status = (int)doc.Status;
                        modifiedDoc.StatusString = doc.Status.ToCamelize();
                        modifiedDoc.SupplierInvoices = suplierInvoices.ToList().ToGridRecord(doc.Id, doc.GetDocumentType(),
                            (SupplierInvoiceStatus)doc.Status, doc.Value,
                            doc.IsInlineVat ? doc.InlineVatValue : doc.VATValue.Value, _currentProfile);
                    }
                    else
                    {
                        modifiedDoc.RecordId = doc.Id;
                        modifiedDoc.DocumentSerial = doc.DocumentSerial;
                        modifiedDoc.PublishedOn = doc.PublishedOn;
                        modifiedDoc.ContactBranch = string.Join(" ", doc.Branch, doc.BranchCode);
                        modifiedDoc.ContactName = doc.ContactName;
                        modifiedDoc.ContactTaxId = doc.CompanyTaxid;
                        modifiedDoc.Name = doc.Name;
                        modifiedDoc.VatValue = doc.IsInlineVat ? doc.InlineVatValue : doc.VATValue.Value;
                        // With no linked supplier invoice, Value is still doc.Value. Such rows
                        // still count toward TotalValue below.
                        modifiedDoc.Value = doc.Value;
                        modifiedDoc.DocumentType = doc.GetDocumentType();
                        modifiedDoc.Status = (int)doc.Status;
                        modifiedDoc.StatusString = doc.Status.ToCamelize();
                        // An empty list makes the List filter at the end drop this row. The row
                        // still counts in Total and TotalVatValue.
                        modifiedDoc.SupplierInvoices = new List<SupplierInvoiceResult>();
                    }

                    return modifiedDoc;
                }
            ).ToList();

            // Expense rows are appended after purchase rows, so all purchases come first, then all
            // expenses.
            docBuys.AddRange(docExpenses);

            // Total and both sums cover every combined row. A VatValue or Value that is not a
            // decimal, such as null, adds 0.
            result.Total = docBuys.Count;
            result.TotalVatValue = docBuys.Sum(v => (v.VatValue is decimal) ? (decimal)v.VatValue : 0);
            result.TotalValue = docBuys.Sum(v => (v.Value is decimal) ? (decimal)v.Value : 0);
            // Only rows with at least one supplier invoice are kept, so List.Count can be smaller
            // than Total. For example, two rows with non-empty SupplierInvoices plus one expense
            // row with an empty list give Total 3 and a List of 2.
            result.List = docBuys.Where(d => d.SupplierInvoices != null && d.SupplierInvoices.Count > 0).ToList();

            return result;
        }

        public BatchTaxFilingListResult Search(DocumentQuery _searchQuery)
        {
            // The base query is the company's undeleted batches. Filter, sorting, paging, Count
            // and Sum below all build on it.
            var query = _dataHandler.GetQuery<BatchTaxFiling>(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete);
            // This list is filled only when the request has no Id filter. Otherwise it stays empty
            // and no batch gets AllowDelete.
            var deleteAbleIds = new List<long>();

            // A sort entry named "claimDate" is handled here rather than by Filter. Only the first
            // such entry's sortOrder is used.
            var isSortByClaimDate = _searchQuery.SortBy.FirstOrDefault(c => c.name == "claimDate");

            if (isSortByClaimDate != null)
            {
                // Every claimDate entry is removed from the caller's SortBy before Filter runs, so
                // the object passed in is changed. The claim date ordering is then applied on top
                // of Filter's result.
                _searchQuery.SortBy = _searchQuery.SortBy.Where(c => c.name != "claimDate").ToList();
                query = Data.Handlers.Documents.SimpleQueryExtensions.Filter(_searchQuery, query);
                //sort by claim date
                if (isSortByClaimDate.sortOrder != OrderBy.ASC)
                {
                    // A descending request orders year/month descending and ASC ascending.
                    // Within a month, the highest No and then the latest CreatedOn always come
                    // first.
                    query = query.OrderByDescending(c => c.ClaimDate.Year).ThenByDescending(c => c.ClaimDate.Month).ThenByDescending(c => c.No).ThenByDescending(c => c.CreatedOn);
                }
                else
                {
                    // Only OrderBy.ASC reaches this branch; any other sortOrder sorts descending.
                    // Example: January No 1, January No 2 and February No 1 come out as January No
                    // 2, January No 1, February No 1.
                    query = query.OrderBy(c => c.ClaimDate.Year).ThenBy(c => c.ClaimDate.Month).ThenByDescending(c => c.No).ThenByDescending(c => c.CreatedOn);
                }
            }
            else
            {
                //non-sort by claim date
                query = Data.Handlers.Documents.SimpleQueryExtensions.Filter(_searchQuery, query);
            }

            // Paging applies only when both CurrentPage and PageSize are set, and PagedList's page
            // number is 1-based. Otherwise every matching batch is loaded.
            var listBatches = (_searchQuery.CurrentPage.HasValue && _searchQuery.PageSize.HasValue ? query.ToPagedList(_searchQuery.CurrentPage.Value, _searchQuery.PageSize.Value).ToList() : query.ToList());

            var ids = listBatches.Select(s => s.Id).ToList();

            var docSells = new List<SaleCashReportView>();
            var docBuys = new List<PurchaseTaxDocumentView>();

            // With an Id filter, the documents linked to the loaded batches are fetched. Without
            // it, the per-month deletable batch ids are computed instead, and BuyItems and
            // SellItems stay empty.
            if (_searchQuery.Filter.Any(c => c.ColumnName == "Id"))
            {
                // Both lists hold documents linked through BatchTaxFilingId to any batch on the
                // loaded page.
                docSells = _dataHandlerSaleCashReportView.FindList(doc => doc.IsDelete == false && doc.CompanyId == _currentProfile.Company.Id && (doc.BatchTaxFilingId.HasValue && ids.Contains(doc.BatchTaxFilingId.Value))).ToList();
                docBuys = _dataHandlerPurchaseTax.FindList(doc => doc.IsDelete == false && doc.CompanyId == _currentProfile.Company.Id && (doc.BatchTaxFilingId.HasValue && ids.Contains(doc.BatchTaxFilingId.Value))).ToList();
            }
            else
            {
                //search all batch within month year, get id
                var deleteAbleTemp = query.AsEnumerable()
                    .GroupBy(batch => new
                    {
                        Year = batch.ClaimDate.Year,
                        Month = batch.ClaimDate.Month
                    })
                    .Select(batchMonth =>
                        batchMonth
                            .OrderByDescending(c => c.No)
                            .ThenByDescending(c => c.CreatedOn)
                            .Select(b => b.Id)
                            .FirstOrDefault()
                   );
                // This runs the grouping over the whole filtered query, not only the page. It
                // keeps one id per claim year and month: the highest No, with ties broken by the
                // latest CreatedOn. Example: March batches No 1 and No 2 yield only No 2's id.
                deleteAbleIds = deleteAbleTemp.ToList();
            }

            // Banks are loaded without a company condition. They are looked up by id for cheque
            // and transfer payments.
            var banks = _dataHandlerBank.FindList().ToList();

            // Only batches that implement IPayableDocument and have a BankAccountId contribute.
            // Only those accounts that belong to the company are fetched next.
            var bankAccountIds = listBatches
                .Where(c => c is IPayableDocument && ((IPayableDocument)c).BankAccountId.HasValue)
                .Select(c => ((IPayableDocument)c).BankAccountId.Value).ToList();

            var bankAccounts = _dataHandlerBankAccount.FindList(b => b.CompanyId == _currentProfile.Company.Id && bankAccountIds.Contains(b.Id)).ToList();

            //query pettycash
            var pettyCashIds = listBatches
                .Where(c => c.MethodPayment == PaymentMethod.PettyCash && c.PettyCashId.HasValue)
                .Select(c => c.PettyCashId.Value).ToList();
            // Petty cash records are fetched only for batches paid by petty cash that have a
            // PettyCashId. They serve the name lookup in the PettyCash case.
            var pettyCashes = _dataHandlerPettyCash.FindList(b => b.CompanyId == _currentProfile.Company.Id && pettyCashIds.Contains(b.Id)).ToList();

            var batches = listBatches.Select(s =>
            {
                // AllowDelete needs two things: a status other than Filed, and this batch being
                // its month's deletable one. BuyItems take VAT from the inline value or VATValue,
                // while SellItems carry no VAT.
                var modifiedBatch = new BatchTaxFilingResult
                {
                    Id = s.Id,
                    CreatedOn = s.CreatedOn,
                    ModifiedOn = s.ModifiedOn,
                    CompanyId = s.CompanyId,
                    Status = s.Status,
                    ClaimDate = s.ClaimDate,
                    TotalBuyValue = s.TotalBuyValue,
                    TotalBuyVatValue = s.TotalBuyVatValue,
                    TotalSellValue = s.TotalSellValue,
                    TotalSellVatValue = s.TotalSellVatValue,
                    BroughtForward = s.BroughtForward,
                    Value = s.Value,
                    BuyItems = docBuys.Select(c => new BatchTaxFilingItem() { DocumentId = c.Id, DocumentType = (DocumentTypes)c.DocumentTypes, DocumentSerial = c.DocumentSerial, VatValue = c.IsInlineVat ? c.InlineVatValue : c.VATValue.Value }).ToList(),
                    SellItems = docSells.Select(c => new BatchTaxFilingItem() { DocumentId = c.Id, DocumentType = (DocumentTypes)c.DocumentTypes, DocumentSerial = c.DocumentSerial }).ToList(),
                    AllowDelete = s.Status != BatchTaxFilingStatus.Filed && deleteAbleIds.Contains(s.Id),
                    No = s.No,
                    PettyCashId = s.PettyCashId,
                    PettyCashName = s.PettyCashName
                };

                //when batch_tax_fillings payment_method is null, default status is _ --> waiting_for_recive  
                if (s.MethodPayment != null)
                {
                    modifiedBatch.PaymentMethod = s.MethodPayment.Value;
                    if (s.DatePayment != null)
                    {
                        // DatePayment is copied into both PaymentDate and DatePayment, and only
                        // when it has a value.
                        modifiedBatch.PaymentDate = (DateTime)s.DatePayment;
                        modifiedBatch.DatePayment = (DateTime)s.DatePayment;
                    }
                    // Charge, and the deduction and remaining amounts below, become 0 when null.
                    modifiedBatch.Charge = s.Charge.HasValue ? s.Charge : 0;
                    modifiedBatch.Collected = s.Collected;
                    modifiedBatch.PaymentWithHeld = s.PaymentWithHeld;
                    modifiedBatch.ChequeNumber = s.CheckNumber;
                    modifiedBatch.CheckDatePaid = s.CheckDatePaid;
                    modifiedBatch.Tax = s.Tax;
                    modifiedBatch.Remarks = s.Remarks;
                    // The batch's Remarks fills both Remarks and PaymentRemarks.
                    modifiedBatch.PaymentRemarks = s.Remarks;
                    modifiedBatch.CheckDatePaid = s.CheckDatePaid;
                    modifiedBatch.DeductionAmount = s.DeductionAmount ?? 0m;
                    modifiedBatch.PaymentDeductionType = s.PaymentDeductionType ?? 0;
                    modifiedBatch.RemainingCollected = s.RemainingCollected ?? 0;
                    modifiedBatch.RemainingCollectedType = s.RemainingCollectedType;
                    // bankId receives the parsed bank id. transactionTypeReceive holds either the
                    // bank name or the raw transfer bank text.
                    var bankId = 0;
                    var transactionTypeReceive = string.Empty;

                    switch (s.MethodPayment)
                    {
                        // Nothing and Other leave PaymentChannel and the bank fields unset, as
                        // does the default case.
                        case PaymentMethod.Nothing:
                        case PaymentMethod.Other:
                            break;
                        // Cash and cheque each get a fixed display label for PaymentChannel.
                        case PaymentMethod.Cash:
                            modifiedBatch.PaymentChannel = "เงินสด";
                            break;
                        case PaymentMethod.Cheque:
                            modifiedBatch.PaymentChannel = "เช็ค";
                            // CheckBankId is text. Only when it parses as an int are the bank name
                            // and the account type and number filled. The account is matched by
                            // BankAccountId, not by the bank id, and a bank id with no match gives
                            // a null BankName.
                            if (int.TryParse(s.CheckBankId, out bankId))
                            {
                                modifiedBatch.BankName = banks.Where(c => c.Id == bankId).Select(bank => bank.Name).FirstOrDefault();
                                var bankAccount = bankAccounts.Where(c => c.Id == s.BankAccountId).FirstOrDefault();
                                if (bankAccount != null)
                                {
                                    modifiedBatch.BankAccountType = bankAccount.AccountType;
                                    modifiedBatch.BankAccountNumber = bankAccount.AccountNumber;
                                }
                            }
                            break;
                        case PaymentMethod.CreditCharge:
                        case PaymentMethod.TransferMoney:
                            // The label depends on the method: one for TransferMoney, another for
                            // CreditCharge.
                            modifiedBatch.PaymentChannel = s.MethodPayment == PaymentMethod.TransferMoney ? "โอนเงิน" : "บัตรเครดิต";
                            if (s.TransferBankId != null)
                            {
                                // A numeric TransferBankId is looked up the same way as a cheque
                                // bank. A non-numeric one skips the bank and account lookups, and
                                // BankName stays unset.
                                if (int.TryParse(s.TransferBankId, out bankId))
                                {
                                    transactionTypeReceive = banks.Where(c => c.Id == bankId).Select(bank => bank.Name).FirstOrDefault();
                                    var bankAccount = bankAccounts.Where(c => c.Id == s.BankAccountId).FirstOrDefault();
                                    if (bankAccount != null)
                                    {
                                        modifiedBatch.BankAccountType = bankAccount.AccountType;
                                        modifiedBatch.BankAccountNumber = bankAccount.AccountNumber;
                                    }
                                    modifiedBatch.BankName = transactionTypeReceive;
                                }
                                else
                                {
                                    transactionTypeReceive = s.TransferBankId;
                                }
                            }
                            break;
                        case PaymentMethod.PettyCash:
                            // When a record matches PettyCashId, its current Name replaces the
                            // PettyCashName copied from the batch. Otherwise the stored name
                            // stays.
                            if (pettyCashes != null)
                            {
                                var pettyCash = pettyCashes.Where(c => c.Id == s.PettyCashId).FirstOrDefault();
                                if (pettyCash != null)
                                {
                                    modifiedBatch.PettyCashName = pettyCash.Name;
                                }
                            }

                            break;
                        default:
                            break;
                    }
                }

                return modifiedBatch;
            }).ToList();

            // Total counts the whole filtered query, not just the page. CurrentPage is reported as
            // 1 when none was requested.
            var result = new BatchTaxFilingListResult
            {
                CurrentPage =
                    _searchQuery.CurrentPage.HasValue ? _searchQuery.CurrentPage.Value : 1,
                List = batches,
                Total = query.Count()
            };
            // When Total is 0 the result is 0 and Sum is never run. Otherwise TotalBuyVatValue is
            // summed over all matching batches, not just the page.
            result.TotalVatValue = (result.Total == 0 ? 0 : query.Sum(s => s.TotalBuyVatValue));

            return result;
        }
    }
}
