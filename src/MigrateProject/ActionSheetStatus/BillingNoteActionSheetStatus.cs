/*
 * Adjusts the list of action key/value pairs offered for a billing note according to the live
 * document references around it. HandleStatus only touches the list when HasReference is set, and
 * then hands off to HandleHasDocumentReference, which reads the base class state _document,
 * _referencedToMe, _referencedByMe and _actions. If a receipt references the note and the note is
 * Canceled or Completed, the actions shrink to Reset alone. Otherwise, when the note has debit or
 * credit note links and no receipt, a batch receipt action may be added. The list is either
 * changed in place or replaced, and that instance is returned.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Dallanix.Data;
using Dallanix.Data.Enumeration;
using Dallanix.Data.Extensions;
using Dallanix.Data.Models;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Helpers;
using Dallanix.Logic.Interfaces;

namespace Dallanix.Logic.MigrateProject.ActionSheetStatus
{
    public class BillingNoteActionSheetStatus : BaseActionSheetStatus<BillingNote, MongoDocument>
    {
		public BillingNoteActionSheetStatus()
			: base()
        {
        }
		public override List<KeyValuePair<string, int>> HandleStatus()
        {
            // Without references the inherited action list is returned untouched.
            if (HasReference)
            {
                HandleHasDocumentReference();
            }
			return _actions;
        }
		#region protected override void HandleHasDocumentReference()
        protected override void HandleHasDocumentReference()
        {
            var document = _document;
            // Null reference lists are swapped for empty ones so the LINQ filters below never run
            // on null.
            if (_referencedToMe == null)
            {
                _referencedToMe = new List<DocumentReference>();
            }
            if (_referencedByMe == null)
            {
                _referencedByMe = new List<DocumentReference>();
            }
            // Only references not flagged IsDelete count; hasReceipt looks for Reference-type
            // links from receipts, and hasRefund looks for Convert-type links from receipts.
            var hasReceipt = _referencedToMe.Where(c => (c.Type == Dallanix.Data.Enumeration.DocumentReferenceTypes.Reference &&
                                                         c.DocumentType == DocumentTypes.Receipt &&
                                                         !c.IsDelete)).Count() > 0;
            var hasRefund = _referencedToMe.Where(c => (c.Type == Dallanix.Data.Enumeration.DocumentReferenceTypes.Convert &&
                                                        c.DocumentType == DocumentTypes.Receipt &&
                                                         !c.IsDelete)).Count() > 0;
            // These three filters look at references this note made itself, matched by DocumentId
            // against the note's own Id.
            var hasDebitReference = _referencedByMe.Where(c => c.DocumentId == _document.Id &&
                                                               !c.IsDelete &&
                                                               c.ReferenceDocumentType == DocumentTypes.DebitNote).Count() > 0;
            var conReferenceCreditNotes = _referencedByMe.Where(c => c.DocumentId == _document.Id &&
                                                                     !c.IsDelete &&
                                                                     c.ReferenceDocumentType == DocumentTypes.CreditNote).ToList();
            var conReferenceInvoices = _referencedByMe.Where(c => c.DocumentId == _document.Id &&
                                                                  c.Type == Dallanix.Data.Enumeration.DocumentReferenceTypes.Convert &&
                                                                  c.ReferenceDocumentType == DocumentTypes.Invoice &&
                                                                  !c.IsDelete).ToList();
            // isPaymentStatus is set when any referenced credit note carries a RefDocumentStatus
            // of 5, and it keeps the batch receipt branch below from running.
            var isPaymentStatus = conReferenceCreditNotes.Where(c => c.RefDocumentStatus == 5).Count() > 0;
            var hasCreditReference = conReferenceCreditNotes.Count() > 0;


            var checkConvertInvoice = new List<BillingNoteStatus> { BillingNoteStatus.Canceled, BillingNoteStatus.Completed };
            // Replacing the list rather than editing it leaves Reset as the sole action, for
            // example for a Completed note with one live receipt link.
            if ((hasRefund || hasReceipt) && checkConvertInvoice.Contains(document.Status))
            {
                _actions = new List<KeyValuePair<string, int>>();
                _actions.Add(FA.Reset);
            }
            else if (!(hasRefund || hasReceipt) && (hasDebitReference || hasCreditReference) && !isPaymentStatus)
            {
                // The batch receipt action is only offered while no action with the camelized
                // WorkWithWht key is present.
                var isContainsCreateReceiptKeyPair = _actions.Where(c => c.Key == DocumentActions.WorkWithWht.ToCamelize()).Count();
                if (isContainsCreateReceiptKeyPair == 0)
                {
                    // When a void action exists, the batch receipt action goes just before it, so
                    // a list [a, void] becomes [a, UpgradeToBatchReceipt, void].
                    var voidIndex = _actions.IndexOf(FA.@void);
                    if (voidIndex != -1)
                    {
                        _actions.Insert(voidIndex, FA.UpgradeToBatchReceipt);
                    }
                    //case not convert invoice to receipt add create receipt action to batbill.
                    else if (conReferenceInvoices.Count > 0)
                    {
                        // Any converted invoice whose status equals Paid's integer value blocks
                        // the batch receipt action.
                        var convertedInvoiceStatus = conReferenceInvoices.Where((r) => r.RefDocumentStatus == InvoiceStatus.Paid.GetHashCode());
                        var anyPaidConvertedInvoice = convertedInvoiceStatus.Count() > 0;
                        if (!anyPaidConvertedInvoice)
                        {
                            _actions.Add(FA.UpgradeToBatchReceipt);
                        }
                    }
                }
            }
        }
		#endregion
    }
}
