/*
 * Carries one company's business documents over to their migrated form, keeping the SQL rows read
 * through the shared Entity Framework context in step with the MongoDB document bodies they point
 * to by their DocumentId string. Each public method covers one area: cumulative billing notes and
 * receipts, withholding taxes, expenses, credit and debit notes, bank fees, document info, invoice
 * credit type and settlement status. Most methods follow the same path: run a company-scoped
 * stored procedure, load the affected rows, fetch their Mongo bodies by ObjectId, rewrite them and
 * save both stores. Every query and procedure is keyed on _currentProfile.Company.Id, and the
 * context and handlers all come from the base class.
 */
using Core;
using Core.Interface;
using Core.Util;
using Dallanix.CurrentProfile;
using Dallanix.Data;
using Dallanix.Data.Handlers;
using Dallanix.Data.Interfaces.MongoDocument;
using Dallanix.Data.Models;
using Dallanix.Data.Models.Mongo;
using Dallanix.Elasticsearch;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.GeneralLedger;
using Dallanix.Logic.MigrateProject.Models;
using Dallanix.WebSocket;
using MongoDB.Bson;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using MongoDB.Driver;

namespace Dallanix.Logic.MigrateProject.Logics
{
    /// <summary>
    /// Adds no fields of its own; each method works through the context, profile and handlers held
    /// by BaseMigrateLogic.
    /// </summary>
    public class MigrateBusinessDocumentLogic : BaseMigrateLogic
    {
        /// <summary>
        /// Forwards every dependency unchanged to the base constructor, in the same order.
        /// </summary>
        public MigrateBusinessDocumentLogic(ICurrentProfile currentProfile,
            IDataHandler<ChartOfAccount> coaHandler,
            Data.Interfaces.MongoDocument.IMongoDataHandler<Data.Models.Mongo.MongoDocument, Core.Interface.IMongoDBContext> mongoHandler,
            Data.Interfaces.MongoDocument.IMongoDataHandler<Data.Models.Mongo.TaxDocument, Core.Interface.IMongoDBContext> taxMongoHandler,
            Data.Interfaces.MongoDocument.IMongoDataHandler<MongoProductInventory, Core.Interface.IGLMongoDBContext> inventoryMongoHandler,
            Data.Interfaces.MongoDocument.IMongoDataHandler<BookOfAccount, Core.Interface.IGLMongoDBContext> bookOfAccountHandler,
            IDataHandler<ProductInventory> productInventoryHandler,
            IDataHandler<User> userHandler,
            IDataHandler<JournalEntry> journalHandler,
            IDataHandler<Receipt> receiptHandler,
            IDataHandler<Invoice> invoiceHandler,
            IDataHandler<CreditNote> creditNoteHandler,
            IDataHandler<DebitNote> debitNoteHandler,
            IDataHandler<DocumentReference> documentReferenceHandler,
            IDataHandler<DocumentSerialTicket> docSerialTicketHandler,
            IBookOfAccountService<Invoice, MongoDocument> invoiceBoaService,
            IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler,
            BookOfAccountMongoHandler bookOfAccountMongoHandler,
            IDataHandler<CompanyMigrations> companyMigrationsHandler,
            IDataHandler<ProductList> productHandler,
            IDataHandler<CompanyProduct> companyProductHandler,
            SettingMongoDataHandler settingGlobalHandler,
            IDataHandler<CompanySubscription> companySubscriptionHandler,
            IDataHandler<WithholdingTax> wtHandler) :
            base(currentProfile,
                coaHandler,
                mongoHandler,
                taxMongoHandler,
                inventoryMongoHandler,
                bookOfAccountHandler,
                productInventoryHandler,
                userHandler,
                journalHandler,
                receiptHandler,
                invoiceHandler,
                creditNoteHandler,
                debitNoteHandler,
                documentReferenceHandler,
                docSerialTicketHandler,
                invoiceBoaService,
                systemChartOfAccountHandler,
                bookOfAccountMongoHandler,
                companyMigrationsHandler,
                productHandler,
                companyProductHandler,
                settingGlobalHandler,
                companySubscriptionHandler, wtHandler)
        { }

        /// <summary>
        /// For migrated batch billing notes and receipts, copies the figures of each referenced
        /// invoice, credit note or debit note onto the matching product items in the Mongo body. It
        /// then rewrites the body and recomputes the header's net inline VAT from those items.
        /// </summary>
        public void MigrateCumulatives()
        {
            // The procedure runs before the reads below, so those queries see whatever rows it has
            // written for this company.
            _context.Database.ExecuteSqlCommand("exec MigrateDallaNixCumulative @companyId, @executeSql"
                , new SqlParameter { ParameterName = "@companyId", Value = _currentProfile.Company.Id }
                , new SqlParameter { ParameterName = "@executeSql", Value = true }
            );

            // These rows are loaded with tracking, so the VatRate and InlineVatValue changes made
            // further down are written by the single SaveChanges at the end.
            var billingNotes = _context.BillingNote.Where(
                    c => c.CompanyId == _currentProfile.Company.Id
                        && !c.IsDelete
                        && c.IsBatchDocument
                        && c.IsMigrate
                ).ToList();

            var receipts = _context.Receipt.Where(
                    c => c.CompanyId == _currentProfile.Company.Id
                        && !c.IsDelete
                        && c.IsBatchDocument
                        && c.IsMigrate
                ).ToList();


            // Billing notes and receipts are fetched from Mongo together; new ObjectId(string)
            // throws if a DocumentId is not a 24-digit hex string.
            var doc = new List<ObjectId>();

            if (billingNotes.Count() > 0)
            {
                doc.AddRange(billingNotes.Select(s => new ObjectId(s.DocumentId)).ToList());
            }

            if (receipts.Count() > 0)
            {
                doc.AddRange(receipts.Select(s => new ObjectId(s.DocumentId)).ToList());
            }

            // One lookup serves both lists; the loop later tells a billing note's body from a
            // receipt's body by matching the id string.
            var mongos = _mongoHandler.FindDocuments(doc).ToList();

            Logger.Write(string.Format("BLC, REC COUNT {0}", mongos.Count()));

            // Bodies without product items are dropped here, so the SelectMany below and the item
            // loop never see a null list.
            mongos = mongos.Where(s => s.ProductItems != null).ToList();


            // Anonymous types compare by value, so Distinct collapses the same document id and
            // type cited from several bodies into one lookup key; items with a zero id or no type
            // are left out.
            var productItems = mongos.SelectMany(s => s.ProductItems).Where(c => c.DocumentId != 0 && c.DocumentType.HasValue)
                .Select(s => new
                {
                    DocumentId = s.DocumentId,
                    DocumentType = s.DocumentType.Value
                })
                .Distinct().ToList();

            Logger.Write(string.Format("ALL PRODUCT ITEMS {0}", productItems.Count()));

            // Only INV, ADJ and DNT references are resolved; items citing any other type keep
            // their stored figures.
            var invPI = productItems.Where(c => c.DocumentType == DocumentTypes.INV).ToList();
            var adjPI = productItems.Where(c => c.DocumentType == DocumentTypes.ADJ).ToList();
            var dntPI = productItems.Where(c => c.DocumentType == DocumentTypes.DNT).ToList();

            var cumulativeItems = new List<CumulativeDocumentItem>();

            // Reused by each block below; EF turns the Contains into an IN list over these ids.
            var documentIds = new List<long>();

            if (invPI.Count() > 0)
            {
                documentIds = invPI.Select(s => s.DocumentId.Value).ToList();
                // The company filter keeps an id that happens to match another company's invoice
                // from being pulled in.
                var invoices = _context.Invoice
                        .Where(c => documentIds.Contains(c.Id) && !c.IsDelete && c.CompanyId == _currentProfile.Company.Id);

                // VAT comes from InlineVatValue when the invoice uses inline VAT, otherwise from
                // VATValue. The VAT-free total subtracts that VAT only for VAT-inclusive
                // documents: for example TotalAfterDiscount 107 with VAT 7 gives 100 when
                // inclusive and stays 107 when exclusive.
                var cumulativeInvoices = invoices.Select(s => new CumulativeDocumentItem
                {
                    DocumentId = s.Id,
                    DocumentType = DocumentTypes.INV,
                    DocumentSerial = s.DocumentSerial,
                    DocumentVatInclusive = s.IsVatInclusive,
                    DocumentPublishedOn = s.PublishedOn,
                    DocumentDuedate = s.DueDate.Value,
                    DocumentTotalAfterDiscount = s.TotalAfterDiscount,
                    DocumentExemptAmount = s.ExemptAmount,
                    DocumentVatableAmount = s.VatableAmount,
                    DocumentVat = s.IsInlineVat ? s.InlineVatValue : s.VATValue.Value,
                    DocumentTotalWithoutVat = s.IsVatInclusive ? s.TotalAfterDiscount - (s.IsInlineVat ? s.InlineVatValue : s.VATValue.Value) : s.TotalAfterDiscount,
                    DocumentGrandTotal = s.Value
                }).ToList();

                cumulativeItems.AddRange(cumulativeInvoices);
            }

            if (adjPI.Count() > 0)
            {
                documentIds = adjPI.Select(s => s.DocumentId.Value).ToList();
                // Credit notes are stored under the ADJ type, and that is the type their item keys
                // carry.
                var adjustments = _context.CreditNote
                        .Where(c => documentIds.Contains(c.Id) && !c.IsDelete && c.CompanyId == _currentProfile.Company.Id);

                var cumulativeAdjs = adjustments.Select(s => new CumulativeDocumentItem
                {
                    DocumentId = s.Id,
                    DocumentType = DocumentTypes.ADJ,
                    DocumentSerial = s.DocumentSerial,
                    DocumentVatInclusive = s.IsVatInclusive,
                    DocumentPublishedOn = s.PublishedOn,
                    DocumentDuedate = s.DueDate.Value,
                    DocumentTotalAfterDiscount = s.TotalAfterDiscount,
                    DocumentExemptAmount = s.ExemptAmount,
                    DocumentVatableAmount = s.VatableAmount,
                    DocumentVat = s.IsInlineVat ? s.InlineVatValue : s.VATValue.Value,
                    DocumentTotalWithoutVat = s.IsVatInclusive ? s.TotalAfterDiscount - (s.IsInlineVat ? s.InlineVatValue : s.VATValue.Value) : s.TotalAfterDiscount,
                    DocumentGrandTotal = s.Value
                }).ToList();

                cumulativeItems.AddRange(cumulativeAdjs);
            }

            if (dntPI.Count() > 0)
            {
                documentIds = dntPI.Select(s => s.DocumentId.Value).ToList();
                // Same projection for debit notes, which are keyed as DNT.
                var debitnotes = _context.DebitNote
                        .Where(c => documentIds.Contains(c.Id) && !c.IsDelete && c.CompanyId == _currentProfile.Company.Id);

                var cumulativeDnts = debitnotes.Select(s => new CumulativeDocumentItem
                {
                    DocumentId = s.Id,
                    DocumentType = DocumentTypes.DNT,
                    DocumentSerial = s.DocumentSerial,
                    DocumentVatInclusive = s.IsVatInclusive,
                    DocumentPublishedOn = s.PublishedOn,
                    DocumentDuedate = s.DueDate.Value,
                    DocumentTotalAfterDiscount = s.TotalAfterDiscount,
                    DocumentExemptAmount = s.ExemptAmount,
                    DocumentVatableAmount = s.VatableAmount,
                    DocumentVat = s.IsInlineVat ? s.InlineVatValue : s.VATValue.Value,
                    DocumentTotalWithoutVat = s.IsVatInclusive ? s.TotalAfterDiscount - (s.IsInlineVat ? s.InlineVatValue : s.VATValue.Value) : s.TotalAfterDiscount,
                    DocumentGrandTotal = s.Value
                }).ToList();

                cumulativeItems.AddRange(cumulativeDnts);
            }

            // Every remaining body is rewritten, even when none of its items found a match.
            mongos.ForEach(mongo =>
            {
                //Migrate Vat from Item Level
                mongo.ProductItems.ForEach(productItem =>
                {
                    // Matching needs both id and type, since an invoice and a credit note can
                    // share the same numeric id; items with no match keep their current values.
                    var productInvoice = cumulativeItems.Where(c => c.DocumentId == productItem.DocumentId && c.DocumentType == productItem.DocumentType).FirstOrDefault();
                    if (productInvoice != null)
                    {
                        productItem.DocumentId = productInvoice.DocumentId;
                        productItem.DocumentType = productInvoice.DocumentType;
                        productItem.DocumentSerial = productInvoice.DocumentSerial;
                        productItem.DocumentGrandTotal = productInvoice.DocumentGrandTotal;
                        productItem.DocumentVatInclusive = productInvoice.DocumentVatInclusive;
                        productItem.DocumentPublishedOn = productInvoice.DocumentPublishedOn;
                        productItem.DocumentDuedate = productInvoice.DocumentDuedate;
                        // The amount fields pass through ToRounding(2); the grand total, flags and
                        // dates are copied as they are.
                        productItem.DocumentTotalAfterDiscount = productInvoice.DocumentTotalAfterDiscount.ToRounding(2);
                        productItem.DocumentExemptAmount = productInvoice.DocumentExemptAmount.ToRounding(2);
                        productItem.DocumentVatableAmount = productInvoice.DocumentVatableAmount.ToRounding(2);
                        productItem.DocumentVat = productInvoice.DocumentVat.ToRounding(2);
                        productItem.DocumentTotalWithoutVat = productInvoice.DocumentTotalWithoutVat.ToRounding(2);
                    }
                });
                // Replaces the body in place under its existing id, one write per document, before
                // any SQL change is saved.
                _mongoHandler.ReplaceDocument(mongo.Id, mongo);

                // A body found through a billing note takes the first branch; only one with no
                // billing note falls through to the receipt.
                Data.BillingNote billingNote = billingNotes.FirstOrDefault(c => c.DocumentId == mongo.Id.ToString());
                Data.Receipt recepit = receipts.FirstOrDefault(c => c.DocumentId == mongo.Id.ToString());

                if (billingNote != null)
                {
                    billingNote.VatRate = 0;
                    // Net VAT is the VAT of all non-ADJ items minus the VAT of ADJ items, with
                    // missing values counted as zero. For example an INV item with 7, a DNT item
                    // with 1.4 and an ADJ item with 2 give 7 + 1.4 - 2 = 6.4, and VatRate is set
                    // to 0.
                    billingNote.InlineVatValue = mongo.ProductItems.Where(c => c.DocumentType != DocumentTypes.ADJ)
                        .Sum(c => c.DocumentVat.HasValue ? c.DocumentVat.Value : 0.0M)
                        - mongo.ProductItems.Where(c => c.DocumentType == DocumentTypes.ADJ)
                        .Sum(c => c.DocumentVat.HasValue ? c.DocumentVat.Value : 0.0M);
                }
                else if (recepit != null)
                {
                    recepit.VatRate = 0;
                    recepit.InlineVatValue = mongo.ProductItems.Where(c => c.DocumentType != DocumentTypes.ADJ)
                           .Sum(c => c.DocumentVat.HasValue ? c.DocumentVat.Value : 0.0M)
                           - mongo.ProductItems.Where(c => c.DocumentType == DocumentTypes.ADJ)
                           .Sum(c => c.DocumentVat.HasValue ? c.DocumentVat.Value : 0.0M);
                }
            });

            // Writes all tracked billing note and receipt changes at once; the Mongo bodies were
            // already replaced one by one inside the loop above.
            _context.SaveChanges();
        }

        public bool MigratePartialQuotations()
        {
            return true;
        }

        /// <summary>
        /// Rebuilds each withholding tax body as a single tax item taken from its SQL row, saves it
        /// as a document under a new id and repoints the SQL row at that id.
        /// </summary>
        public void MigrateWithholdingTaxes()
        {
            // The timeout is 1800 seconds (30 minutes) and stays on the shared context for later
            // commands.
            _context.Database.CommandTimeout = 1800;
            _context.Database.ExecuteSqlCommand("exec MigrateDallaNixWithholdingTax @companyId, @executeSql"
                , new SqlParameter { ParameterName = "@companyId", Value = _currentProfile.Company.Id }
                , new SqlParameter { ParameterName = "@executeSql", Value = true });

            // Every non-deleted row of the company is loaded; the batch update at the end writes
            // them all back, including rows whose body was not found.
            var withholdingTaxes = _wtHandler
                .FindList(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete)
                .ToList();

            // These bodies live in the tax collection handler, not in the general document
            // handler.
            var doc = withholdingTaxes.Select(s => new ObjectId(s.DocumentId)).ToList();
            var wtMongos = _taxMongoHandler.FindDocuments(doc).ToList();

            wtMongos.ForEach((mongo) =>
            {
                // Each body is paired with its SQL row by comparing the id string with DocumentId.
                var withholdingTax = withholdingTaxes.FirstOrDefault(c => c.DocumentId == mongo.Id.ToString());
                // Income is stored as a string in the body; when it is empty or does not parse as
                // a decimal, the SQL Value is used as the taxable amount instead.
                if (!decimal.TryParse(mongo.Income, out decimal income))
                {
                    income = withholdingTax.Value;
                }

                // Any existing items are replaced by this one item. Total is Value minus the
                // amount withheld, for example 10000 - 300 = 9700. A TaxType of other gets a
                // TaxRate of -1. Description carries TextOther only for entities other than Person
                // and LegalEntity.
                mongo.WithholdingTaxItems = new List<WithholdingTaxItem> {
                    new WithholdingTaxItem {
                        no = 0,
                        TaxAmount = income,
                        TaxAmountNoVat = withholdingTax.Value,
                        IsVatInclusive = withholdingTax.IsVat,
                        VatRate = withholdingTax.VatRate,
                        Total = withholdingTax.Value - withholdingTax.TaxAmount,
                        IsVat = withholdingTax.IsVat,
                        Withheld = withholdingTax.TaxAmount,
                        TaxType = withholdingTax.TaxType,
                        TaxRate = withholdingTax.TaxType == TaxType.other ? -1 : withholdingTax.TaxRate,
                        Description = withholdingTax.Entity == Entity.Person || withholdingTax.Entity == Entity.LegalEntity ? null : withholdingTax.TextOther,
                        IncomeType = withholdingTax.IncomeType == null ? null : withholdingTax.IncomeType
                    }
                };

                // The source id is replaced before the save, and the SQL row at 318 is repointed
                // to whatever id the body carries after SaveDocument.
                mongo.Id = new ObjectId();
                // Contact numbers come from the current company profile, not from the source body.
                mongo.Mobile = _currentProfile.Company.Phone2;
                mongo.Fax = _currentProfile.Company.Fax;
                mongo.TotalTaxWithheld = withholdingTax.TaxAmount;
                mongo.Total = withholdingTax.Value;
                mongo.useInlineVat = false;
                mongo.useInlineDiscount = false;
                // Remarks move into InternalNotes only when InternalNotes is empty, and Remarks is
                // then cleared either way: an empty InternalNotes with Remarks "paid" ends with
                // InternalNotes "paid", while a filled InternalNotes is kept and the remark is
                // dropped.
                mongo.InternalNotes = string.IsNullOrEmpty(mongo.InternalNotes) ? mongo.Remarks : mongo.InternalNotes;
                mongo.Remarks = string.Empty;
                // This is the complement of the item Description: TextOther lands at header level
                // only for Person and LegalEntity.
                mongo.textOther = withholdingTax.Entity == Entity.Person || withholdingTax.Entity == Entity.LegalEntity ? withholdingTax.TextOther : null;

                _taxMongoHandler.SaveDocument(mongo);

                withholdingTax.DocumentId = mongo.Id.ToString();
                // A missing social security amount on the body is stored as 0.
                withholdingTax.SocialSecurityAmount = mongo.SocialSecurityAmount ?? 0;

            });

            // One batch update of every loaded row, sent after all bodies have been saved.
            _wtHandler.Save(CreateUpdateMode.update, withholdingTaxes.ToArray());
        }

        /// <summary>
        /// Runs three expense procedures in a fixed order, then gives every expense a serial number
        /// and builds a Mongo body for each.
        /// </summary>
        public void MigrateExpenses()
        {
            _context.Database.CommandTimeout = 1800;
            _context.Database.ExecuteSqlCommand("exec MigrateDallaNixExpenseSetting @companyId, @executeSql"
            , new SqlParameter { ParameterName = "@companyId", Value = _currentProfile.Company.Id }
            , new SqlParameter { ParameterName = "@executeSql", Value = true }
        );
            _context.Database.ExecuteSqlCommand("exec MigrateDallaNixExpense @companyId, @executeSql"
                , new SqlParameter { ParameterName = "@companyId", Value = _currentProfile.Company.Id }
                , new SqlParameter { ParameterName = "@executeSql", Value = true }
            );
            _context.Database.ExecuteSqlCommand("exec MigrateDallaNixExpenseImage @companyId, @executeSql"
                , new SqlParameter { ParameterName = "@companyId", Value = _currentProfile.Company.Id }
                , new SqlParameter { ParameterName = "@executeSql", Value = true }
            );

            // Ordering by CreatedOn matters because serial numbers are handed out in list order,
            // so older expenses get the lower numbers within each period.
            List<ExpenseList> expenseLists = _context.ExpenseList
                .Where(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete).OrderBy(o => o.CreatedOn).ToList();

            // Serials have to be assigned before the bodies are built, because _createExpenseList
            // copies exp.DocumentSerial into each body.
            _generateExpenseSerialAndTicket(ref expenseLists);
            _createExpenseList(ref expenseLists);
            // The expense rows are tracked, so this saves the serials, document ids and payment
            // fields set by both helpers.
            _context.SaveChanges();
        }

        /// <summary>
        /// Builds a one-line cash expense body for each expense, saves it to Mongo and writes the
        /// new id and payment details back onto the expense row.
        /// </summary>
        private void _createExpenseList(ref List<ExpenseList> expenseLists)
        {
            // The VAT rate is read from the VATRate app setting and parsed as an int; a missing or
            // non-integer value throws before any expense is touched.
            int vatRate = int.Parse(ConfigurationManager.GetAppSetting("VATRate").ToString());
            // Serves as the SystemCode for both the expense category lookup and the system chart
            // lookup below.
            int defaultCategory = 1038;

            // Expenses with ContactId 0 have no contact and are left out of the lookup.
            var contactIds = expenseLists.Where(c => c.ContactId != 0L)
                .Select(s => s.ContactId).ToList();

            var contacts = _context.Contact
                .AsNoTracking()
                .Where(c => contactIds.Contains(c.Id)).ToList();

            // Maps contact id to its local name, used when an expense has no vendor name of its
            // own.
            var contactDict = contacts.ToDictionary(
                    c => c.Id
                    , c => c.NameLocal
                );

            var expenseCategoryId = expenseLists.Where(c => c.ExpenseCategoryId != 0L)
                .Select(s => s.ExpenseCategoryId).ToList();

            var expenseCategories = _context.ExpenseCategory
                .AsNoTracking()
                .Where(c => expenseCategoryId.Contains(c.Id)).ToList();

            // One category is picked for the whole run; every line item gets this category, while
            // an expense's own ExpenseCategoryId only decides the body's Name.
            var businessCategory = _context.ExpenseCategory.Where(
                    c => c.SystemCode != null && c.SystemCode == defaultCategory
                    && c.IsGLSystem
                )
                .FirstOrDefault();

            // The single system chart row for this code supplies the debit and credit accounts
            // used on every line item.
            var systemCharts = _systemChartOfAccountHandler
                .Find(
                    c => c.CompanyId == _currentProfile.Company.Id
                    && c.SystemCode == defaultCategory
                    && c.ChartOfAccountIdCredit != null
                );

            var systemIds = new List<long> { systemCharts.ChartOfAccountId, systemCharts.ChartOfAccountIdCredit.Value };

            var chartOfs = _context.ChartOfAccount
                .AsNoTracking()
                .Where(c => c.CompanyId == _currentProfile.Company.Id
                    && !c.IsDelete && systemIds.Contains(c.Id)
                ).ToList();

            var debit = chartOfs.Where(c => c.Id == systemCharts.ChartOfAccountId).FirstOrDefault();
            var credit = chartOfs.Where(c => c.Id == systemCharts.ChartOfAccountIdCredit.Value).FirstOrDefault();

            // All three dates are set from ExpenseDate, so each expense is due and published on
            // the day it was incurred.
            expenseLists.ForEach(exp =>
            {
                #region document date info
                exp.DocumentDate = exp.ExpenseDate;
                exp.PublishedOn = exp.ExpenseDate;
                exp.DueDate = exp.ExpenseDate;
                #endregion document date info

                #region BOA info to mongo and expense list
                // VAT-inclusive expenses take the configured rate, count Value as vatable and use
                // ValueIncludeVat as Total; others get rate 0 and count Value as exempt. For
                // example Value 100 with ValueIncludeVat 107 gives Total 107 and vatable 100 when
                // inclusive. The contact name prefers VendorName, then the contact's local name,
                // and is null when there is no contact.
                var mongo = new MongoDocument
                {
                    Name = exp.ExpenseCategoryId != 0L ? expenseCategories.Where(c => c.Id == exp.ExpenseCategoryId).FirstOrDefault().Name : string.Empty,
                    CompanyId = _currentProfile.Company.Id,
                    CompanyName = _currentProfile.Company.NameLocal,
                    CompanyNameEn = _currentProfile.Company.NameForeign,
                    CompanyTaxId = _currentProfile.Company.CompanyTaxId,
                    CompanyAddress = _currentProfile.Company.AddressLocal,
                    CompanyAddressEn = _currentProfile.Company.AddressForeign,
                    CompanyAddressLine2 = _currentProfile.Company.AddressLocalLine2,
                    CompanyAddressLine2En = _currentProfile.Company.AddressForeignLine2,
                    CompanyAddressLine3 = _currentProfile.Company.AddressLocalLine3,
                    CompanyAddressLine3En = _currentProfile.Company.AddressForeignLine3,
                    Branch = _currentProfile.Company.Branch,
                    BranchEn = _currentProfile.Company.BranchForeign,
                    Phone = _currentProfile.Company.Phone1,
                    Mobile = _currentProfile.Company.Phone2,
                    Fax = _currentProfile.Company.Fax,
                    CompanyWebsite = _currentProfile.Company.Websites,
                    DocumentDate = exp.DocumentDate,
                    DueDate = exp.DueDate.Value.Date,
                    PublishedOn = exp.PublishedOn,
                    IsVatInclusive = exp.IsVatInclusive,
                    IsVat = exp.IsVatInclusive,
                    IsReCalculate = exp.IsReCalculate,
                    ExpenseCategoryViewType = ExpenseCategoryViewTypes.Expense,
                    Remarks = exp.Remarks,
                    ShowSignatureOrStamp = true,
                    UseInlineDiscount = exp.IsInlineDiscount,
                    UseInlineVat = exp.IsInlineVat,
                    VATRate = exp.IsVatInclusive ? vatRate : 0,
                    VatableAmount = exp.IsVatInclusive ? exp.Value : 0.0M,
                    ExemptAmount = exp.IsVatInclusive ? 0.0M : exp.Value,
                    DocumentSerial = exp.DocumentSerial,
                    CreditType = CreditTypes.cash,
                    CreditDays = 0,
                    Total = exp.IsVatInclusive ? exp.ValueIncludeVat : exp.Value,
                    ContactId = exp.ContactId,
                    ContactName = exp.ContactId > 0 && !string.IsNullOrWhiteSpace(exp.VendorName)
                         ? exp.VendorName
                         : exp.ContactId > 0 && contactDict.ContainsKey(exp.ContactId)
                             ? contactDict[exp.ContactId]
                             : null,
                    ContactAddress = exp.AddressLocal,
                    ContactAddressLine2 = exp.AddressLocalLine2,
                    ContactAddressLine3 = exp.AddressLocalLine3,
                    ContactTaxId = exp.CompanyTaxId,
                    ContactGroup = ContactGroups.CORPORATE,
                    ContactBranch = exp.Branch,
                    DocumentDiscountTypes = ProductDiscountTypes.Amount,
                    ProductItems = new List<ProductItem>
                {
                    new ProductItem
                    {
                        // A single item with quantity 1, so price per unit and total are both the
                        // expense total.
                        No = 0,
                        Name = exp.Name,
                        ExpenseDescription = string.IsNullOrEmpty(exp.Description) ? null : exp.Description.Trim(),
                        Quantity = 1,
                        PricePerUnit = exp.IsVatInclusive ? exp.ValueIncludeVat : exp.Value,
                        Total = exp.IsVatInclusive ? exp.ValueIncludeVat : exp.Value,
                        IsVat = exp.IsVatInclusive,
                        VatRate = exp.IsVatInclusive ? vatRate : 0,
                        ExpenseSystemCode = (ChartOfAccountId)businessCategory.SystemCode,
                        ExpenseCategoryId = businessCategory.Id,
                        ExpenseCategoryNameLocal = businessCategory.Name,
                        ExpenseCategoryNameForeign = businessCategory.NameForeign,
                        ExpenseDebitId = debit.Id,
                        ExpenseDebitCode = debit.Code,
                        ExpenseDebitNameLocal = debit.NameLocal,
                        ExpenseDebitNameForeign = debit.NameForeign,
                        ExpenseDebitCategory = debit.Category,
                        ExpenseCreditId = credit.Id,
                        ExpenseCreditCode = credit.Code,
                        ExpenseCreditNameLocal = credit.NameLocal,
                        ExpenseCreditNameForeign = credit.NameForeign,
                        ExpenseCreditCategory = credit.Category,
                        OutOfScopeVat = false,
                        InlineVatValue = 0.0M,
                        HasStock = false,
                        IsPriceAdjustment = false,
                        IsBroughtForward = false,
                        DiscountPerItem = 0.0M,
                        DiscountPerItemValue = 0.0M,
                        AllowOverSold = false,
                        ProductDiscountTypes = ProductDiscountTypes.Amount
                    }
                }
                };

                // Contact details are filled only for expenses that have a contact, taken from the
                // contacts loaded above.
                if (exp.ContactId != 0L)
                {
                    var contact = contacts.Where(c => c.Id == exp.ContactId).FirstOrDefault();
                    mongo.ContactEmail = contact.Email;
                    mongo.ContactPerson = contact.ContactPerson;
                    mongo.ContactNumber = contact.Phone2;
                    mongo.ContactCode = contact.ContactCode;
                }

                // SaveDocument returns ObjectIds, and the first one is the new body's id, stored
                // back on the expense.
                ObjectId docId = _mongoHandler.SaveDocument(mongo).First();
                exp.DocumentId = docId.ToString();
                exp.MethodPayment = PaymentMethod.CASH;
                exp.DatePayment = exp.PublishedOn;
                // The expense is recorded as paid in cash on its publish date for the full total.
                exp.Collected = mongo.Total;
                exp.IsMigrate = true;
                // Value is overwritten with the body's total, so a VAT-inclusive expense of 100
                // plus 7 VAT ends with Value 107.
                exp.Value = mongo.Total;

                #endregion BOA info to mongo and expense list
            });
        }

        /// <summary>
        /// Numbers expenses in list order within each running period and builds the serial as
        /// prefix + period + zero-padded number. It then replaces the company's EXP serial tickets
        /// with one ticket per period, holding the last number used.
        /// </summary>
        private void _generateExpenseSerialAndTicket(ref List<ExpenseList> expenseLists)
        {
            var companyPreferences = _context.CompanyPreferences
            .AsNoTracking()
                    .Where(cp => cp.CompanyId == _currentProfile.Company.Id)
                .FirstOrDefault();

            var expPrefix = companyPreferences.ExpensePrefix;

            // Maps each period key to the last number given out in that period.
            Dictionary<string, int> ticketBuffer = new Dictionary<string, int>();
            // The copy made by ToList holds the same expense objects, so the serials set here land
            // on the caller's list.
            expenseLists.ToList().ForEach((exp) =>
            {
                // The period key is yyyyMM by default, empty under PERPETUAL, and yyyy under
                // yyyyForever.
                var runningDate = exp.ExpenseDate.ToString("yyyy") + exp.ExpenseDate.ToString("MM");

                if (companyPreferences.RunningNumberType == RunningNumberType.PERPETUAL)
                    runningDate = string.Empty;
                else if (companyPreferences.RunningNumberType == RunningNumberType.yyyyForever)
                    runningDate = exp.ExpenseDate.ToString("yyyy");


                var runningNumber = companyPreferences.ExpenseStartingNumber;

                // The default KeyValuePair has a null Key, which is how a period not yet seen is
                // told apart from one already in the buffer.
                var tkt = ticketBuffer.Where(c => c.Key == runningDate).FirstOrDefault();
                if (tkt.Key != null)
                {
                    runningDate = tkt.Key;
                    runningNumber = tkt.Value + 1;
                    ticketBuffer[tkt.Key] = runningNumber;
                }
                else
                {
                    // The first expense of a period always starts at 1, and each further expense
                    // in that period adds 1.
                    runningNumber = 1;
                    ticketBuffer.Add(runningDate, runningNumber); //new starting
                }

                // Numbers are padded to four digits by default and to six for PERPETUAL and
                // yyyyForever: the third expense of a month gives prefix + yyyyMM + "0003", and
                // the twelfth expense under PERPETUAL gives prefix + "000012".
                var digit = runningNumber.ToString("0000");

                if (companyPreferences.RunningNumberType == RunningNumberType.PERPETUAL
                    || companyPreferences.RunningNumberType == RunningNumberType.yyyyForever)
                    digit = runningNumber.ToString("000000");

                exp.DocumentSerial = string.Format("{0}{1}{2}",
                    expPrefix,
                    runningDate,
                    digit);
            });

            // All existing EXP tickets of the company are deleted before the new ones are
            // inserted, so the tickets reflect only the numbers given out here.
            var tickets = _docSerialTicketHandler.FindList(c => c.DocumentType == DocumentTypes
                    .EXP && c.CompanyId == _currentProfile.Company.Id
                ).ToArray();

            _docSerialTicketHandler.Delete(tickets);

            List<DocumentSerialTicket> ticketList = new List<DocumentSerialTicket>();

            ticketBuffer.ToList().ForEach(d =>
            {
                var tkt = new DocumentSerialTicket();
                tkt.CompanyId = _currentProfile.Company.Id;
                tkt.DocumentType = DocumentTypes.EXP;
                tkt.RunningNumberType = companyPreferences.RunningNumberType;
                // Each ticket holds the last number used in its period, so the next expense in
                // that period continues from it.
                tkt.RunningNumber = d.Value;

                if (companyPreferences.RunningNumberType == RunningNumberType.PERPETUAL)
                {
                    tkt.RunningNumberMonth = null;
                    tkt.RunningNumberYear = null;
                }
                else if (companyPreferences.RunningNumberType == RunningNumberType.yyyyForever)
                {
                    tkt.RunningNumberMonth = null;
                    // For yyyyForever the four-character key is the year.
                    tkt.RunningNumberYear = int.Parse(d.Key.Substring(0, 4));
                }
                else if (companyPreferences.RunningNumberType == RunningNumberType.DEFAULT)
                {
                    // For DEFAULT the six-character key splits into year (first four) and month
                    // (the rest), so a key ending in "05" gives month 5.
                    tkt.RunningNumberMonth = int.Parse(d.Key.Substring(4));
                    tkt.RunningNumberYear = int.Parse(d.Key.Substring(0, 4));
                }

                ticketList.Add(tkt);
            });

            // One ticket per distinct period seen in the expense list.
            _docSerialTicketHandler.Save(CreateUpdateMode.insert, ticketList.ToArray());
        }


        /// <summary>
        /// Loads the company's migrated, non-deleted credit notes untracked and hands them on as
        /// IDocument under the ADJ type.
        /// </summary>
        public void MigrateCreditNotes()
        {
            var cndns = _context.CreditNote
                .AsNoTracking()
                .Where(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && c.IsMigrate)
                .ToList()
                .Select(s => (IDocument)s)
                .ToList();


            _migrateCNDN(DocumentTypes.ADJ, cndns);
        }

        /// <summary>
        /// Does the same for debit notes under the DNT type.
        /// </summary>
        public void MigrateDebitNotes()
        {
            var cndns = _context.DebitNote
                   .AsNoTracking()
                   .Where(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && c.IsMigrate)
                   .ToList()
                   .Select(s => (IDocument)s)
                   .ToList();


            _migrateCNDN(DocumentTypes.DNT, cndns);
        }

        /// <summary>
        /// For each note that references a migrated invoice, sets the reference date and Mongo id
        /// on the note's body. It also reclassifies items whose product is now OBSOLATE, sets
        /// returnStock, and flags whether each item has a matching line on the invoice.
        /// </summary>
        private void _migrateCNDN(DocumentTypes documentTypes, List<IDocument> cndns)
        {
            if (cndns.Count() > 0)
            {
                var cndnIds = cndns.Select(s => s.Id).ToList();

                List<Invoice> invs = new List<Invoice>();
                List<ObjectId> docIds = null;

                // Only links of type toThis from these notes to an invoice are used.
                List<DocumentReference> docRefs = _context.DocumentReference
                    .AsNoTracking()
                    .Where(c =>
                        c.CompanyId == _currentProfile.Company.Id && cndnIds.Contains(c.DocumentId)
                            && c.DocumentType == documentTypes && c.ReferenceDocumentType == DocumentTypes.INV
                            && c.Type == DocumentReferenceTypes.toThis && !c.IsDelete
                )
                    .ToList();

                List<MongoDocument> invMongos = null;

                // invMongos stays null only when there are no links; in that case every invId
                // below is 0 and the branch that reads invMongos never runs.
                if (docRefs.Count() > 0)
                {
                    var invIds = docRefs.Select(s => s.ReferenceId).ToList();
                    // Only migrated invoices are loaded, so a note pointing at an unmigrated
                    // invoice is skipped below.
                    invs = _context.Invoice.AsNoTracking().Where(c =>
                        c.CompanyId == _currentProfile.Company.Id
                            && c.IsMigrate
                            && invIds.Contains(c.Id)
                    ).ToList();

                    docIds = invs.Select(s => new ObjectId(s.DocumentId)).ToList();
                    invMongos = _mongoHandler.FindDocuments(docIds).ToList();

                }

                var objectIds = cndns.Select(s => new ObjectId(s.DocumentId)).ToList();
                var cndnMongos = _mongoHandler.FindDocuments(objectIds).ToList();


                // Items with no product id are counted as 0 and then dropped, so only real product
                // ids are checked.
                var allProductIds = cndnMongos.SelectMany(s => s.ProductItems).Select(s => s.Id ?? 0).Distinct()
                    .Where(c => c != 0).ToList();


                var products = _productHandler.FindList(c => allProductIds.Contains(c.Id)).ToList();


                // Every product cited by a note must exist; if any is missing, the method throws
                // with both id lists before writing any Mongo body.
                if (allProductIds.Count() != products.Count())
                {
                    throw new Exception("count products not equal"
                        + Environment.NewLine
                        + "allProductIds Count From CNDN : " + string.Join(",", allProductIds.Count())
                        + Environment.NewLine
                        + "products Count : " + string.Join(",", products.Count())
                        + Environment.NewLine
                        + "allProductIds array : " + string.Join(",", allProductIds.OrderBy(o => o).ToArray())
                        + Environment.NewLine
                        + "products array : " + string.Join(",", products.Select(p => p.Id).OrderBy(o => o).ToArray())
                        );
                }

                cndnMongos.ForEach(cndnMongo =>
                {
                    var cndn = cndns.Where(c => c.DocumentId == cndnMongo.Id.ToString()).FirstOrDefault();

                    if (cndn != null)
                    {
                        // Only bodies with a non-zero ReferenceId and a matching migrated invoice
                        // are changed and replaced; all others are left as they are.
                        if (cndnMongo.ReferenceId != null)
                        {
                            if (cndnMongo.ReferenceId.Value != 0)
                            {
                                // FirstOrDefault gives 0 when the note has no invoice link, which
                                // the check below treats as no reference.
                                var invId = docRefs.Where(c => c.DocumentId == cndn.Id).Select(s => s.ReferenceId).FirstOrDefault();

                                var inv = invs.Where(c => c.Id == invId).FirstOrDefault();

                                if (invId != 0 && inv != null)
                                {
                                    var invMongo = invMongos.Where(c => c.Id.ToString() == inv.DocumentId).FirstOrDefault();

                                    cndnMongo.ReferenceDate = inv.PublishedOn;
                                    cndnMongo.ReferenceMongoId = inv.DocumentId;

                                    cndnMongo.ProductItems.ForEach(product =>
                                    {
                                        // An inventory or bundled item whose product is now
                                        // OBSOLATE keeps its former type in
                                        // OriginalDallaNixProductType, takes the new type, and
                                        // returns no stock.
                                        if (product.Type == ProductTypes.INVENTORY || product.Type == ProductTypes.BUNDLED)
                                        {
                                            var prd = products.Where(c => c.Id == product.Id && c.Type == ProductTypes.OBSOLATE).FirstOrDefault();
                                            if (prd != null)
                                            {
                                                product.OriginalDallaNixProductType = product.Type;
                                                product.Type = prd.Type;
                                                product.returnStock = false;
                                            }
                                        }
                                        else if (product.Type == ProductTypes.OBSOLATE)
                                        {
                                            // An item already OBSOLATE returns stock only if no
                                            // earlier type was recorded for it; items of other
                                            // types keep their returnStock value.
                                            if (product.OriginalDallaNixProductType == null)
                                            {
                                                product.returnStock = true;
                                            }
                                            else
                                            {
                                                product.returnStock = false;
                                            }
                                        }

                                        if (documentTypes == DocumentTypes.DNT)
                                        {
                                            // On debit notes, any item that returns no stock is
                                            // treated as a price adjustment.
                                            product.IsPriceAdjustment = !product.returnStock;
                                        }

                                        // hasReference is true only when exactly one invoice line
                                        // has the same product Id and No; no match or a duplicate
                                        // gives false.
                                        bool hasReference = invMongo.ProductItems.Where(c => c.Id == product.Id && c.No == product.No).Count() == 1;
                                        product.hasReference = hasReference;
                                    });

                                    _mongoHandler.ReplaceDocument(cndnMongo.Id, cndnMongo);
                                }
                            }
                        }
                    }

                });


            }
        }

        /// <summary>
        /// Runs the bank fee procedure with a 30-minute timeout.
        /// </summary>
        public void MigrateBankFees()
        {
            string sql = @"MigrateDallaNixBankFees @companyId, @executeSql";

            SqlParameter[] para = new SqlParameter[]{
                new SqlParameter {ParameterName = "@companyId", Value = _currentProfile.Company.Id },
                new SqlParameter {ParameterName = "@executeSql", Value = true }
            };

            _context.Database.CommandTimeout = 1800;

            // SqlQuery is deferred, so ToList is what actually executes the procedure; the T-SQL
            // batch can omit EXEC because the procedure name is its first statement.
            var result = _context.Database.SqlQuery<ResultMigrate>(sql, para).ToList();
        }

        /// <summary>
        /// Runs the document info procedure for the company; ToList again forces execution. No
        /// timeout is set here, so the context's current CommandTimeout applies, including 1800 if
        /// an earlier method on the same context set it.
        /// </summary>
        public void SetIsMigrateDocuments()
        {
            string sql = @"MigrateDallaNixDocumentInfo @companyId, @executeSql";

            SqlParameter[] para = new SqlParameter[]{
                new SqlParameter {ParameterName = "@companyId", Value = _currentProfile.Company.Id },
                new SqlParameter {ParameterName = "@executeSql", Value = true }
            };

            var result = _context.Database.SqlQuery<ResultMigrate>(sql, para).ToList();
        }

        /// <summary>
        /// Collects the invoice ids that have a credit note, debit note or receipt linked to them,
        /// or a billing note or receipt linked from them; those invoices are switched from cash to
        /// credit.
        /// </summary>
        public void MigrateCreditType()
        {
            List<long> invReferenceIds = _context.DocumentReference
                .AsNoTracking()
                .Where(d => 
                    !d.IsDelete
                        && d.CompanyId == _currentProfile.Company.Id
                        && d.ReferenceDocumentType == DocumentTypes.INV
                        && (
                            d.Type == DocumentReferenceTypes.toThis
                                && (d.DocumentType == DocumentTypes.ADJ 
                                    || d.DocumentType == DocumentTypes.DNT
                                    || d.DocumentType == DocumentTypes.REC)
                            || d.Type == DocumentReferenceTypes.fromThis
                                && (d.DocumentType == DocumentTypes.BLC
                                    || d.DocumentType == DocumentTypes.REC))
                )
                .Select(d => d.ReferenceId)
                .ToList();
            // The list may repeat an id; the Contains in the next query treats repeats as one.
            _ChangeCashToCreditDays(invReferenceIds);
        }

        /// <summary>
        /// Only invoices whose current body is still of the cash credit type are picked up by the
        /// filter.
        /// </summary>
        private void _ChangeCashToCreditDays(List<long> invReferenceIds)
        {
            List<Invoice> invList = _context.Invoice
                .Where(i => 
                    i.CompanyId == _currentProfile.Company.Id
                        && invReferenceIds.Contains(i.Id)
                        && !i.IsDelete)
                .ToList();
            if (invList.Count() > 0)
            {
                var invListDocIds = invList.Select(i => new ObjectId(i.DocumentId)).ToList();
                var docFilter = Builders<MongoDocument>.Filter.Eq(eq => eq.CompanyId, _currentProfile.Company.Id)
                    & Builders<MongoDocument>.Filter.In(eq => eq.Id, invListDocIds)
                    & Builders<MongoDocument>.Filter.Eq(eq => eq.CreditType, CreditTypes.cash);
                UpdateCreditContext(invList, docFilter, CreditTypes.credit);
            }
        }

        /// <summary>
        /// Takes the opposite set: invoices not in the list whose body is credit with zero credit
        /// days are switched to cash.
        /// </summary>
        private void _ChangeCreditDaysToCash(List<long> invReferenceIds)
        {
            List<Invoice> invList = _context.Invoice
                .Where(i => 
                    i.CompanyId == _currentProfile.Company.Id
                        && !invReferenceIds.Contains(i.Id)
                        && !i.IsDelete)
                .ToList();
            if (invList.Count() > 0)
            {
                var creditTypesList = new List<CreditTypes>() { CreditTypes.credit };
                var invListDocIds = invList.Select(i => new ObjectId(i.DocumentId)).ToList();
                var docFilter = Builders<MongoDocument>.Filter.Eq(eq => eq.CompanyId, _currentProfile.Company.Id)
                    & Builders<MongoDocument>.Filter.In(eq => eq.Id, invListDocIds)
                    & Builders<MongoDocument>.Filter.In(eq => eq.CreditType, creditTypesList)
                    & Builders<MongoDocument>.Filter.Eq(eq => eq.CreditDays, 0);
                UpdateCreditContext(invList, docFilter, CreditTypes.cash);
            }
        }

        /// <summary>
        /// Finds the bodies matching the filter and sets the new credit type on each. Each one is
        /// then inserted as a new document, and its invoice is repointed to that document; the old
        /// bodies stay in the collection.
        /// </summary>
        private void UpdateCreditContext(List<Invoice> invList, FilterDefinition<MongoDocument> filter, CreditTypes creditTypes)
        {
            var _mongoList = _mongoHandler.FindDocument(filter).ToList();
            if (_mongoList.Count() > 0)
            {
                List<MongoDocument> mongoDocuments = new List<MongoDocument>(_mongoList);
                // Invoices whose body did not match the filter are dropped, so only those that
                // will get a new body are repointed.
                invList = invList.Where(i => mongoDocuments.Select(c => c.Id).Contains(new ObjectId(i.DocumentId))).ToList();
                var docList = new List<Tuple<Invoice, MongoDocument>>();
                invList.ForEach(i =>
                {
                    var mongo = mongoDocuments.Where(m => m.Id == new ObjectId(i.DocumentId)).FirstOrDefault();
                    // The id is reset on the loaded body itself before insert; 858 reads the id
                    // each document carries after InsertMany.
                    mongo.Id = new ObjectId();
                    mongo.CreditType = creditTypes;
                    docList.Add(new Tuple<Invoice, MongoDocument>(i, mongo));
                });
                // The insert goes straight to the MONGODATA collection through the driver, not
                // through the handler's save methods.
                var collection = _mongoHandler.Context().Database.GetCollection<MongoDocument>(MongoDBCollection.MONGODATA.ToString());
                var docs = docList.Select(c => c.Item2).ToArray();
                collection.InsertMany(docs);
                docList.ForEach(i => i.Item1.DocumentId = i.Item2.Id.ToString());
                // The invoices are tracked, so this stores their new DocumentId values.
                _context.SaveChanges();
            }
        }

        /// <summary>
        /// [IT-2270] Migrate Mapping Status INV ADJ RE
        /// </summary>
        public void MigrateMappingStatus()
        {
            // Only link rows pointing in either direction are considered.
            var refTypes = new List<DocumentReferenceTypes> {
                DocumentReferenceTypes.toThis, DocumentReferenceTypes.fromThis
            };

            var docTypes = new List<DocumentTypes> {
                DocumentTypes.BLC, DocumentTypes.INV, DocumentTypes.ADJ, DocumentTypes.DNT
            };

            // Loads every link whose referenced document is a billing note, invoice, credit note
            // or debit note, then splits them by referenced type below.
            var refs = _context.DocumentReference
                .AsNoTracking()
                .Where(c =>
                    !c.IsDelete
                        && c.CompanyId == _currentProfile.Company.Id
                        && docTypes.Contains(c.ReferenceDocumentType)
                        && refTypes.Contains(c.Type)
            )
            .ToList();


            if (refs.Count() > 0)
            {
                var invRefTo = refs.Where(d => d.ReferenceDocumentType == DocumentTypes.INV).ToList();
                var adjRefTo = refs.Where(d => d.ReferenceDocumentType == DocumentTypes.ADJ).ToList();
                var dntRefTo = refs.Where(d => d.ReferenceDocumentType == DocumentTypes.DNT).ToList();

                // Only links going out from a billing note count toward its status.
                var blcRefTo = refs.Where(d => d.ReferenceDocumentType == DocumentTypes.BLC && d.Type == DocumentReferenceTypes.fromThis).ToList();

                if (invRefTo.Count() > 0)
                {
                    var ids = invRefTo.Select(d => d.ReferenceId);
                    #region INVOICE
                    // Only invoices still partly paid or partly credited can change status.
                    var invs = _context.Invoice.Where(d =>ids.Contains(d.Id)
                     && !d.IsDelete && d.CompanyId == _currentProfile.Company.Id && (
                     d.Status == InvoiceStatus.IsPartialPaid ||
                     d.Status == InvoiceStatus.IsPartialCredit
                    )).ToList();
                    #endregion INVOICE
                    #region Check For RE, REC, CNDN

                    // Credit and debit notes link to the invoice as toThis, billing notes and full
                    // receipts as fromThis, and receipts also as toThis; each case is kept in its
                    // own list.
                    var refCNDN = invRefTo.Where(d => d.Type == DocumentReferenceTypes.toThis &&
                    (
                        d.DocumentType == DocumentTypes.ADJ ||
                        d.DocumentType == DocumentTypes.DNT)
                    ).ToList();

                    var refBLC = invRefTo.Where(d => d.Type == DocumentReferenceTypes.fromThis && d.DocumentType == DocumentTypes.BLC).ToList();
                    var refREC = invRefTo.Where(d => d.Type == DocumentReferenceTypes.fromThis && d.DocumentType == DocumentTypes.REC).ToList();
                    var refRE = invRefTo.Where(d => d.Type == DocumentReferenceTypes.toThis && d.DocumentType == DocumentTypes.REC).ToList();
                    #endregion

                    if (invs.Count() > 0)
                    {
                        if (refRE.Count() > 0 || refREC.Count() > 0 || refCNDN.Count() > 0 || refBLC.Count() > 0)
                        {
                            invs.ForEach(d =>
                            {
                                bool invCanDelete =
                                    refRE.Where(r => r.ReferenceId == d.Id).Count() > 0;
                                bool invFullCanDelete =
                                    refREC.Where(r => r.ReferenceId == d.Id).Count() > 0;

                                bool invCanNull =
                                 refCNDN.Where(r => r.ReferenceId == d.Id).Count() > 0;
                                bool invFullCanNull =
                                refBLC.Where(r => r.ReferenceId == d.Id).Count() > 0;

                                // A receipt link of either direction moves a partly paid invoice
                                // to IsFullPaid; only without one does a note or billing note link
                                // make it IsPartialCredit. An invoice with both a credit note and
                                // a receipt therefore ends IsFullPaid, and IsPartialCredit moves
                                // only on a receipt link.
                                if (d.Status == InvoiceStatus.IsPartialPaid && (invCanDelete || invFullCanDelete))
                                {
                                    d.Status = InvoiceStatus.IsFullPaid;
                                }
                                else if (d.Status == InvoiceStatus.IsPartialPaid && (invCanNull || invFullCanNull))
                                {
                                    d.Status = InvoiceStatus.IsPartialCredit;
                                }
                                else if (d.Status == InvoiceStatus.IsPartialCredit && (invCanDelete || invFullCanDelete))
                                {
                                    d.Status = InvoiceStatus.IsFullPaid;
                                }
                            });
                        }
                    }
                }

                if (adjRefTo.Count() > 0)
                {
                    var ids = adjRefTo.Select(d => d.ReferenceId);
                    #region CNDN
                    // Credit notes follow the same rule with billing note and receipt links that
                    // go out from them.
                    var adjs = _context.CreditNote.Where(d => ids.Contains(d.Id)
                     && !d.IsDelete && d.CompanyId == _currentProfile.Company.Id && (
                     d.Status == CreditNoteStatus.IsPartialPaid ||
                     d.Status == CreditNoteStatus.IsPartialCredit
                    )).ToList();
                    #endregion CNDN
                    #region Check For RE

                    var refBLC = adjRefTo.Where(d => d.Type == DocumentReferenceTypes.fromThis && d.DocumentType == DocumentTypes.BLC);

                    var refREC = adjRefTo.Where(d => d.Type == DocumentReferenceTypes.fromThis && d.DocumentType == DocumentTypes.REC);

                    #endregion

                    if (adjs.Count() > 0)
                    {
                        if (refBLC.Count() > 0 || refREC.Count() > 0)
                        {
                            adjs.ForEach(d =>
                            {
                                bool adjCan =
                                refBLC.Where(r => r.ReferenceId == d.Id).Count() > 0;
                                bool adjFullCanDelete =
                                refREC.Where(r => r.ReferenceId == d.Id).Count() > 0;

                                // A receipt link gives IsFullPaid before a billing note link is
                                // checked, so a note with both ends fully paid.
                                if (d.Status == CreditNoteStatus.IsPartialPaid && adjFullCanDelete)
                                {
                                    d.Status = CreditNoteStatus.IsFullPaid;
                                }
                                else if (d.Status == CreditNoteStatus.IsPartialPaid && adjCan)
                                {
                                    d.Status = CreditNoteStatus.IsPartialCredit;
                                }
                                else if (d.Status == CreditNoteStatus.IsPartialCredit && adjFullCanDelete)
                                {
                                    d.Status = CreditNoteStatus.IsFullPaid;
                                }
                            });
                        }
                    }
                }

                if (dntRefTo.Count() > 0)
                {
                    var ids = dntRefTo.Select(d => d.ReferenceId);
                    #region DNT
                    // Debit notes use the same two link kinds and the same precedence as credit
                    // notes.
                    var dnts = _context.DebitNote.Where(d => ids.Contains(d.Id)
                     && !d.IsDelete && d.CompanyId == _currentProfile.Company.Id && (
                     d.Status == DebitNoteStatus.IsPartialPaid ||
                     d.Status == DebitNoteStatus.IsPartialCredit
                    )).ToList();
                    #endregion DNT
                    #region Check For RE

                    var refBLC = dntRefTo.Where(d => d.Type == DocumentReferenceTypes.fromThis && d.DocumentType == DocumentTypes.BLC);

                    var refREC = dntRefTo.Where(d => d.Type == DocumentReferenceTypes.fromThis && d.DocumentType == DocumentTypes.REC);

                    #endregion

                    if (dnts.Count() > 0)
                    {
                        if (refBLC.Count() > 0 || refREC.Count() > 0)
                        {
                            dnts.ForEach(d =>
                            {
                                bool dntCanDelete =
                                refBLC.Where(r => r.ReferenceId == d.Id).Count() > 0;
                                bool dntFullCanDelete =
                                refREC.Where(r => r.ReferenceId == d.Id).Count() > 0;

                                if (d.Status == DebitNoteStatus.IsPartialPaid && dntFullCanDelete)
                                {
                                    d.Status = DebitNoteStatus.IsFullPaid;
                                }
                                else if (d.Status == DebitNoteStatus.IsPartialPaid && dntCanDelete)
                                {
                                    d.Status = DebitNoteStatus.IsPartialCredit;
                                }
                                else if (d.Status == DebitNoteStatus.IsPartialCredit && dntFullCanDelete)
                                {
                                    d.Status = DebitNoteStatus.IsFullPaid;
                                }
                            });
                        }
                    }
                }

                if (blcRefTo.Count() > 0)
                {
                    var ids = blcRefTo.Select(d => d.ReferenceId);
                    #region Check For RE
                    var refREC = blcRefTo.Where(d => d.Type == DocumentReferenceTypes.fromThis
                    && d.DocumentType == DocumentTypes.REC);
                    #endregion
                    #region BLC
                    // Billing notes only react to receipts linked from them.
                    var blcs = _context.BillingNote.Where(d => ids.Contains(d.Id)
                     && !d.IsDelete && d.CompanyId == _currentProfile.Company.Id && (
                     d.Status == BillingNoteStatus.IsPartialPaid ||
                     d.Status == BillingNoteStatus.IsPartialCredit
                    )).ToList();
                    #endregion BLC
                    if (blcs.Count() > 0)
                    {
                        if (refREC.Count() > 0)
                        {
                            blcs.ForEach(d =>
                            {

                                bool blcFullCanDelete =
                                refREC.Where(r => r.ReferenceId == d.Id).Count() > 0;

                                // Both partial states go to IsFullPaid when such a receipt link
                                // exists.
                                if (d.Status == BillingNoteStatus.IsPartialPaid && blcFullCanDelete)
                                {
                                    d.Status = BillingNoteStatus.IsFullPaid;
                                }
                                else if (d.Status == BillingNoteStatus.IsPartialCredit && blcFullCanDelete)
                                {
                                    d.Status = BillingNoteStatus.IsFullPaid;
                                }
                            });
                        }
                    }
                }
                // Status changes were made on tracked entities, so one save writes them all; when
                // no links were found, nothing is saved.
                _context.SaveChanges();
            }
        }

    }
}
