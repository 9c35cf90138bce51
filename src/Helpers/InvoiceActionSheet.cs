/*
 * Builds the list of status actions offered for an invoice, each entry a pair of a display key and
 * an integer code. InvoiceActionSheet passes the profile, the invoice, its Mongo record and two
 * lists of document references to the base helper, and GetSheet reads them back through the base's
 * underscore fields. GetSheet first derives flags from the Mongo record's credit type,
 * partial-payment method and deposit type. It then switches on the invoice status and sorts the
 * references into receipts, deposit receipts, credit notes and debit notes to decide which entries
 * to add. After the switch, a migrated document has its list passed to a migration status
 * processor, whose actions replace the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dallanix.Data;
using Dallanix.Data.Extensions;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.MigrateProject.Extensions;

namespace Dallanix.Logic.Helpers
{
    /// <summary>
    /// Action-sheet helper for an Invoice with a MongoDocument; the state it reads
    /// (_currentProfile, _document, _mongoDocument, _referencedByMe, _referencedToMe) comes from
    /// the constructor arguments it forwards to the base.
    /// </summary>
    public class InvoiceActionSheet : DocumentActionSheetHelper<Invoice, MongoDocument>
    {
        /// <summary>
        /// Adds no state of its own. Either reference list may be null; GetSheet tests for null
        /// before filtering, except where an earlier condition already implies the list is
        /// non-null.
        /// </summary>
        public InvoiceActionSheet(ICurrentProfile currentProfile, Invoice document, MongoDocument mongoDocument, List<DocumentReference> referencedByMe, List<DocumentReference> referencedToMe) : base (currentProfile, document, mongoDocument, referencedByMe, referencedToMe) { }
        /// <summary>
        /// Returns the entries in the order they are added, which is the order the caller receives
        /// them; a status the switch does not handle yields an empty list before the migration
        /// step.
        /// </summary>
        public override List<KeyValuePair<string, int>> GetSheet()
        {
            // Starts empty, so the default branch and any path that adds nothing return an empty
            // list.
            var result = new List<KeyValuePair<string, int>>();
            // Each status entry pairs the status name passed through ToCamelize with the enum's
            // integer value, so the caller gets both a key and the code to apply.
            var approve = new KeyValuePair<string, int>(((InvoiceStatus.Approved)).ToCamelize(), (int)InvoiceStatus.Approved);
            var draft = new KeyValuePair<string, int>(((InvoiceStatus.Draft)).ToCamelize(), (int)InvoiceStatus.Draft);
            var select = new KeyValuePair<string, int>(((InvoiceStatus.Selected)).ToCamelize(), (int)InvoiceStatus.Selected);
            var cancel = new KeyValuePair<string, int>(((InvoiceStatus.Canceled)).ToCamelize(), (int)InvoiceStatus.Canceled);
            var waiting = new KeyValuePair<string, int>(((InvoiceStatus.Waiting)).ToCamelize(), (int)InvoiceStatus.Waiting);

            // _isCredit, _isCashMode and _isBatch all use the same test: true for any credit type
            // other than CashOrBankingService and CreditCard. The three flags therefore always
            // agree.
            var _isCredit = _mongoDocument.CreditType != CreditTypes.CashOrBankingService && _mongoDocument.CreditType != CreditTypes.CreditCard;
            var _useCashInvoice = _currentProfile.Company.CompanyPreferences.UseCashInvoice;
            var _isCashMode = _mongoDocument.CreditType != CreditTypes.CashOrBankingService && _mongoDocument.CreditType != CreditTypes.CreditCard;
            var _isBatch = _mongoDocument.CreditType != CreditTypes.CashOrBankingService && _mongoDocument.CreditType != CreditTypes.CreditCard;
            // A null PartialPaymentMethod is replaced by the enum's default value before the
            // comparison, so only a stored method above NONE counts as partial payment.
            var _isPartialPayment = (_mongoDocument.PartialPaymentMethod.GetValueOrDefault() > PartialPaymentMethod.NONE);
            // The flags and lists below start false or empty and are filled only in the cases that
            // need them; a case that skips the filtering, or a null _referencedToMe, leaves them
            // at these values.
            var _referencedTo_Has_DepositDoc = false;
            var _referencedTo_Has_ReceiptDoc = false;
            var _referencedTo_Has_CreditNoteDoc = false;
            var _referencedTo_Has_DebitNoteDoc = false;
            var _my_status_HasReceipt_Completed = false;
            var _my_status_HasCreditNote_Completed = false;
            var _my_status_HasDebitNote_Completed = false;
            var refToMe_Deposits = new List<DocumentReference>();
            var refToMe_Receipts = new List<DocumentReference>();
            var refToMe_CreditNotes = new List<DocumentReference>();
            var refToMe_DebitNotes = new List<DocumentReference>();
            var refToMe_PartialDeposits = new List<DocumentReference>();
            var refToMe_PartialDeposits_Approved = new List<DocumentReference>();

            // Credit-type invoices without partial payment; this gates the credit and debit note
            // entries. Example: a non-cash, non-card credit type with PartialPaymentMethod NONE
            // gives true, while the same type with a method above NONE gives false.
            var _isCashCredit = _isCredit && !_isPartialPayment;

            // A null DepositDocumentType makes both flags false. _deposit_type is true for either
            // deposit kind and suppresses the credit note, debit note and partial-receipt entries
            // in several branches.
            var _deposit_type_ap = _mongoDocument.DepositDocumentType.HasValue ? _mongoDocument.DepositDocumentType.Value == DepositDocumentType.ForDeposit : false;
            var _deposit_type_ar = _mongoDocument.DepositDocumentType.HasValue ? _mongoDocument.DepositDocumentType.Value == DepositDocumentType.ForDepositReceipt : false;

            var _deposit_type = _deposit_type_ap || _deposit_type_ar;

            // Each case builds result from scratch. A break inside nested ifs leaves the whole
            // switch: it skips the later checks of that case but still reaches the migration step
            // after the switch.
            switch (_document.Status)
            {
                case InvoiceStatus.Draft:
                    // Only non-deleted references count. Receipts must also be Settlement
                    // references, while credit and debit notes match on document type alone.
                    if (_referencedToMe != null)
                    {
                        refToMe_Receipts = _referencedToMe.Where(c => c.Type == DocumentReferenceTypes.Settlement && c.DocumentType == DocumentTypes.Receipt && c.IsDelete == false).ToList();
                        _referencedTo_Has_ReceiptDoc = refToMe_Receipts.Count > 0;

                        refToMe_CreditNotes = _referencedToMe.Where(c => c.DocumentType == DocumentTypes.CreditNote && c.IsDelete == false).ToList();
                        _referencedTo_Has_CreditNoteDoc = refToMe_CreditNotes.Count > 0;

                        refToMe_DebitNotes = _referencedToMe.Where(c => c.DocumentType == DocumentTypes.DebitNote && c.IsDelete == false).ToList();
                        _referencedTo_Has_DebitNoteDoc = refToMe_DebitNotes.Count > 0;
                    }

                    // Worked example: a credit type other than cash/banking or card,
                    // PartialPaymentMethod NONE, no deposit type and no references gives select,
                    // UpgradeToReceipt, UpgradeToBatchBillingNote, UpgradeToBatchReceipt,
                    // UpgradeToCreditNote, UpgradeToDebitNote, UpgradeToReceiptPartials, approve.
                    // With CreditCard it gives select, ReceivePayment, approve.
                    result = new List<KeyValuePair<string, int>>();
                    result.Add(select);
                    if (_isCashMode)
                    {
                        result.Add(FA.UpgradeToReceipt);
                        if (_isBatch)
                        {
                            result.Add(FA.UpgradeToBatchBillingNote);
                            result.Add(FA.UpgradeToBatchReceipt);
                        }
                        if (_isCashCredit && !_deposit_type)
                        {
                            result.AddRange(new List<KeyValuePair<string, int>>
                        {
                            FA.UpgradeToCreditNote,
                            FA.UpgradeToDebitNote
                        });
                        }
                    }
                    else
                    {
                        // Cash/banking and card invoices get ReceivePayment in place of the
                        // upgrade entries.
                        result.Add(FA.ReceivePayment);
                        if (_isBatch)
                        {
                            result.Add(FA.UpgradeToBatchReceipt);
                            result.Add(FA.UpgradeToBatchBillingNote);
                        }
                    }

                    // The partial-receipt entry is offered only when nothing has been issued
                    // against the invoice yet: no receipt, credit note or debit note references, a
                    // credit-type invoice and no deposit type.
                    if (_referencedTo_Has_ReceiptDoc == false && _referencedTo_Has_CreditNoteDoc == false && _referencedTo_Has_DebitNoteDoc == false && _isCashMode && !_deposit_type)
                    {
                        result.Add(FA.UpgradeToReceiptPartials);
                    }

                    // approve is always the last entry for a Draft invoice.
                    result.Add(approve);
                    break;
                // Selected filters the incoming references exactly as Draft does, then also checks
                // this invoice's own outgoing references for a receipt.
                case InvoiceStatus.Selected:
                    result = new List<KeyValuePair<string, int>>();

                    if (_referencedToMe != null)
                    {
                        refToMe_Receipts = _referencedToMe.Where(c => c.Type == DocumentReferenceTypes.Settlement && c.DocumentType == DocumentTypes.Receipt && c.IsDelete == false).ToList();
                        _referencedTo_Has_ReceiptDoc = refToMe_Receipts.Count > 0;

                        refToMe_CreditNotes = _referencedToMe.Where(c => c.DocumentType == DocumentTypes.CreditNote && c.IsDelete == false).ToList();
                        _referencedTo_Has_CreditNoteDoc = refToMe_CreditNotes.Count > 0;

                        refToMe_DebitNotes = _referencedToMe.Where(c => c.DocumentType == DocumentTypes.DebitNote && c.IsDelete == false).ToList();
                        _referencedTo_Has_DebitNoteDoc = refToMe_DebitNotes.Count > 0;
                    }

                    if (_referencedByMe != null)
                    {
                        // A receipt referenced by this invoice counts whatever its status; only
                        // deletion excludes it.
                        _my_status_HasReceipt_Completed = _referencedByMe.Where(c => c.ReferenceDocumentType == DocumentTypes.Receipt && c.IsDelete == false).Count() > 0;
                    }

                    // A receipt has been issued against the invoice but none is referenced from
                    // it: approve is offered only when an approved debit note and an approved
                    // credit note both exist, and otherwise the list stays empty.
                    if (_referencedTo_Has_ReceiptDoc && _my_status_HasReceipt_Completed == false)
                    {
                        if (_referencedTo_Has_DebitNoteDoc)
                        {
                            if (refToMe_DebitNotes.Where(d => d.DocumentStatus == DocumentStatus.Approved).Count() > 0)
                            {
                                if (_referencedTo_Has_CreditNoteDoc)
                                {
                                    if (refToMe_CreditNotes.Where(d => d.DocumentStatus == DocumentStatus.Approved).Count() > 0)
                                    {
                                        result.Add(approve);
                                    }
                                }
                            }
                        }
                    }
                    else if (_referencedTo_Has_ReceiptDoc == false)
                    {
                        // No receipt yet. The checks below run in order, and the first that
                        // matches adds its entries and breaks; the debit-only and credit-only
                        // cases with no Draft or Waiting notes come first.
                        if (_referencedTo_Has_CreditNoteDoc == false && _referencedTo_Has_DebitNoteDoc)
                        {
                            // Debit notes only, none Draft or Waiting. If none is Approved either
                            // (for example, all are in some other status), the receipt and approve
                            // entries are withheld; with at least one Approved, the upgrade
                            // entries and approve are offered.
                            if (refToMe_DebitNotes.Where(d => d.DocumentStatus == DocumentStatus.Waiting || d.DocumentStatus == DocumentStatus.Draft).Count() <= 0)
                            {
                                if (refToMe_DebitNotes.Where(d => d.DocumentStatus == DocumentStatus.Approved).Count() <= 0)
                                {
                                    if (_isBatch)
                                    {
                                        result.Add(FA.UpgradeToBatchBillingNote);
                                        result.Add(FA.UpgradeToBatchReceipt);
                                    }

                                    if (_isCashCredit)
                                    {
                                        result.Add(FA.UpgradeToCreditNote);
                                    }
                                    break;
                                }
                                else
                                {
                                    result.Add(FA.UpgradeToReceipt);
                                    if (_isBatch)
                                    {
                                        result.Add(FA.UpgradeToBatchBillingNote);
                                        result.Add(FA.UpgradeToBatchReceipt);
                                    }

                                    if (_isCashCredit && !_deposit_type)
                                    {
                                        result.Add(FA.UpgradeToCreditNote);
                                    }

                                    result.Add(approve);
                                    break;
                                }
                            }
                        }

                        // Mirror of the debit-only block for credit notes. The debit note entry is
                        // offered in both outcomes, and approve only when an approved credit note
                        // exists.
                        if (_referencedTo_Has_CreditNoteDoc && _referencedTo_Has_DebitNoteDoc == false)
                        {
                            if (refToMe_CreditNotes.Where(d => d.DocumentStatus == DocumentStatus.Waiting || d.DocumentStatus == DocumentStatus.Draft).Count() <= 0)
                            {
                                if (refToMe_CreditNotes.Where(d => d.DocumentStatus == DocumentStatus.Approved).Count() <= 0)
                                {
                                    if (_isBatch)
                                    {
                                        result.Add(FA.UpgradeToBatchBillingNote);
                                        result.Add(FA.UpgradeToBatchReceipt);
                                    }
                                    result.Add(FA.UpgradeToDebitNote);
                                    break;
                                }
                                else
                                {
                                    result.Add(FA.UpgradeToReceipt);
                                    if (_isBatch)
                                    {
                                        result.Add(FA.UpgradeToBatchBillingNote);
                                        result.Add(FA.UpgradeToBatchReceipt);
                                    }
                                    result.Add(FA.UpgradeToDebitNote);
                                    result.Add(approve);
                                    break;
                                }

                            }

                        }

                        // Debit notes only, with a Draft among them: the batch entries and, for a
                        // non-deposit credit invoice, the credit note entry, but no approve. A
                        // debit-only set whose open notes are all Waiting skips this block and is
                        // handled by the combined check below.
                        if (_referencedTo_Has_CreditNoteDoc == false && _referencedTo_Has_DebitNoteDoc)
                        {
                            if (refToMe_DebitNotes.Where(d => d.DocumentStatus == DocumentStatus.Draft).Count() > 0)
                            {
                                if (_isBatch)
                                {
                                    result.Add(FA.UpgradeToBatchBillingNote);
                                    result.Add(FA.UpgradeToBatchReceipt);
                                }

                                if (_isCashCredit && !_deposit_type)
                                {
                                    result.Add(FA.UpgradeToCreditNote);
                                }
                                break;
                            }
                        }

                        // Credit notes only, with a Draft among them: the batch entries and the
                        // debit note entry, without approve.
                        if (_referencedTo_Has_CreditNoteDoc && _referencedTo_Has_DebitNoteDoc == false)
                        {
                            if (refToMe_CreditNotes.Where(d => d.DocumentStatus == DocumentStatus.Draft).Count() > 0)
                            {
                                if (_isBatch)
                                {
                                    result.Add(FA.UpgradeToBatchBillingNote);
                                    result.Add(FA.UpgradeToBatchReceipt);
                                }

                                result.Add(FA.UpgradeToDebitNote);
                                break;
                            }
                        }

                        // Any open (Draft or Waiting) note of either kind reaching this point, for
                        // example both kinds present or Waiting notes only. Each note kind not yet
                        // present is offered, and approve is withheld.
                        if ((_referencedTo_Has_DebitNoteDoc && refToMe_DebitNotes.Where(d => d.DocumentStatus == DocumentStatus.Draft
                                                || d.DocumentStatus == DocumentStatus.Waiting).Count() > 0)
                            ||
                        (_referencedTo_Has_CreditNoteDoc && refToMe_CreditNotes.Where(d => d.DocumentStatus == DocumentStatus.Draft
                                                || d.DocumentStatus == DocumentStatus.Waiting).Count() > 0))
                        {
                            if (_isBatch)
                            {
                                result.Add(FA.UpgradeToBatchBillingNote);
                                result.Add(FA.UpgradeToBatchReceipt);
                            }

                            if ((!_referencedTo_Has_CreditNoteDoc && _isCashCredit && !_deposit_type))
                            {
                                result.Add(FA.UpgradeToCreditNote);
                            }

                            if (_referencedTo_Has_DebitNoteDoc == false)
                            {
                                result.Add(FA.UpgradeToDebitNote);
                            }
                            break;
                        }

                        // Both kinds present with no open notes: the receipt, batch and approve
                        // entries are offered once each kind has an approved entry.
                        if (_referencedTo_Has_DebitNoteDoc)
                        {
                            if (refToMe_DebitNotes.Where(d => d.DocumentStatus == DocumentStatus.Approved).Count() > 0)
                            {
                                if (_referencedTo_Has_CreditNoteDoc)
                                {
                                    if (refToMe_CreditNotes.Where(d => d.DocumentStatus == DocumentStatus.Approved).Count() > 0)
                                    {
                                        result.Add(FA.UpgradeToReceipt);
                                        if (_isBatch)
                                        {
                                            result.Add(FA.UpgradeToBatchBillingNote);
                                            result.Add(FA.UpgradeToBatchReceipt);
                                        }
                                        result.Add(approve);
                                        break;
                                    }
                                }
                            }
                        }

                        // Remaining case with no open notes of either kind, including no
                        // references at all. Example: no references on a credit-type, non-deposit
                        // invoice gives UpgradeToReceipt, the two batch entries,
                        // UpgradeToCreditNote, UpgradeToDebitNote, UpgradeToReceiptPartials,
                        // approve, Reset, which is the Draft list without select and with Reset
                        // added.
                        if (refToMe_DebitNotes.Where(d => d.DocumentStatus == DocumentStatus.Waiting || d.DocumentStatus == DocumentStatus.Draft).Count() <= 0)
                        {
                            if (refToMe_CreditNotes.Where(d => d.DocumentStatus == DocumentStatus.Waiting || d.DocumentStatus == DocumentStatus.Draft).Count() <= 0)
                            {
                                // Every earlier block in this branch that adds entries also
                                // breaks, so a fresh list loses nothing here.
                                result = new List<KeyValuePair<string, int>>();
                                if (_isCashMode)
                                {
                                    result.Add(FA.UpgradeToReceipt);
                                    if (_isBatch)
                                    {
                                        result.Add(FA.UpgradeToBatchBillingNote);
                                        result.Add(FA.UpgradeToBatchReceipt);
                                    }
                                    if (_isCashCredit && !_deposit_type)
                                    {
                                        result.AddRange(new List<KeyValuePair<string, int>>
                                    {
                                        FA.UpgradeToCreditNote,
                                        FA.UpgradeToDebitNote
                                    });
                                    }
                                }
                                else
                                {
                                    result.Add(FA.ReceivePayment);
                                    if (_isBatch)
                                    {
                                        result.Add(FA.UpgradeToBatchReceipt);
                                        result.Add(FA.UpgradeToBatchBillingNote);
                                    }
                                }

                                if (_referencedTo_Has_ReceiptDoc == false && _referencedTo_Has_CreditNoteDoc == false && _referencedTo_Has_DebitNoteDoc == false && _isCashMode && !_deposit_type)
                                {
                                    result.Add(FA.UpgradeToReceiptPartials);
                                }

                                result.Add(approve);
                                result.Add(FA.Reset);
                            }
                        }
                    }
                    else if (_referencedTo_Has_ReceiptDoc && (_referencedTo_Has_CreditNoteDoc || _referencedTo_Has_DebitNoteDoc))
                    {
                        // A receipt is referenced both ways and a credit or debit note exists.
                        // approve needs an approved receipt and, for each note kind, either no
                        // notes (the Count() <= 0 test) or at least one approved note. A receipt
                        // referenced both ways with no notes leaves the list empty.
                        if (refToMe_Receipts.Where(b => b.DocumentStatus == DocumentStatus.Approved).Count() > 0)
                        {
                            if ((refToMe_CreditNotes.Count() <= 0 || refToMe_CreditNotes.Where(c => c.DocumentStatus == DocumentStatus.Approved).Count() > 0)
                                && (refToMe_DebitNotes.Count() <= 0 || refToMe_DebitNotes.Where(c => c.DocumentStatus == DocumentStatus.Approved).Count() > 0))
                            {
                                result.Add(approve);
                            }
                        }
                    }
                    break;
                case InvoiceStatus.Approved:
                    // An approved, non-deleted receipt referenced by this invoice removes every
                    // action; otherwise only Reset is offered.
                    var _my_status_HasReceipt_Approved = false;
                    if (_referencedByMe != null)
                    {
                        _my_status_HasReceipt_Approved = _referencedByMe.Where(c => c.ReferenceDocumentType == DocumentTypes.Receipt && c.IsDelete == false && c.RefDocumentStatus == DocumentStatus.Approved).Count() > 0;
                    }

                    if (_my_status_HasReceipt_Approved)
                    {
                        result = new List<KeyValuePair<string, int>>();
                    }
                    else
                    {
                        result = new List<KeyValuePair<string, int>> { FA.Reset };
                    }
                    break;
                case InvoiceStatus.Waiting:
                    result = new List<KeyValuePair<string, int>>();
                    // Unlike the other cases, deposit receipts are gathered too. A note kind
                    // counts as completed when it has at least one Approved entry.
                    if (_referencedToMe != null)
                    {
                        refToMe_Deposits = _referencedToMe.Where(c => c.Type == DocumentReferenceTypes.Settlement && c.DocumentType == DocumentTypes.DepositReceipt && c.IsDelete == false).ToList();
                        _referencedTo_Has_DepositDoc = refToMe_Deposits.Count > 0;

                        refToMe_Receipts = _referencedToMe.Where(c => c.Type == DocumentReferenceTypes.Settlement && c.DocumentType == DocumentTypes.Receipt && c.IsDelete == false).ToList();
                        _referencedTo_Has_ReceiptDoc = refToMe_Receipts.Count > 0;

                        refToMe_CreditNotes = _referencedToMe.Where(c => c.DocumentType == DocumentTypes.CreditNote && c.IsDelete == false).ToList();
                        _referencedTo_Has_CreditNoteDoc = refToMe_CreditNotes.Count > 0;

                        refToMe_DebitNotes = _referencedToMe.Where(c => c.DocumentType == DocumentTypes.DebitNote && c.IsDelete == false).ToList();
                        _referencedTo_Has_DebitNoteDoc = refToMe_DebitNotes.Count > 0;

                        _my_status_HasCreditNote_Completed = _referencedTo_Has_CreditNoteDoc && refToMe_CreditNotes.Where(b => b.DocumentStatus == DocumentStatus.Approved).Count() > 0;
                        _my_status_HasDebitNote_Completed = _referencedTo_Has_DebitNoteDoc && refToMe_DebitNotes.Where(b => b.DocumentStatus == DocumentStatus.Approved).Count() > 0;

                        // Partial-payment deposit receipts are kept separate from the Settlement
                        // deposits above.
                        refToMe_PartialDeposits = _referencedToMe.Where(c => c.Type == DocumentReferenceTypes.PartialPayment && c.DocumentType == DocumentTypes.DepositReceipt && c.IsDelete == false).ToList();
                    }

                    // Any non-deleted partial-payment deposit receipt empties the sheet, and no
                    // other check runs.
                    if (refToMe_PartialDeposits.Count > 0)
                    {
                        result = new List<KeyValuePair<string, int>>();
                    }
                    else
                    {
                        // && binds tighter than ||, so this holds when any one of four cases
                        // applies: both note kinds present and each with an approved note; only
                        // credit notes, one approved; only debit notes, one approved; or no
                        // receipt, a deposit whose RefDocumentStatus is Approved, and every
                        // present note kind approved. Each case needs a reference flag set, so
                        // _referencedToMe is non-null inside.
                        if (_referencedTo_Has_CreditNoteDoc && _referencedTo_Has_DebitNoteDoc && (refToMe_CreditNotes.Where(c => c.DocumentStatus == DocumentStatus.Approved).Count() > 0 && refToMe_DebitNotes.Where(c => c.DocumentStatus == DocumentStatus.Approved).Count() > 0) ||
                                (_referencedTo_Has_CreditNoteDoc && !_referencedTo_Has_DebitNoteDoc && refToMe_CreditNotes.Where(c => c.DocumentStatus == DocumentStatus.Approved).Count() > 0 ||
                                 (_referencedTo_Has_DebitNoteDoc && !_referencedTo_Has_CreditNoteDoc && refToMe_DebitNotes.Where(c => c.DocumentStatus == DocumentStatus.Approved).Count() > 0 ||
                                  !_referencedTo_Has_ReceiptDoc && _referencedTo_Has_DepositDoc && refToMe_Deposits.Where(r => r.RefDocumentStatus == DocumentStatus.Approved).Count() > 0
                                  && (!_referencedTo_Has_CreditNoteDoc || _referencedTo_Has_CreditNoteDoc && refToMe_CreditNotes.Where(c => c.DocumentStatus == DocumentStatus.Approved).Count() > 0)
                                  && (!_referencedTo_Has_DebitNoteDoc || _referencedTo_Has_DebitNoteDoc && refToMe_DebitNotes.Where(c => c.DocumentStatus == DocumentStatus.Approved).Count() > 0))))
                        {
                            // Takes deposit receipts under any reference type and judges them by
                            // their own DocumentStatus, not by RefDocumentStatus.
                            List<DocumentReference> refDepositNotApprovedDocs = _referencedToMe.Where(c =>
                                        c.DocumentType == DocumentTypes.DepositReceipt
                                       && c.IsDelete == false
                                       && c.DocumentStatus != DocumentStatus.Approved).ToList();
                            // When every deposit receipt is approved, approve is offered, and
                            // Reset follows only if no receipt or deposit settlement reference
                            // exists. Example: one approved credit note and no deposits gives
                            // approve, Reset; adding an approved settlement deposit gives approve
                            // alone.
                            if (refDepositNotApprovedDocs.Count <= 0)
                            {
                                result.Add(approve);

                                if (_referencedTo_Has_ReceiptDoc || _referencedTo_Has_DepositDoc)
                                {
                                    break;
                                }

                                result.Add(FA.Reset);
                            }
                            else
                            {
                                // Some deposit receipt is not approved. approve is offered only
                                // when one of those has RefDocumentStatus Approved and no receipt
                                // or deposit settlement reference exists, so only non-Settlement
                                // deposits can meet this.
                                if (refDepositNotApprovedDocs.Where(r => r.RefDocumentStatus == DocumentStatus.Approved).Count() > 0 && _referencedTo_Has_ReceiptDoc == false && _referencedTo_Has_DepositDoc == false)
                                {
                                    result.Add(approve);
                                }
                            }
                            break;
                        }

                        // A receipt is settled against the invoice. A Processing or Draft receipt
                        // offers only Reset; otherwise approve needs an approved receipt and every
                        // present note kind completed.
                        if (_referencedTo_Has_ReceiptDoc)
                        {
                            if (refToMe_Receipts.Where(b => b.DocumentStatus == DocumentStatus.Processing || b.DocumentStatus == DocumentStatus.Draft).Count() > 0)
                            {
                                result.Add(FA.Reset);
                            }
                            else
                            {
                                if (refToMe_Receipts.Where(b => b.DocumentStatus == DocumentStatus.Approved).Count() > 0
                                    && (!_referencedTo_Has_CreditNoteDoc && !_referencedTo_Has_DebitNoteDoc
                                        || (_my_status_HasCreditNote_Completed && _my_status_HasDebitNote_Completed) || (!_referencedTo_Has_CreditNoteDoc && _my_status_HasDebitNote_Completed) || (!_referencedTo_Has_DebitNoteDoc && _my_status_HasCreditNote_Completed)))
                                {
                                    result.Add(approve);
                                }
                            }
                        }
                        else if (hasDocRefToMe(_document, DocumentTypes.Receipt, false) && !hasDocRefToMe(_document, DocumentTypes.DepositReceipt))
                        {
                            // Selected by the hasDocRefToMe calls on _document rather than by the
                            // filtered lists; only select is added.
                            result.Add(select);
                        }
                        else if (!hasDocRefToMe(_document, DocumentTypes.DepositReceipt))
                        {
                            // Each note kind passes when it is absent or has an approved note; if
                            // both pass, approve and Reset are offered, so an invoice with no
                            // notes at all gets both.
                            if (_referencedTo_Has_CreditNoteDoc == false || (_referencedTo_Has_CreditNoteDoc && refToMe_CreditNotes.Where(c => c.DocumentStatus == DocumentStatus.Approved).Count() > 0))
                            {
                                if (_referencedTo_Has_DebitNoteDoc == false || (_referencedTo_Has_DebitNoteDoc && refToMe_DebitNotes.Where(c => c.DocumentStatus == DocumentStatus.Approved).Count() > 0))
                                {
                                    result.Add(approve);
                                    result.Add(FA.Reset);
                                    break;
                                }
                            }

                            // The blocks below offer only Reset while a Draft note remains: both
                            // kinds with Draft credit and Draft debit, Draft credit with approved
                            // debit, approved credit with Draft debit, or a single kind with a
                            // Draft note. Any other mix, such as Waiting notes only, leaves the
                            // list empty.
                            if (_referencedTo_Has_CreditNoteDoc && _referencedTo_Has_DebitNoteDoc)
                            {
                                if (_referencedTo_Has_CreditNoteDoc)
                                {
                                    if (refToMe_CreditNotes.Where(c => c.DocumentStatus == DocumentStatus.Draft).Count() > 0)
                                    {
                                        if (_referencedTo_Has_DebitNoteDoc)
                                        {
                                            if (refToMe_DebitNotes.Where(c => c.DocumentStatus == DocumentStatus.Draft).Count() > 0)
                                            {
                                                result.Add(FA.Reset);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            if (_referencedTo_Has_CreditNoteDoc && _referencedTo_Has_DebitNoteDoc)
                            {
                                if (_referencedTo_Has_CreditNoteDoc)
                                {
                                    if (refToMe_CreditNotes.Where(c => c.DocumentStatus == DocumentStatus.Draft).Count() > 0)
                                    {
                                        if (_referencedTo_Has_DebitNoteDoc)
                                        {
                                            if (refToMe_DebitNotes.Where(c => c.DocumentStatus == DocumentStatus.Approved).Count() > 0)
                                            {
                                                result.Add(FA.Reset);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            if (_referencedTo_Has_CreditNoteDoc && _referencedTo_Has_DebitNoteDoc)
                            {
                                if (_referencedTo_Has_CreditNoteDoc)
                                {
                                    if (refToMe_CreditNotes.Where(c => c.DocumentStatus == DocumentStatus.Approved).Count() > 0)
                                    {
                                        if (_referencedTo_Has_DebitNoteDoc)
                                        {
                                            if (refToMe_DebitNotes.Where(c => c.DocumentStatus == DocumentStatus.Draft).Count() > 0)
                                            {
                                                result.Add(FA.Reset);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            if (_referencedTo_Has_CreditNoteDoc && _referencedTo_Has_DebitNoteDoc == false)
                            {
                                if (_referencedTo_Has_CreditNoteDoc)
                                {
                                    if (refToMe_CreditNotes.Where(c => c.DocumentStatus == DocumentStatus.Draft).Count() > 0)
                                    {
                                        result.Add(FA.Reset);
                                        break;
                                    }
                                }
                            }

                            if (_referencedTo_Has_CreditNoteDoc == false && _referencedTo_Has_DebitNoteDoc)
                            {
                                if (_referencedTo_Has_DebitNoteDoc)
                                {
                                    if (refToMe_DebitNotes.Where(c => c.DocumentStatus == DocumentStatus.Draft).Count() > 0)
                                    {
                                        result.Add(FA.Reset);
                                    }
                                }
                            }
                        }
                        else if (hasDocRefToMe(_document, DocumentTypes.DepositReceipt, false) && _document.RefDocumentStatus == DocumentStatus.Approved)
                        {
                            // Final fallback, tested against _document.RefDocumentStatus: approve
                            // alone.
                            result.Add(approve);
                        }
                    }
                    break;
                case InvoiceStatus.Canceled:
                    result = new List<KeyValuePair<string, int>>();
                    // A Canceled invoice always gets approve and Reset. The credit and debit note
                    // entries come first only for a non-deposit credit invoice without partial
                    // payment.
                    if (_isCashCredit && !_deposit_type)
                    {
                        result.AddRange(new List<KeyValuePair<string, int>>
                       {
                            FA.UpgradeToCreditNote,
                            FA.UpgradeToDebitNote
                       });
                    }
                    result.AddRange(new List<KeyValuePair<string, int>>
                    {
                       approve,
                       FA.Reset
                    });
                    break;
                case InvoiceStatus.Pending:
                    if (_referencedToMe != null)
                    {
                        // Partial-payment deposit receipts; whether each is approved is judged by
                        // RefDocumentStatus.
                        refToMe_PartialDeposits = _referencedToMe.Where(c => c.Type == DocumentReferenceTypes.PartialPayment && c.DocumentType == DocumentTypes.DepositReceipt && c.IsDelete == false).ToList();
                        refToMe_PartialDeposits_Approved = refToMe_PartialDeposits.Where(c => c.RefDocumentStatus == DocumentStatus.Approved).ToList();
                    }

                    // UpgradeToReceiptPartials is always offered while the invoice is pending.
                    result = new List<KeyValuePair<string, int>> { FA.UpgradeToReceiptPartials };
                    // approve needs at least one partial deposit and all of them approved; the
                    // Count > 0 guard keeps an empty list (0 == 0) from qualifying. Example: three
                    // partials with two approved gives no approve, and three of three adds it.
                    if (refToMe_PartialDeposits.Count > 0 && refToMe_PartialDeposits.Count == refToMe_PartialDeposits_Approved.Count)
                    {
                        result.Add(approve);
                    }
                    break;
                // Any other status returns the empty list created at the top, subject to the
                // migration step.
                default:
                    break;
            }

            // Runs after every case, including those left by break. When IsDocumentMigration
            // reports the document as migrated for the profile's CompanyMigrations, the computed
            // list and references go to the migration processor, and its _actions replaces the
            // result entirely.
            if (_document.IsDocumentMigration(_currentProfile.CompanyMigrations))
            {
                var migrateProcess = new MigrateProject.ActionSheetStatus.InvoiceActionSheetStatus();
                migrateProcess.Process(_currentProfile, result, _document, _mongoDocument, _referencedToMe, null);
                result = migrateProcess._actions;
            }

            return result;
        }
    }
}
