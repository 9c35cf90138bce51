/*
 * Turns a business document into a system journal entry and writes it through IJournalLogic.
 * Callers first set the type, date and flag properties, then add debit and credit lines to the
 * shared BookOfAccount list with AddDebit, AddCredit or AddRemainingCollection. Save,
 * PrepareCreateUpdate and ReComplie then share the same finishing steps. They build two-language
 * descriptions with getDescription, drop zero lines, fill in blank line descriptions and add a
 * rounding line with AdjustRound. Void, Delete, VoidPayment and Reset act on entries already
 * stored, and they clear IsSave so a later Save on the same instance does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using Core.Extensions;
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Data.Mongo;
using Dallanix.Data.Resources;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Models;
using Dallanix.Logic.GeneralLedger;
using Dallanix.Logic.GeneralLedger.Interfaces;
using Dallanix.Logic.Interfaces;
using Dallanix.CurrentProfile;

namespace Dallanix.Logic.GeneralLedger
{
    /// <summary>
    /// Keeps state across calls. Lines build up in BookOfAccount, and the flags IsSave,
    /// IsBLAccountingRule and IsPurchaseVATExtra shape what later calls produce. An instance is
    /// meant for one document at a time.
    /// </summary>
    public class BookAccountService<T, TJson> : IBookOfAccountService<T, TJson>
        where T : IDocument
        where TJson : IMongoDocument
    {
        /// <summary>
        /// Passed in by the constructor and not read anywhere in this class.
        /// </summary>
        private IDataHandler<BookOfAccount> _bookOfAccountDataHandler;
        /// <summary>
        /// Every read and write of journal entries goes through this: lookup, create, update, void
        /// and delete.
        /// </summary>
        private IJournalLogic _journalEntryLogic;
        /// <summary>
        /// The lines of the entry being built. Save, PrepareCreateUpdate and ReComplie replace this
        /// list with a filtered copy, so a reference taken before one of those calls can end up
        /// pointing at the old list.
        /// </summary>
        public List<BookOfAccount> BookOfAccount { get; set; }
        /// <summary>
        /// Becomes the entry's DocumentType, and getDescription receives it as documentTypes to
        /// pick wording inside a business type, such as PurchaseAwait against PurchasesPayment.
        /// </summary>
        public DocumentTypes GLdocumentType { get; set; }
        /// <summary>
        /// Becomes the entry's ReferenceDocumentType, and getDescription switches on it to pick the
        /// description family.
        /// </summary>
        public DocumentTypes BusinessDocumentType { get; set; }
        /// <summary>
        /// AdjustRound posts the balancing difference to this chart whenever total debits and total
        /// credits differ after rounding.
        /// </summary>
        public long AdjustRoundingChartId { get; set; }
        /// <summary>
        /// Stamped on entries built by Save, PrepareCreateUpdate and ReComplie. The
        /// DepreciationJournal description also reads its month from here. Reset uses the
        /// document's PublishedOn instead.
        /// </summary>
        public DateTime DocumentDate { get; set; }
        /// <summary>
        /// Starts true. Void, Delete, VoidPayment and Reset set it to false, after which Save
        /// returns 1 without writing anything.
        /// </summary>
        public bool IsSave { get; set; }
        /// <summary>
        /// Set by SetBLAccountingDocument. For a TaxInvoice that is not Approved, a true value
        /// moves the description from the cash or credit wording to the payment wording.
        /// </summary>
        public bool IsBLAccountingRule { get; set; }
        /// <summary>
        /// Passed to UpdateSystemJournalEntry by Save in update mode. In getDescription it replaces
        /// the usual ExpenseList and Purchase wording with the unclaimed-VAT text, and switches
        /// BatchTaxFiling to its paid text.
        /// </summary>
        public bool IsPurchaseVATExtra { get; set; }
        /// <summary>
        /// Starts with an empty line list and with IsSave true, so Save writes by default until a
        /// void, delete or reset call clears the flag.
        /// </summary>
        public BookAccountService(IDataHandler<BookOfAccount> bookOfAccountDataHandler, IJournalLogic journalEntryLogic)
        {
            this._bookOfAccountDataHandler = bookOfAccountDataHandler;
            this._journalEntryLogic = journalEntryLogic;
            this.BookOfAccount = new List<BookOfAccount>();
            this.IsSave = true;
        }
        /// <summary>
        /// Appends a debit line with the value passed through ToRounding(2). When the descriptions
        /// are left empty, the finishing step later fills them with the document-level text.
        /// </summary>
        public void AddDebit(IDocumentModel<T, TJson> document, long chartOfAccountId, decimal value, string descriptionTH = "", string descriptionEN = "")
        {
            this.BookOfAccount.Add(new BookOfAccount
            {
                ChartOfAccountId = chartOfAccountId,
                DebitCredit = FinancialTransactionType.Debit,
                Value = value.ToRounding(2),
                Description = descriptionTH,
                DescriptionForeign = descriptionEN
            });
        }

        /// <summary>
        /// Mirrors AddDebit for the credit side. No check is made against duplicate charts, so two
        /// calls with the same chart produce two separate lines.
        /// </summary>
        public void AddCredit(IDocumentModel<T, TJson> document, long chartOfAccountId, decimal value, string descriptionTH = "", string descriptionEN = "")
        {
            this.BookOfAccount.Add(new BookOfAccount
            {
                DebitCredit = FinancialTransactionType.Credit,
                ChartOfAccountId = chartOfAccountId,
                Value = value.ToRounding(2),
                Description = descriptionTH,
                DescriptionForeign = descriptionEN
            });
        }
        /// <summary>
        /// Reports whether the stored system entry for the referenced document has any line on the
        /// given cash-on-hand chart. It returns false when there is no such entry, and also when
        /// the lookup or the scan throws.
        /// </summary>
        public bool IsContainCashOnHand(long referenceId, DocumentTypes referenceDocumentType, long cashOnHandChartOfAccountId)
        {
            bool ret = false;
            try
            {
                var SystemJournalEntry = _journalEntryLogic.GetSystemJournalEntry(referenceId, referenceDocumentType);
                if(SystemJournalEntry != null)
                {
                    // Only the chart id is compared. The line's debit or credit side and its value
                    // do not matter.
                    var cashOnHand = SystemJournalEntry.BookOfAccounts.Where(b => b.ChartOfAccountId == cashOnHandChartOfAccountId).FirstOrDefault();
                    if(cashOnHand != null)
                        ret = true;
                }
                return ret;
            }
            catch
            {
                // Any exception ends up here, so the caller cannot tell a failure from a real "no
                // cash line" answer.
                return ret;
            }
        }
        /// <summary>
        /// Must be called before Save or getDescription for a TaxInvoice when billing-note
        /// accounting matters. IsBLAccountingRule becomes true exactly when a system entry exists
        /// for the billing note.
        /// </summary>
        public void SetBLAccountingDocument(long billingNoteId)
        {
            var BLJournalEntry = _journalEntryLogic.GetSystemJournalEntry(billingNoteId, DocumentTypes.BillingNote);
            IsBLAccountingRule = BLJournalEntry != null;
        }
        /// <summary>
        /// Posts the lines that explain the gap between the grand total and what was collected,
        /// withheld or deducted. The deduction line is chosen by PaymentDeductionType and the
        /// leftover line by RemainingCollectedType. The system chart map must hold every
        /// ChartOfAccountGLSystems key used on the path taken, or the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public void AddRemainingCollection(IPayableDocument document, IDictionary<int, long> systemChartOfAccounts, decimal grandTotal, string descriptionTH = "", string descriptionEN = "")
        {
            var result = false;
            // Example: a grand total of 1000 with Collected 950 and PaymentWithHeld 30 leaves 20.
            // A deduction of 10 then brings it down to 10.
            var remainingCollected = grandTotal - document.Collected.ToRounding(2) - document.PaymentWithHeld.ToRounding(2);

            if (document.DeductionAmount != null)
                remainingCollected -= document.DeductionAmount.Value.ToRounding(2);

            // When DeductionAmount has a value, PaymentDeductionType must have one too, because
            // .Value on an empty nullable throws InvalidOperationException.
            if (document.DeductionAmount != null)
            {
                // Writes the rounded deduction back onto the caller's document, so the document
                // changes as a side effect of this call.
                document.DeductionAmount = document.DeductionAmount.Value.ToRounding(2);
                // Each known deduction type debits its own system chart with the full deduction.
                // Deduction types not listed here post nothing and leave result false.
                switch (document.PaymentDeductionType.Value)
                {
                    //เสียค่าธรรมเนียม
                    case DeductionType.HandlingFee:
                        AddDebit(null, systemChartOfAccounts[(int)ChartOfAccountGLSystems.HandlingFee], document.DeductionAmount.Value, descriptionTH, descriptionEN);
                        break;

                    //เสียภาษี ณ.ที่จ่าย
                    case DeductionType.TaxWithholding:
                        AddDebit(null, systemChartOfAccounts[(int)ChartOfAccountGLSystems.TaxDeductAtSourcePaid], document.DeductionAmount.Value, descriptionTH, descriptionEN);
                        break;

                    //ส่วนลดจ่าย
                    case DeductionType.DiscountPaid:
                        AddDebit(null, systemChartOfAccounts[(int)ChartOfAccountGLSystems.DiscountOut], document.DeductionAmount.Value, descriptionTH, descriptionEN);
                        break;

                    //เสียดอกเบี้ย
                    case DeductionType.InterestToPay:
                        // A zero leftover skips the refund arithmetic and debits cash with the
                        // plain deduction.
                        if (remainingCollected != 0)
                        {

                            // Only a Refund leftover merges with the interest deduction into a
                            // single net cash line. Every other leftover type debits cash with the
                            // deduction, and the leftover switch below still posts its own line
                            // afterwards.
                            switch (document.RemainingCollectedType)
                            {
                                case RemainingCollectedType.Refund:
                                    // A negative leftover reduces the cash debit. With a deduction
                                    // of 50 and a leftover of -20, t is 30, so cash is debited 30.
                                    // With a leftover of -80, t is -30, so cash is credited 30.
                                    // When t is exactly 0, a zero credit is added, and the
                                    // finishing step later drops it.
                                    if (remainingCollected < 0)
                                    {
                                        var t = document.DeductionAmount.Value - Math.Abs(remainingCollected);
                                        if (t > 0)
                                        {
                                            AddDebit(null, systemChartOfAccounts[(int)ChartOfAccountGLSystems.Cash], Math.Abs(t), descriptionTH, descriptionEN);
                                        }
                                        else
                                        {
                                            AddCredit(null, systemChartOfAccounts[(int)ChartOfAccountGLSystems.Cash], Math.Abs(t), descriptionTH, descriptionEN);
                                        }
                                    }
                                    else
                                    {
                                        // A positive leftover adds to the deduction. With a
                                        // deduction of 50 and a leftover of 20, cash is debited
                                        // 70.
                                        var t = document.DeductionAmount.Value + Math.Abs(remainingCollected);
                                        AddDebit(null, systemChartOfAccounts[(int)ChartOfAccountGLSystems.Cash], Math.Abs(t), descriptionTH, descriptionEN);

                                    }

                                    break;
                                default:
                                    AddDebit(null, systemChartOfAccounts[(int)ChartOfAccountGLSystems.Cash], document.DeductionAmount.Value, descriptionTH, descriptionEN);
                                    break;

                            }
                        }
                        else
                            AddDebit(null, systemChartOfAccounts[(int)ChartOfAccountGLSystems.Cash], document.DeductionAmount.Value, descriptionTH, descriptionEN);
                        // Marks that the interest path has already handled the refund. The Refund
                        // branch below relies on this to avoid a second cash line.
                        result = true;
                        break;

                }
            }
            //ยอดคงเหลือ
            if (remainingCollected != 0)
            {
                // The leftover's sign picks the side. For HandlingFee and Interest a positive
                // leftover is a debit. For Discount and ExchangeRate a positive leftover is a
                // credit. A negative leftover posts its absolute value on the opposite side.
                switch (document.RemainingCollectedType)
                {
                    //เงินทอน
                    case RemainingCollectedType.Refund:
                        // Returning here also skips everything after the switch, which is fine
                        // because nothing follows it in this method.
                        if (result)
                            return;
                        if (remainingCollected > 0)
                            AddDebit(null, systemChartOfAccounts[(int)ChartOfAccountGLSystems.Cash], remainingCollected, descriptionTH, descriptionEN);
                        else
                            AddCredit(null, systemChartOfAccounts[(int)ChartOfAccountGLSystems.Cash], Math.Abs(remainingCollected), descriptionTH, descriptionEN);
                        break;
                    //หักณที่จ่าย
                    case RemainingCollectedType.TaxWithholding:
                    // The two withholding leftover types post no line at all.
                    case RemainingCollectedType.SmartWHTOnline:
                        break;
                    case RemainingCollectedType.HandlingFee:
                        if (remainingCollected > 0)
                            AddDebit(null, systemChartOfAccounts[(int)ChartOfAccountGLSystems.HandlingFee], remainingCollected, descriptionTH, descriptionEN);
                        else
                            AddCredit(null, systemChartOfAccounts[(int)ChartOfAccountGLSystems.HandlingFee], System.Math.Abs(remainingCollected), descriptionTH, descriptionEN);
                        break;
                    //ดอกเบี้ย
                    case RemainingCollectedType.Interest:
                        if (remainingCollected > 0)
                            AddDebit(null, systemChartOfAccounts[(int)ChartOfAccountGLSystems.InterestExpense], remainingCollected, descriptionTH, descriptionEN);
                        else
                            AddCredit(null, systemChartOfAccounts[(int)ChartOfAccountGLSystems.InterestExpense], System.Math.Abs(remainingCollected), descriptionTH, descriptionEN);
                        break;
                    //ส่วนลด
                    case RemainingCollectedType.Discount:
                        // A positive discount leftover credits the Cash chart, not a discount
                        // chart. For example, a leftover of 15 gives a cash credit of 15.
                        if (remainingCollected > 0)
                            AddCredit(null, systemChartOfAccounts[(int)ChartOfAccountGLSystems.Cash], remainingCollected, descriptionTH, descriptionEN);
                        else
                            AddDebit(null, systemChartOfAccounts[(int)ChartOfAccountGLSystems.Cash], System.Math.Abs(remainingCollected), descriptionTH, descriptionEN);
                        break;
                    //กำไรขาดทุนจาก อัตราแลกเปลี่ยน
                    case RemainingCollectedType.ExchangeRate:
                        // Example: a leftover of -4.50 debits ExchangeRateIncome with 4.50.
                        if (remainingCollected > 0)
                            AddCredit(null, systemChartOfAccounts[(int)ChartOfAccountGLSystems.ExchangeRateIncome], remainingCollected, descriptionTH, descriptionEN);
                        else
                            AddDebit(null, systemChartOfAccounts[(int)ChartOfAccountGLSystems.ExchangeRateIncome], Math.Abs(remainingCollected), descriptionTH, descriptionEN);
                        break;

                }
            }
        }
        /// <summary>
        /// Runs the same finishing steps as Save but only builds the entry. In Add mode it goes
        /// into the first list, and in any other mode into the second. The caller then passes the
        /// list to SaveByYearMonth with the same mode.
        /// </summary>
        public Tuple<List<JournalEntry>, List<JournalEntry>> PrepareCreateUpdate(IDocumentModel<T, TJson> document, CreateUpdateMode mode)
        {
            List<JournalEntry> systemEntries = new List<JournalEntry>();
            List<JournalEntry> updateSystemEntries = new List<JournalEntry>();
            string descTH = string.Empty;
            string descEN = string.Empty;
            // Only Purchase and ExpenseList take their payment method from the document here.
            // Every other type uses Other, which matters only for the payment-wording branches of
            // getDescription.
            if (document.Current is Purchase)
            {
                var docPurchase = document.Current as Purchase;
                PaymentMethod paymentMethod = docPurchase.MethodPayment.HasValue ? docPurchase.MethodPayment.Value : PaymentMethod.Other;
                descTH = getDescription(mode, document.Current, document.CurrentJson, BusinessDocumentType, GLdocumentType, CultureType.LocalLanguage, paymentMethod);
                descEN = getDescription(mode, document.Current, document.CurrentJson, BusinessDocumentType, GLdocumentType, CultureType.ForeignLanguage, paymentMethod);
            }
            else if (document.Current is ExpenseList)
            {
                var docExpense = document.Current as ExpenseList;
                PaymentMethod paymentMethod = docExpense.MethodPayment.HasValue ? docExpense.MethodPayment.Value : PaymentMethod.Other;
                descTH = getDescription(mode, document.Current, document.CurrentJson, BusinessDocumentType, GLdocumentType, CultureType.LocalLanguage, paymentMethod);
                descEN = getDescription(mode, document.Current, document.CurrentJson, BusinessDocumentType, GLdocumentType, CultureType.ForeignLanguage, paymentMethod);
            }
            else
            {
                descTH = getDescription(mode, document.Current, document.CurrentJson, BusinessDocumentType, GLdocumentType, CultureType.LocalLanguage, PaymentMethod.Other);
                descEN = getDescription(mode, document.Current, document.CurrentJson, BusinessDocumentType, GLdocumentType, CultureType.ForeignLanguage, PaymentMethod.Other);
            }
            // Zero-value lines are dropped before the descriptions are filled in and before
            // balancing. A zero line left by the refund arithmetic therefore never reaches the
            // stored entry.
            this.BookOfAccount = this.BookOfAccount.Where(b => b.Value != 0).ToList();
            this.BookOfAccount.ForEach(b =>
            {
                // Lines added with an explicit description keep it. Only blank ones receive the
                // document-level text.
                if (string.IsNullOrEmpty(b.Description))
                {
                    b.Description = descTH;
                    b.DescriptionForeign = descEN;
                }
            });

            // Balancing runs after the zero filter and receives the descriptions directly, so any
            // rounding line it adds already has text.
            AdjustRound(AdjustRoundingChartId, descTH, descEN);
            if (mode == CreateUpdateMode.Add)
            {
                // The entry is always a system document, approved and of the Freedom template. It
                // points back to the business document by id, type and serial.
                JournalEntry journalEntry = new JournalEntry();
                journalEntry.Description = descTH;
                journalEntry.DescriptionForeign = descEN;
                journalEntry.IsSystemDocument = true;
                journalEntry.ReferenceId = document.Current.Id;
                journalEntry.ReferenceDocumentType = this.BusinessDocumentType;
                journalEntry.Reference = document.Current.DocumentSerial;
                journalEntry.DocumentDate = DocumentDate;
                journalEntry.Status = JournalEntryStatus.Approved;
                journalEntry.ContactId = document.Current.ContactId;
                journalEntry.ContactName = document.CurrentJson.ContactName;
                journalEntry.TemplateType = JournalEntryTemplateType.Freedom;
                journalEntry.DocumentType = this.GLdocumentType;
                journalEntry.BookOfAccounts = this.BookOfAccount;
                systemEntries.Add(journalEntry);
            }
            else
            {
                // Built the same way as the Add entry. The only difference is which of the two
                // returned lists it goes into.
                JournalEntry journalEntry = new JournalEntry();
                journalEntry.Description = descTH;
                journalEntry.DescriptionForeign = descEN;
                journalEntry.IsSystemDocument = true;
                journalEntry.ReferenceId = document.Current.Id;
                journalEntry.ReferenceDocumentType = this.BusinessDocumentType;
                journalEntry.Reference = document.Current.DocumentSerial;
                journalEntry.DocumentDate = DocumentDate;
                journalEntry.Status = JournalEntryStatus.Approved;
                journalEntry.ContactId = document.Current.ContactId;
                journalEntry.ContactName = document.CurrentJson.ContactName;
                journalEntry.TemplateType = JournalEntryTemplateType.Freedom;
                journalEntry.DocumentType = this.GLdocumentType;
                journalEntry.BookOfAccounts = this.BookOfAccount;
                updateSystemEntries.Add(journalEntry);
            }
            // Exactly one of the two lists holds an entry and the other is empty.
            return new Tuple<List<JournalEntry>, List<JournalEntry>>(systemEntries, updateSystemEntries);
        }
        /// <summary>
        /// Persists an entry list from PrepareCreateUpdate. Add mode creates the entries; any other
        /// mode uses the year-month update path. It returns the count of the second list in the
        /// tuple the journal logic returns.
        /// </summary>
        public int SaveByYearMonth(List<JournalEntry> document, CreateUpdateMode mode)
        {
            if (mode == CreateUpdateMode.Add)
            {
                var ret = this._journalEntryLogic.CreateJournalEntry(document);
                return ret.Item2.Count;
            }
            else
            {
                var ret = this._journalEntryLogic.UpdateSystemJournalEntryByYearMonth(document);
                return ret.Item2.Count;
            }
        }
        /// <summary>
        /// Builds the single system entry from the current lines and writes it at once. Add mode
        /// creates it. Any other mode updates the stored system entry, with IsPurchaseVATExtra
        /// passed along.
        /// </summary>
        public int Save(IDocumentModel<T, TJson> document, CreateUpdateMode mode)
        {
            // An earlier Void, Delete, VoidPayment or Reset on this instance makes this return 1
            // without building or writing anything.
            if (!this.IsSave)
                return 1;

            List<JournalEntry> entities = new List<JournalEntry>();
            string descTH = string.Empty;
            string descEN = string.Empty;
            // The description choice here matches PrepareCreateUpdate step for step. The two
            // methods differ only in whether the entry is written.
            if (document.Current is Purchase)
            {
                var docPurchase = document.Current as Purchase;
                PaymentMethod paymentMethod = docPurchase.MethodPayment.HasValue ? docPurchase.MethodPayment.Value : PaymentMethod.Other;
                descTH = getDescription(mode, document.Current, document.CurrentJson, BusinessDocumentType, GLdocumentType, CultureType.LocalLanguage, paymentMethod);
                descEN = getDescription(mode, document.Current, document.CurrentJson, BusinessDocumentType, GLdocumentType, CultureType.ForeignLanguage, paymentMethod);
            }
            else if (document.Current is ExpenseList)
            {
                var docExpense = document.Current as ExpenseList;
                PaymentMethod paymentMethod = docExpense.MethodPayment.HasValue ? docExpense.MethodPayment.Value : PaymentMethod.Other;
                descTH = getDescription(mode, document.Current, document.CurrentJson, BusinessDocumentType, GLdocumentType, CultureType.LocalLanguage, paymentMethod);
                descEN = getDescription(mode, document.Current, document.CurrentJson, BusinessDocumentType, GLdocumentType, CultureType.ForeignLanguage, paymentMethod);
            }
            else
            {
                descTH = getDescription(mode, document.Current, document.CurrentJson, BusinessDocumentType, GLdocumentType, CultureType.LocalLanguage, PaymentMethod.Other);
                descEN = getDescription(mode, document.Current, document.CurrentJson, BusinessDocumentType, GLdocumentType, CultureType.ForeignLanguage, PaymentMethod.Other);
            }
            // Once this reassignment runs, BookOfAccount is the filtered copy, and the entry below
            // takes that copy as its lines.
            this.BookOfAccount = this.BookOfAccount.Where(b => b.Value != 0).ToList();
            this.BookOfAccount.ForEach(b =>
            {
                if (string.IsNullOrEmpty(b.Description))
                {
                    b.Description = descTH;
                    b.DescriptionForeign = descEN;
                }
            });

            AdjustRound(AdjustRoundingChartId, descTH, descEN);
            if (mode == CreateUpdateMode.Add)
            {
                JournalEntry journalEntry = new JournalEntry();
                journalEntry.Description = descTH;
                journalEntry.DescriptionForeign = descEN;
                journalEntry.IsSystemDocument = true;
                journalEntry.ReferenceId = document.Current.Id;
                journalEntry.ReferenceDocumentType = this.BusinessDocumentType;
                journalEntry.Reference = document.Current.DocumentSerial;
                journalEntry.DocumentDate = DocumentDate;
                journalEntry.Status = JournalEntryStatus.Approved;
                journalEntry.ContactId = document.Current.ContactId;
                journalEntry.ContactName = document.CurrentJson.ContactName;
                journalEntry.TemplateType = JournalEntryTemplateType.Freedom;
                journalEntry.DocumentType = this.GLdocumentType;
                journalEntry.BookOfAccounts = this.BookOfAccount;
                entities.Add(journalEntry);
                // The returned number is the count of the second list in the tuple from
                // CreateJournalEntry.
                var ret = this._journalEntryLogic.CreateJournalEntry(entities);
                return ret.Item2.Count;
            }
            else
            {
                JournalEntry journalEntry = new JournalEntry();
                journalEntry.Description = descTH;
                journalEntry.DescriptionForeign = descEN;
                journalEntry.IsSystemDocument = true;
                journalEntry.ReferenceId = document.Current.Id;
                journalEntry.ReferenceDocumentType = this.BusinessDocumentType;
                journalEntry.Reference = document.Current.DocumentSerial;
                journalEntry.DocumentDate = DocumentDate;
                journalEntry.Status = JournalEntryStatus.Approved;
                journalEntry.ContactId = document.Current.ContactId;
                journalEntry.ContactName = document.CurrentJson.ContactName;
                journalEntry.TemplateType = JournalEntryTemplateType.Freedom;
                journalEntry.DocumentType = this.GLdocumentType;
                journalEntry.BookOfAccounts = this.BookOfAccount;
                entities.Add(journalEntry);
                // The update path takes the VAT flag, unlike the create path above.
                var ret = this._journalEntryLogic.UpdateSystemJournalEntry(entities, IsPurchaseVATExtra);
                return ret.Item2.Count;
            }
        }
        /// <summary>
        /// Voids the system entries of one referenced document. Clearing IsSave first stops a later
        /// Save from posting the document again.
        /// </summary>
        public int Void(DocumentTypes ReferenDocumentType, long ReferenDocumentId)
        {
            this.IsSave = false;
            var ret = this._journalEntryLogic.VoidSystemJournalEntry(ReferenDocumentType, new[] { ReferenDocumentId });
            return ret.Item2.Count;
        }
        /// <summary>
        /// Deletes the system entries of one referenced document and, like Void, turns off later
        /// saves.
        /// </summary>
        public int Delete(DocumentTypes ReferenDocumentType, long ReferenDocumentId)
        {
            this.IsSave = false;
            var ret = this._journalEntryLogic.DeleteSystemJournalEntry(ReferenDocumentType, new[] { ReferenDocumentId });
            return ret.Item2.Count;
        }
        /// <summary>
        /// Voids the payment entries of a referenced document. The GL type and the business type
        /// are passed separately, and later saves are turned off as in Void.
        /// </summary>
        public int VoidPayment(DocumentTypes JVDocumentType, DocumentTypes ReferenDocumentType, long ReferenDocumentId)
        {
            this.IsSave = false;
            var ret = this._journalEntryLogic.VoidPayment(JVDocumentType, ReferenDocumentType, new[] { ReferenDocumentId });
            return ret.Item2.Count;
        }
        /// <summary>
        /// Overwrites the stored system entry with the current lines as they stand. It writes no
        /// descriptions, does not drop zero lines and does not balance rounding. It dates the entry
        /// with PublishedOn, always passes false for the VAT flag and turns off later saves.
        /// </summary>
        public int Reset(IDocumentModel<T, TJson> document)
        {
            this.IsSave = false;
            List<JournalEntry> entities = new List<JournalEntry>();

            JournalEntry journalEntry = new JournalEntry();
            journalEntry.IsSystemDocument = true;
            journalEntry.ReferenceId = document.Current.Id;
            journalEntry.ReferenceDocumentType = this.BusinessDocumentType;
            journalEntry.Reference = document.Current.DocumentSerial;
            journalEntry.DocumentDate = document.Current.PublishedOn;
            journalEntry.Status = JournalEntryStatus.Approved;
            journalEntry.ContactId = document.Current.ContactId;
            journalEntry.ContactName = document.CurrentJson.ContactName;
            journalEntry.TemplateType = JournalEntryTemplateType.Freedom;
            journalEntry.DocumentType = this.GLdocumentType;
            // Lines are taken as they stand, so a line with an empty description keeps it.
            journalEntry.BookOfAccounts = this.BookOfAccount;
            entities.Add(journalEntry);
            var ret = this._journalEntryLogic.UpdateSystemJournalEntry(entities, false);
            return ret.Item2.Count;
        }
        /// <summary>
        /// Picks a resource text by business type, then by GL type, document status, flags and
        /// payment method, and formats it with the serial, contact and similar values. Void mode
        /// always returns the void text. The Mongo document must be a MongoDocument, because it is
        /// cast directly. A combination that no branch covers returns an empty string.
        /// </summary>
        public string getDescription(CreateUpdateMode mode, IDocument document, IMongoDocument mongoDocument, DocumentTypes ReferenDocumentType, DocumentTypes documentTypes, CultureType cultureType, PaymentMethod paymentMethod = PaymentMethod.Other)
        {
            string description = string.Empty;

            if (mode != CreateUpdateMode.Void)
            {
                string contactName = mongoDocument.ContactName;
                string docNo = document.DocumentSerial;
                // Read before the switch for the Purchase and CreditNoteWithPayment wording. A
                // null list simply leaves the product word empty.
                var productItem = ((MongoDocument)mongoDocument).ProductItems;

                string Service_OtherProduct = string.Empty;

                // A missing deposit type counts as Normal, so only an explicit Yes selects the
                // deposit wording.
                DepositDocumentType depositDocumentType = ((MongoDocument)mongoDocument).DepositDocumentType.HasValue ? ((MongoDocument)mongoDocument).DepositDocumentType.Value : DepositDocumentType.Normal;

                switch (ReferenDocumentType)
                {
                    //ใบแจ้งหนี้
                    case DocumentTypes.BillingNote:
                        // Billing notes use only two texts: deposit, or the credit-invoice text
                        // for everything else.
                        if (depositDocumentType == DepositDocumentType.Yes)
                            description = string.Format(LblGeneralLedger.ResourceManager.TranslateResource("DepositDescription", cultureType), docNo, contactName);
                        else
                            description = string.Format(LblGeneralLedger.ResourceManager.TranslateResource("InvoieCreditDescription", cultureType), docNo, contactName);
                        break;
                    //ใบกำกับภาษี
                    case DocumentTypes.TaxInvoice:
                        // Cash, NotCredit and CreditCard count as cash-like and select the cash or
                        // payment text. Any other credit type selects the credit-invoice text.
                        var cash = ((MongoDocument)mongoDocument).CreditType;
                        if (depositDocumentType == DepositDocumentType.Yes)
                            description = string.Format(LblGeneralLedger.ResourceManager.TranslateResource("DepositDescription", cultureType), docNo, contactName);
                        else if (document.StatusInt != (int)DocumentStatus.Approved && !IsBLAccountingRule)
                        {
                            // Reached when the invoice is not Approved and IsBLAccountingRule is
                            // false. A cash-like invoice gets the cash-invoice text.
                            if (cash == CreditTypes.Cash || cash == CreditTypes.NotCredit || cash == CreditTypes.CreditCard)
                                description = string.Format(LblGeneralLedger.ResourceManager.TranslateResource("InvoieCashDescription", cultureType), docNo, contactName);
                            else
                                description = string.Format(LblGeneralLedger.ResourceManager.TranslateResource("InvoieCreditDescription", cultureType), docNo, contactName);
                        }
                        else
                        {
                             // Reached when the invoice is Approved or billing-note accounting
                             // applies. Cash-like invoices get the payment text here instead.
                             if (cash == CreditTypes.Cash || cash == CreditTypes.NotCredit || cash == CreditTypes.CreditCard)
                                description = string.Format(LblGeneralLedger.ResourceManager.TranslateResource("InvoiePaymentDescription", cultureType), docNo, contactName);
                            else
                                description = string.Format(LblGeneralLedger.ResourceManager.TranslateResource("InvoieCreditDescription", cultureType), docNo, contactName);
                        }
                        break;
                    //ใบเสร็จรับเงิน
                    case DocumentTypes.Receipt:
                        // The base text comes first. Referenced invoice, credit-note and
                        // debit-note serials are then appended after " Ref:".
                        description = string.Format(LblGeneralLedger.ResourceManager.TranslateResource("ReceiptDescription", cultureType), docNo, contactName);
                        if (document.DocumentReferences != null)
                        {
                            // Only references to TaxInvoice, CreditNote or DebitNote are kept, and
                            // they are sorted by their own DocumentType.
                            var invoices = document.DocumentReferences.Where(i => i.ReferenceDocumentType == DocumentTypes.TaxInvoice || i.ReferenceDocumentType == DocumentTypes.CreditNote || i.ReferenceDocumentType == DocumentTypes.DebitNote).OrderBy(o => o.DocumentType).ToList();
                            if (invoices != null && invoices.Count > 0)
                            {
                                description += " Ref:";
                                for (int j = 0; j < invoices.Count; j++)
                                {
                                    // The first 100 references, indexes 0 to 99, are listed in
                                    // full. After that only the last one is added with a "...#"
                                    // prefix. With 102 references, 100 serials appear, followed by
                                    // "...#" and the 102nd serial.
                                    if (j <= 99)
                                        description += " #" + invoices[j].ReferenceDocumentSerial;
                                    else if (j > 99 && j == invoices.Count - 1)
                                        description += "...#" + invoices[j].ReferenceDocumentSerial;
                                }
                            }
                        }
                        break;
                    //ใบแจ้งหนี้(ไทย)
                    case DocumentTypes.ThaiQuotation:
                    case DocumentTypes.CashInvoice:
                        // ThaiQuotation and CashInvoice share this branch. A deposit wins first,
                        // and after that Paid status switches the cash-invoice text to the payment
                        // text.
                        if (depositDocumentType == DepositDocumentType.Yes)
                            description = string.Format(LblGeneralLedger.ResourceManager.TranslateResource("DepositDescription", cultureType), docNo, contactName);
                        else
                        {
                            if (document.StatusInt != (int)DocumentStatus.Paid)
                                description = string.Format(LblGeneralLedger.ResourceManager.TranslateResource("CashInvoiceDescription", cultureType), docNo, contactName);
                            else
                                description = string.Format(LblGeneralLedger.ResourceManager.TranslateResource("InvoiePaymentDescription", cultureType), docNo, contactName);
                        }
                        break;
                    //รายจ่าย
                    case DocumentTypes.ExpenseList:
                        // desExpense is the trimmed expense category name of the first product
                        // item in the requested language. When that name is empty it falls back to
                        // the default expense text. When there is no item it stays empty.
                        var mongoDocExpense = (MongoDocument)mongoDocument;
                        var desExpense = string.Empty;
                        if (mongoDocExpense != null)
                        {
                            var productExpense = mongoDocExpense.ProductItems.FirstOrDefault();
                            if (productExpense != null)
                            {
                                if (cultureType == CultureType.LocalLanguage && !string.IsNullOrEmpty(productExpense.ExpenseCategoryNameLocal))
                                    desExpense = productExpense.ExpenseCategoryNameLocal.Trim();
                                else if (cultureType == CultureType.ForeignLanguage && !string.IsNullOrEmpty(productExpense.ExpenseCategoryNameForeign))
                                    desExpense = productExpense.ExpenseCategoryNameForeign.Trim();
                                else
                                    desExpense = LblGeneralLedger.ResourceManager.TranslateResource("ExpenseDescriptionDefault", cultureType);
                            }
                        }
                        // When IsPurchaseVATExtra is set, the description comes from the VAT
                        // wording and GLdocumentType is not used. The expense's entry (posted as
                        // ExpenseCancel, reposted as ExpenseJournal) and its payment (ExpensePaymnet)
                        // take their wording; any other GL type leaves the description empty.
                        if (IsPurchaseVATExtra)
                        {
                            description = string.Format(LblGeneralLedger.ResourceManager.TranslateResource("UnclaimedPurchaseVATDescription", cultureType), contactName, docNo);
                        }
                        else if (documentTypes == DocumentTypes.ExpenseCancel || documentTypes == DocumentTypes.ExpenseJournal)
                        {
                            var reference = string.Empty;

                            if (mongoDocExpense != null && !string.IsNullOrEmpty(mongoDocExpense.Reference))
                                reference = " " + string.Format(LblGeneralLedger.ResourceManager.TranslateResource("ExpenseReferenceDescription", cultureType), mongoDocExpense.Reference);

                            description = string.Format(LblGeneralLedger.ResourceManager.TranslateResource("ExpenseDescription", cultureType), desExpense, reference, contactName, docNo);
                        }
                        else if (documentTypes == DocumentTypes.ExpensePaymnet)
                        {
                            switch (paymentMethod)
                            {
                                case PaymentMethod.Cash:
                                case PaymentMethod.Other:
                                case PaymentMethod.CreditCardDebitCard:
                                case PaymentMethod.SmartWHT:
                                case PaymentMethod.DirectTransferBankTransfer:
                                case PaymentMethod.BankTransfer:
                                case PaymentMethod.PettyCash:
                                case PaymentMethod.OtherChannel:
                                    description = string.Format(LblGeneralLedger.ResourceManager.TranslateResource("ExpenseCashPaidDescription", cultureType), desExpense, contactName, docNo);
                                    break;
                                // The cheque cases are the only ones that cast to ExpenseList to read
                                // CheckNumber. Any other document type here throws
                                // InvalidCastException.
                                case PaymentMethod.Credited:
                                case PaymentMethod.Cheque:
                                    var doc2 = (ExpenseList)document;
                                    description = string.Format(LblGeneralLedger.ResourceManager.TranslateResource("ExpenseChequePaidDescription", cultureType), doc2.CheckNumber, desExpense, contactName, docNo);
                                    break;
                                case PaymentMethod.Credit:
                                case PaymentMethod.CreditCard:
                                    description = string.Format(LblGeneralLedger.ResourceManager.TranslateResource("ExpenseCreditCardPaidDescription", cultureType), desExpense, contactName, docNo);
                                    break;
                            }
                        }
                        break;
                    //ใบหัก ณ ที่จ่าย
                    case DocumentTypes.WithholdingTax:
                        // Withholding tax documents use only the serial, with no contact name.
                        description = string.Format(LblGeneralLedger.ResourceManager.TranslateResource("WithHoldingTaxDescription", cultureType), docNo);
                        break;
                    //ซื้อ
                    case DocumentTypes.Purchase:
                    case DocumentTypes.PurchaseOrder:
                        // Only the first product item's type sets the product word: Service,
                        // Expense, or any other type as Product.
                        if (productItem != null && productItem.Count > 0)
                        {
                            if (productItem[0].Type == ProductTypes.Service)
                            {
                                Service_OtherProduct += LblGeneralLedger.ResourceManager.TranslateResource("Service", cultureType);
                            }
                            else if (productItem[0].Type == ProductTypes.Expense)
                            {
                                Service_OtherProduct += LblGeneralLedger.ResourceManager.TranslateResource("OtherProduct", cultureType);
                            }
                            else
                            {
                                Service_OtherProduct += LblGeneralLedger.ResourceManager.TranslateResource("Product", cultureType);
                            }
                        }

                        // The VAT flag takes priority over the GL type for purchases too.
                        if (IsPurchaseVATExtra)
                        {
                            description = string.Format(LblGeneralLedger.ResourceManager.TranslateResource("UnclaimedPurchaseVATDescription", cultureType), contactName, docNo);
                        }
                        else if (documentTypes == DocumentTypes.PurchaseAwait)
                        {
                            // description is still empty at this point, so the reference part
                            // becomes a single space plus the reference text. That string is then
                            // the second argument of the purchase text.
                            var reference = ((MongoDocument)mongoDocument).Reference;

                            if (!string.IsNullOrEmpty(reference))
                            {
                                description += " " + string.Format(LblGeneralLedger.ResourceManager.TranslateResource("ExpenseReferenceDescription", cultureType), reference);
                            }

                            description = string.Format(LblGeneralLedger.ResourceManager.TranslateResource("PurchaseDescription", cultureType), Service_OtherProduct, description, contactName, docNo);
                        }
                        else if (documentTypes == DocumentTypes.PurchasesPayment)
                        {
                            // Cheque sits with the cash-paid group for purchases, while ChequePaid
                            // and Credited use the cheque text. Payment methods not listed leave
                            // the description empty.
                            switch (paymentMethod)
                            {
                                case PaymentMethod.Cash:
                                case PaymentMethod.Other:
                                case PaymentMethod.Cheque:
                                case PaymentMethod.CreditCardDebitCard:
                                case PaymentMethod.SmartWHT:
                                case PaymentMethod.DirectTransferBankTransfer:
                                case PaymentMethod.BankTransfer:
                                case PaymentMethod.PettyCash:
                                case PaymentMethod.OtherChannel:
                                    description = string.Format(LblGeneralLedger.ResourceManager.TranslateResource("PurchaseCashPaidDescription", cultureType), Service_OtherProduct, contactName, docNo);
                                    break;
                                case PaymentMethod.Credited:
                                case PaymentMethod.ChequePaid:
                                    // The cheque number is read from the Purchase type, so these
                                    // two payment methods need the document to be a Purchase or
                                    // the cast throws InvalidCastException.
                                    var doc1 = (Purchase)document;
                                    description = string.Format(LblGeneralLedger.ResourceManager.TranslateResource("PurchaseChequePaidDescription", cultureType), doc1.CheckNumber, Service_OtherProduct, contactName, docNo);
                                    break;
                                case PaymentMethod.Credit:
                                case PaymentMethod.CreditCardPaid:
                                    description = string.Format(LblGeneralLedger.ResourceManager.TranslateResource("PurchaseCreditCardPaidDescription", cultureType), Service_OtherProduct, contactName, docNo);
                                    break;
                            }
                        }
                        break;
                    //เดบิตโน้ต
                    case DocumentTypes.DebitNote:
                        // DocumentReferences is not checked for null in this branch, so a debit
                        // note must carry a reference list or the Where call throws.
                        var invoicestmp = document.DocumentReferences.Where(i => i.ReferenceDocumentType == DocumentTypes.TaxInvoice || i.ReferenceDocumentType == DocumentTypes.CreditNote || i.ReferenceDocumentType == DocumentTypes.DebitNote).OrderBy(o => o.DocumentType).ToList();
                        if (invoicestmp != null && invoicestmp.Count > 0)
                        {
                            for (int j = 0; j < invoicestmp.Count; j++)
                            {
                                if (j <= 99)
                                    description += " #" + invoicestmp[j].ReferenceDocumentSerial;
                                else if (j > 99 && j == invoicestmp.Count - 1)
                                    description += "...#" + invoicestmp[j].ReferenceDocumentSerial;
                            }
                        }
                        // TrimStart removes the leading space of the first " #" before the serial
                        // list goes into the debit-note text. The 100-entry cutoff applies here as
                        // it does for receipts.
                        description = string.Format(LblGeneralLedger.ResourceManager.TranslateResource("DebitNoteDescription", cultureType), docNo, contactName, description.TrimStart());
                        break;
                    //เครดิดโน้ต
                    case DocumentTypes.CreditNote:
                        // For the note's own entry, when there are no matching references, the
                        // description falls back to the document's own Reference.
                        if (documentTypes == DocumentTypes.CreditNote)
                        {
                            // The same filter, sort and 100-entry cutoff as for receipts.
                            // DocumentReferences must not be null here either.
                            var invoices = document.DocumentReferences.Where(i => i.ReferenceDocumentType == DocumentTypes.TaxInvoice || i.ReferenceDocumentType == DocumentTypes.CreditNote || i.ReferenceDocumentType == DocumentTypes.DebitNote).OrderBy(o => o.DocumentType).ToList();
                            if (invoices != null && invoices.Count > 0)
                            {
                                for (int j = 0; j < invoices.Count; j++)
                                {
                                    if (j <= 99)
                                        description += " #" + invoices[j].ReferenceDocumentSerial;
                                    else if (j > 99 && j == invoices.Count - 1)
                                        description += "...#" + invoices[j].ReferenceDocumentSerial;
                                }
                            }
                            else
                                description = !String.IsNullOrWhiteSpace(((MongoDocument)mongoDocument).Reference) ? " #" + ((MongoDocument)mongoDocument).Reference : string.Empty;

                            description = string.Format(LblGeneralLedger.ResourceManager.TranslateResource("CreditNoteDescription", cultureType), docNo, contactName, description.TrimStart());
                        }
                        else if (documentTypes == DocumentTypes.CreditNoteWithPayment)
                        {
                            // The product word is built the same way as for purchases, from the
                            // first item's type.
                            if (productItem != null && productItem.Count > 0)
                            {
                                if (productItem[0].Type == ProductTypes.Service)
                                {
                                    Service_OtherProduct += LblGeneralLedger.ResourceManager.TranslateResource("Service", cultureType);
                                }
                                else if (productItem[0].Type == ProductTypes.Expense)
                                {
                                    Service_OtherProduct += LblGeneralLedger.ResourceManager.TranslateResource("OtherProduct", cultureType);
                                }
                                else
                                {
                                    Service_OtherProduct += LblGeneralLedger.ResourceManager.TranslateResource("Product", cultureType);
                                }
                            }
                            // Only Other, Cheque, CreditCardDebitCard, Credited and Credit produce
                            // a text for credit notes with payment. Cash and every other method
                            // leave the description empty.
                            switch (paymentMethod)
                            {
                                case PaymentMethod.Other:
                                case PaymentMethod.Cheque:
                                case PaymentMethod.CreditCardDebitCard:
                                    description = string.Format(LblGeneralLedger.ResourceManager.TranslateResource("CreditNoteCashPaidDescription", cultureType), Service_OtherProduct, contactName, docNo);
                                    break;
                                case PaymentMethod.Credited:
                                    // Credited needs the document to be a CreditNote so the cheque
                                    // number can be read. Any other type throws
                                    // InvalidCastException.
                                    var doc3 = (CreditNote)document;
                                    description = string.Format(LblGeneralLedger.ResourceManager.TranslateResource("CreditNoteChequePaidDescription", cultureType), doc3.CheckNumber, Service_OtherProduct, contactName, docNo);
                                    break;
                                case PaymentMethod.Credit:
                                    description = string.Format(LblGeneralLedger.ResourceManager.TranslateResource("CreditNoteCreditCardPaidDescription", cultureType), Service_OtherProduct, contactName, docNo);
                                    break;
                            }
                        }
                        break;
                    //การยื่นภาษี ซื้อ-ขาย
                    case DocumentTypes.BatchTaxFiling:
                        // The document must be a BatchTaxFiling. The claim month is formatted as
                        // MM-yyyy, so a March claim shows as 03-yyyy.
                        if (IsPurchaseVATExtra)
                        {
                            description = string.Format(LblGeneralLedger.ResourceManager.TranslateResource("BatchTaxFilingPaidDescription", cultureType), ((BatchTaxFiling)document).ClaimDate.ToString("MM-yyyy"));
                        }
                        else if (documentTypes == DocumentTypes.PurchaseJournal)
                        {
                            description = string.Format(LblGeneralLedger.ResourceManager.TranslateResource("BatchTaxFilingDescription", cultureType), ((BatchTaxFiling)document).ClaimDate.ToString("MM-yyyy"));
                            // Item serials are appended only when the Mongo document really is a
                            // MongoDocument with items, sorted by their DocumentType.
                            if (mongoDocument is MongoDocument && ((MongoDocument)mongoDocument).ProductItems != null)
                            {
                                var productItemFiling = ((MongoDocument)mongoDocument).ProductItems.OrderBy(o => o.DocumentType).ToList();
                                if (productItemFiling != null && productItemFiling.Count > 0)
                                {
                                    description += " Ref:";
                                    for (int j = 0; j < productItemFiling.Count; j++)
                                    {
                                        // The cutoff is smaller here than for receipts. The first
                                        // six items, indexes 0 to 5, are listed, then only the
                                        // last one with "...#". With nine items, six serials
                                        // appear followed by "...#" and the ninth.
                                        if (j <= 5)
                                            description += " #" + productItemFiling[j].DocumentSerial;
                                        else if (j > 5 && j == productItemFiling.Count - 1)
                                            description += "...#" + productItemFiling[j].DocumentSerial;
                                    }
                                }
                            }
                        }
                        else if (documentTypes == DocumentTypes.GeneralJournal)
                        {
                            description = string.Format(LblGeneralLedger.ResourceManager.TranslateResource("BatchTaxFilingHistoryDescription", cultureType), ((BatchTaxFiling)document).ClaimDate.ToString("MM-yyyy"));
                        }
                        break;
                    case DocumentTypes.DepreciationJournal:
                        // Uses the service's DocumentDate, not a value from the document, for the
                        // month shown.
                        description = string.Format(LblGeneralLedger.ResourceManager.TranslateResource("RunDepreciationDescription", cultureType), DocumentDate.ToString("MM-yyyy"));
                        break;
                    //สินทรัพย์ถาวร
                    case DocumentTypes.FixedAsset:
                        // The foreign expense name is used only when the foreign language is asked
                        // for and the name is not empty. Otherwise the local name is used.
                        var expenseDebitName = (cultureType == CultureType.LocalLanguage || string.IsNullOrEmpty(((FixedAsset)document).ExpenseDebitNameForeign)) ? ((FixedAsset)document).ExpenseDebitNameLocal : ((FixedAsset)document).ExpenseDebitNameForeign;
                        var docName = ((FixedAsset)document).Name;

                        // Only Sold and Donated_Broken_Lost get their own wording. Any other asset
                        // status falls back to the serial.
                        if (((FixedAsset)document).Status == FixedAssetStatus.Sold)
                            description = string.Format(LblGeneralLedger.ResourceManager.TranslateResource("FixedAssetSellDescription", cultureType), expenseDebitName, docName);
                        else if (((FixedAsset)document).Status == FixedAssetStatus.Donated_Broken_Lost)
                            description = string.Format(LblGeneralLedger.ResourceManager.TranslateResource("FixedAssetDonateDestroyDescription", cultureType), expenseDebitName, docName);
                        else
                            description = docNo;

                        break;
                    //โอนเงิน
                    case DocumentTypes.PettyCash:
                        // The document must be a BankTransfer whose channels are PettyCash. A
                        // top-up names the target channel, any other transfer names the source
                        // channel, and a missing channel becomes an empty name.
                        var doc = (BankTransfer)document;
                        if (doc.BankTransferType == BankTransferType.TopUp)
                        {
                            var bankTransferTo = (doc.ToBankingChannel == null) ? "" : ((PettyCash)doc.ToBankingChannel).Name;
                            description = string.Format(LblGeneralLedger.ResourceManager.TranslateResource("PettyCashTopupDescription", cultureType), bankTransferTo, doc.Amount);
                        }
                        else
                        {
                            var bankTransferFrom = (doc.FromBankingChannel == null) ? "" : ((PettyCash)doc.FromBankingChannel).Name;
                            description = string.Format(LblGeneralLedger.ResourceManager.TranslateResource("PettyCashTransferDescription", cultureType), bankTransferFrom, doc.Amount);
                        }
                        break;
                    default:
                        // Business types without their own branch are described by their serial
                        // alone.
                        description = docNo;
                        break;
                }
            }
            else
            {
                // Void mode skips every lookup, so none of the casts above run and the Mongo
                // document is not read.
                description = LblGeneralLedger.ResourceManager.TranslateResource("VoidDescription", cultureType);
            }

            return description;
        }
        /// <summary>
        /// Adds one line on the given chart that brings debits and credits into balance. For
        /// example, with debits of 100.00 and credits of 99.99, the chart is credited 0.01. Equal
        /// totals add nothing.
        /// </summary>
        private void AdjustRound(long chartOfAccountId, string descTH, string descEN)
        {
            var debit = this.BookOfAccount.Where(d => d.DebitCredit == FinancialTransactionType.Debit).Sum(d => d.Value);
            var credit = this.BookOfAccount.Where(c => c.DebitCredit == FinancialTransactionType.Credit).Sum(d => d.Value);
            // Both totals are rounded to two places with midpoint away from zero before they are
            // compared, so only differences of at least 0.01 lead to a line.
            debit = Math.Round(debit, 2, MidpointRounding.AwayFromZero);
            credit = Math.Round(credit, 2, MidpointRounding.AwayFromZero);
            if (debit > credit)
            {
                AddCredit(null, chartOfAccountId, debit - credit, descTH, descEN);
            }
            else if (debit < credit)
            {
                AddDebit(null, chartOfAccountId, credit - debit, descTH, descEN);
            }
        }
        /// <summary>
        /// Rebuilds the system entry from the current lines in Edit mode and returns it without
        /// writing it. Unlike Save, it reads the payment method from any IPayableDocument, not only
        /// from Purchase and ExpenseList.
        /// </summary>
        public JournalEntry ReComplie(IDocumentModel<T, TJson> document)
        {
            string descTH = string.Empty;
            string descEN = string.Empty;
            var paymentMethod = PaymentMethod.Other;
            // When the document is not payable the method stays Other, which leads to the
            // cash-paid wording where that branch is reached.
            if (document.Current is IPayableDocument)
            {
                var doc = document.Current as IPayableDocument;
                paymentMethod = doc.MethodPayment.HasValue ? doc.MethodPayment.Value : PaymentMethod.Other;
            }
            descTH = getDescription(CreateUpdateMode.Edit, document.Current, document.CurrentJson, BusinessDocumentType, GLdocumentType, CultureType.LocalLanguage, paymentMethod);
            descEN = getDescription(CreateUpdateMode.Edit, document.Current, document.CurrentJson, BusinessDocumentType, GLdocumentType, CultureType.ForeignLanguage, paymentMethod);
            // The same order as Save: drop zero lines, fill blank descriptions, then balance.
            this.BookOfAccount = this.BookOfAccount.Where(b => b.Value != 0).ToList();
            this.BookOfAccount.ForEach(b =>
            {
                if (string.IsNullOrEmpty(b.Description))
                {
                    b.Description = descTH;
                    b.DescriptionForeign = descEN;
                }
            });

            AdjustRound(AdjustRoundingChartId, descTH, descEN);
            JournalEntry journalEntry = new JournalEntry();
            journalEntry.Description = descTH;
            journalEntry.DescriptionForeign = descEN;
            journalEntry.IsSystemDocument = true;
            journalEntry.ReferenceId = document.Current.Id;
            journalEntry.ReferenceDocumentType = this.BusinessDocumentType;
            journalEntry.Reference = document.Current.DocumentSerial;
            journalEntry.DocumentDate = DocumentDate;
            journalEntry.Status = JournalEntryStatus.Approved;
            journalEntry.ContactId = document.Current.ContactId;
            journalEntry.ContactName = document.CurrentJson.ContactName;
            journalEntry.TemplateType = JournalEntryTemplateType.Freedom;
            journalEntry.DocumentType = this.GLdocumentType;
            journalEntry.BookOfAccounts = this.BookOfAccount;
            // The caller decides what to do with the returned entry. IsSave has no effect on this
            // method.
            return journalEntry;
        }
    }
}
