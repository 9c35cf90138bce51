/*
 * Builds the actions offered for a billing note as label/integer pairs, where the integer is a
 * status value or an entry taken from FA. GetSheet first derives flags from the two inherited
 * reference lists and the Mongo record. It then switches on the note's current status to assemble
 * the list from those flags. Finally it lets BillingNoteActionSheetStatus rewrite the list when
 * the document counts as migrated for the current profile. All input arrives through the base
 * constructor, so those fields must be set before GetSheet runs.
 */
using Dallanix.CurrentProfile;
using Dallanix.Data;
using Dallanix.Data.Extensions;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.MigrateProject.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dallanix.Logic.Helpers
{
    /// <summary>
    /// Specialises the base helper for BillingNote with a MongoDocument record; the constructor
    /// only forwards its arguments.
    /// </summary>
    public class BillingNoteActionSheet : DocumentActionSheetHelper<BillingNote, MongoDocument>
    {
        public BillingNoteActionSheet(ICurrentProfile currentProfile, BillingNote document, MongoDocument mongoDocument, List<DocumentReference> referencedByMe, List<DocumentReference> referencedToMe) : base(currentProfile, document, mongoDocument, referencedByMe, referencedToMe)
        {
        }

        /// <summary>
        /// Can return an empty list, for BillReturn, unknown statuses and several flag
        /// combinations, so callers must handle a sheet with no actions.
        /// </summary>
        public override List<KeyValuePair<string, int>> GetSheet()
        {
            var actions = new List<KeyValuePair<string, int>>();
            // Each pair holds the camel-cased enum name and its integer value; each variable holds
            // the status one step after its name, so send carries WaitingPayment and
            // waitingPayment carries Paid.
            var saved = new KeyValuePair<string, int>(BillingNoteStatus.Draft.ToCamelize(), ((int)BillingNoteStatus.Draft));
            var send = new KeyValuePair<string, int>(BillingNoteStatus.WaitingPayment.ToCamelize(), ((int)BillingNoteStatus.WaitingPayment));
            var waitingPayment = new KeyValuePair<string, int>(BillingNoteStatus.Paid.ToCamelize(), ((int)BillingNoteStatus.Paid));
            var cancel = new KeyValuePair<string, int>(BillingNoteStatus.Cancelled.ToCamelize(), ((int)BillingNoteStatus.Cancelled));

            var mongoDoc = (MongoDocument)_mongoDocument;
            // True when the note itself references at least one AutoUpgradeDocument; a null list
            // yields false, and every later query on _referencedByMe sits behind this flag, which
            // keeps those queries off a null list.
            var IsAutoReceiptUpgrade = _referencedByMe != null ? _referencedByMe.Where(c => c.Type == DocumentReferenceTypes.AutoUpgradeDocument).Count() > 0 : false;
            // A missing DepositDocumentType counts as not a deposit; only DiposiObligation sets
            // the flag, which is read solely in the Paid case.
            var isDepositDocument = mongoDoc.DepositDocumentType != null ? mongoDoc.DepositDocumentType == DepositDocumentType.DiposiObligation : false;


            // Stays empty unless the auto-upgrade flag holds and incoming references exist; the
            // Void case relies on this, treating an empty list as no deposit document.
            var validReferenceToMe = new List<DocumentReference>();
            var IsDepositDocAvailable = false;
            if (IsAutoReceiptUpgrade && _referencedToMe != null)
            {
                // Keeps incoming, undeleted references from a DepositDocument whose ReferenceId is
                // this note's Id.
                validReferenceToMe = _referencedToMe.Where(c => c.ReferenceId == _document.Id && c.DocumentType == DocumentTypes.DepositDocument && c.IsDelete == false).ToList();
                IsDepositDocAvailable = validReferenceToMe.Count() > 0;
            }

            var cnReferencedToMe = new List<DocumentReference>();

            if (_referencedToMe != null)
            {
                // Undeleted incoming CreditNote references, read only by the Paid case to detect
                // an automatic cancellation.
                cnReferencedToMe = _referencedToMe.Where(c => c.DocumentType == DocumentTypes.CreditNote && c.IsDelete == false).ToList();
            }

            // These flags stay false unless the note is an auto-upgrade source; names ending in 31
            // track BatchReceipt references and names ending in 33 track BillingNote references.
            bool fullTax = false;
            bool fullTaAndFullItemOnRec = false;
            bool deposit31IsVoidFullTax = false;
            bool deposit33IsVoidFullTax = false;
            bool deposit31IsVoidFullItem = false;
            bool deposit33IsVoidFullItem = false;


            if (IsAutoReceiptUpgrade)
            {
                if (validReferenceToMe != null)
                {
                    // Each query scans undeleted outgoing references whose DocumentId is this
                    // note. fullTax needs a CreditNote target in WaitingPayment, and
                    // fullTaAndFullItemOnRec needs a cancelled CreditNote, BatchReceipt or
                    // BillingNote target. The VoidFullTax pair needs a Void target, while the
                    // VoidFullItem pair accepts any target of that type.
                    fullTax = _referencedByMe.Where(c => c.DocumentId == _document.Id && !c.IsDelete && c.ReferenceDocumentType == DocumentTypes.CreditNote && c.RefDocumentStatus == (int)BillingNoteStatus.WaitingPayment).Count() > 0;
                    fullTaAndFullItemOnRec = _referencedByMe.Where(c => c.DocumentId == _document.Id && !c.IsDelete && (c.ReferenceDocumentType == DocumentTypes.CreditNote || c.ReferenceDocumentType == DocumentTypes.BatchReceipt || c.ReferenceDocumentType == DocumentTypes.BillingNote) && c.RefDocumentStatus == (int)BillingNoteStatus.Cancelled).Count() > 0;
                    deposit31IsVoidFullTax = _referencedByMe.Where(c => c.DocumentId == _document.Id && !c.IsDelete && c.ReferenceDocumentType == DocumentTypes.BatchReceipt && c.RefDocumentStatus == (int)BillingNoteStatus.Void).Count() > 0;
                    deposit33IsVoidFullTax = _referencedByMe.Where(c => c.DocumentId == _document.Id && !c.IsDelete && c.ReferenceDocumentType == DocumentTypes.BillingNote && c.RefDocumentStatus == (int)BillingNoteStatus.Void).Count() > 0;
                    deposit31IsVoidFullItem = _referencedByMe.Where(c => c.DocumentId == _document.Id && !c.IsDelete && c.ReferenceDocumentType == DocumentTypes.BatchReceipt).Count() > 0;
                    deposit33IsVoidFullItem = _referencedByMe.Where(c => c.DocumentId == _document.Id && !c.IsDelete && c.ReferenceDocumentType == DocumentTypes.BillingNote).Count() > 0;
                }
            }

            switch (_document.Status)
            {
                case BillingNoteStatus.Draft:
                    // Draft offers moving to WaitingPayment and Paid; the upgrade entry depends on
                    // the auto-upgrade branch, and cancel is always appended last.
                    actions = new List<KeyValuePair<string, int>>() { send, waitingPayment };
                    if (IsAutoReceiptUpgrade)
                    {
                        if (fullTax)
                        {
                            // รองรับ autoconvert
                            if ((!deposit31IsVoidFullItem || (deposit31IsVoidFullItem && deposit31IsVoidFullTax)) && (!deposit33IsVoidFullItem || (deposit33IsVoidFullItem && deposit33IsVoidFullTax)))
                            {
                                actions.Add(FA.UpgradeToBatchReceipt); //ใบแจ้งหนี้/ใบเสร็จรับเงิน
                            }
                        }
                    }
                    else
                    {
                        actions.Add(FA.UpgradeToInvoice); //ใบแจ้งหนี้
                    }
                    actions.Add(cancel);     //ยกเลิก    
                    break;
                case BillingNoteStatus.WaitingPayment:
                    // Every path in this case ends with cancel followed by FA.Reset; the branches
                    // differ only in whether an upgrade entry comes before them.
                    actions = new List<KeyValuePair<string, int>>() { waitingPayment }; // 3                    
                    if (IsAutoReceiptUpgrade)
                    {
                        if (fullTax)
                        {
                            // รองรับ autoconvert
                            if ((!deposit31IsVoidFullItem || (deposit31IsVoidFullItem && deposit31IsVoidFullTax)) && (!deposit33IsVoidFullItem || (deposit33IsVoidFullItem && deposit33IsVoidFullTax)))
                            {
                                actions.Add(FA.UpgradeToBatchReceipt);  //ใบแจ้งหนี้/ใบเสร็จรับเงิน                            
                                actions.Add(cancel);          //ยกเลิก
                                actions.Add(FA.Reset); // รีเซ็ต
                            }
                            else
                            {
                                actions.Add(cancel);          //ยกเลิก
                                actions.Add(FA.Reset); // รีเซ็ต
                            }
                        }
                        else
                        {
                            actions.Add(cancel);          //ยกเลิก
                            actions.Add(FA.Reset); // รีเซ็ต
                        }
                    }
                    else
                    {
                        actions.Add(FA.UpgradeToInvoice); //ใบแจ้งหนี้
                        actions.Add(cancel);
                        actions.Add(FA.Reset); // รีเซ็ต
                    }
                    break;
                case BillingNoteStatus.Paid:
                    // With the accounting-rule flag, any cancelled credit note leaves only cancel,
                    // and no credit notes gives cancel and reset. Credit notes that are all
                    // uncancelled leave the list empty. Without the flag, batch documents get only
                    // reset and others get cancel and reset.
                    var isCompleteAccRule = _document.IsComplieAccountingRule;
                    var isAutoCancel = cnReferencedToMe.Where(c => c.DocumentStatus == (int)BillingNoteStatus.Cancelled).Count() > 0;
                    var isCreatedAutoCancel = cnReferencedToMe.Count() > 0;
                    if (isCompleteAccRule)
                    {
                        if (isAutoCancel)
                        {
                            actions = new List<KeyValuePair<string, int>>() { cancel };
                        }
                        else
                        {
                            if (!isCreatedAutoCancel)
                            {
                                actions = new List<KeyValuePair<string, int>>() { cancel, FA.Reset }; // รีเซ็ต
                            }
                        }
                    }
                    else
                    {
                        if (_document.IsBatchDocument)
                        {
                            actions = new List<KeyValuePair<string, int>>() { FA.Reset };  //รีเซ็ต
                        }
                        else
                        {
                            actions = new List<KeyValuePair<string, int>>() { cancel, FA.Reset }; // รีเซ็ต
                        }

                    }


                    // A deposit document with exactly one uncancelled DocumentAdjustment reference
                    // gets no actions, overriding everything chosen above; zero, or two or more,
                    // such references keep the list.
                    if (isDepositDocument && _referencedToMe != null)
                    {
                        if (_referencedToMe.Where(c => c.Type == DocumentReferenceTypes.DocumentAdjustment && c.DocumentStatus != (int)BillingNoteStatus.Cancelled).Count() == 1)
                        {
                            actions = new List<KeyValuePair<string, int>>();
                        }
                    }
                    break;
                case BillingNoteStatus.Cancelled:
                    if (IsAutoReceiptUpgrade)
                    {
                        // An auto-upgrade source with a cancelled CreditNote, BatchReceipt or
                        // BillingNote target gets no actions; otherwise only reset is offered.
                        if (!fullTaAndFullItemOnRec) //ใบเสร็จรับเงินไม่ได้ถูกตัดชำระ
                        {
                            actions = new List<KeyValuePair<string, int>>() { FA.Reset };
                        }
                    }
                    else
                    {
                        actions = new List<KeyValuePair<string, int>>() { FA.Reset }; // รีเซ็ต                        
                    }
                    break;
                case BillingNoteStatus.Void:
                    // actions is still the empty list created at the start, so entries are
                    // appended directly. Without a deposit document, cancel and reset are offered.
                    // With one, cancel appears only when a matching reference has
                    // RefDocumentStatus Cancelled; otherwise the list stays empty.
                    if (!IsDepositDocAvailable)
                    {
                        actions.Add(cancel);
                        actions.Add(FA.Reset);  //รีเซ็ต                        
                    }
                    else
                    {
                        if (validReferenceToMe.Where(r => r.RefDocumentStatus == (int)BillingNoteStatus.Cancelled).Count() > 0)
                        {
                            actions.Add(cancel);
                        }
                    }


                    break;
                case BillingNoteStatus.BillReturn:
                    break;
                default:
                    break;
            }

            // Migration processing runs after the status switch and its _actions list replaces the
            // result, so it can override any entry chosen above.
            if (_document.IsDocumentMigration(_currentProfile.CompanyMigrations))
            {
                var _actionStatus = new MigrateProject.ActionSheetStatus.BillingNoteActionSheetStatus();
                _actionStatus.Process(_currentProfile, actions, _document, (MongoDocument)_mongoDocument, _referencedToMe, _referencedByMe);
                actions = _actionStatus._actions;
            }


            return actions;
        }
    }
}
