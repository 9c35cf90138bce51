/*
 * Narrows the action list of a credit note according to its document references. With no
 * references in either direction the list is emptied; otherwise references to this note are
 * checked first, and the by-me list is consulted only when the to-me list is null or empty. In
 * either branch, if at least one non-deleted reference is a credit-note reference or a receipt or
 * credit-receipt receipt and the note's status is Sent or Viewed, the list becomes a single
 * FA.Reset entry. In every other case with references, the incoming list is kept unchanged.
 */
using Dallanix.Data;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dallanix.Logic.MigrateProject.ActionSheetStatus
{
    /// <summary>
    /// CreditNote statuses validation.
    /// </summary>
    public class CreditNoteActionSheetStatus : BaseActionSheetStatus<CreditNote, MongoDocument>
    {
        #region Override Methods

        public CreditNoteActionSheetStatus() : base()
        {
        }   

        #endregion

        public override List<KeyValuePair<string, int>> HandleStatus()
        {
            // Has reference
            if (HasReference) HandleHasDocumentReference();
            else _actions = new List<KeyValuePair<string, int>>();

            return _actions;
        }

        protected override void HandleHasDocumentReference()
        {
            // Refercence to me
            if (_referencedToMe != null && _referencedToMe.Count() > 0)
            {
                // When both lists are non-empty only this branch runs, so the references made by
                // this note are not looked at.
                HandleHasDocumentReferenceToMe();
            }
            // Refercence by me
            else if (_referencedByMe != null && _referencedByMe.Count() > 0)
            {
                HandleHasDocumentReferenceByMe();
            }
        }

        protected override void HandleHasDocumentReferenceToMe()
        {
            var document = _document;
            // A reference passes when it is Type Reference with DocumentType CreditNote, or Type
            // Receipt with DocumentType Receipt or CreditReceipt, and IsDelete is false; a single
            // Receipt entry with IsDelete true leaves this list empty and the actions untouched.
            var creditNoteDocumentReferences = _referencedToMe.Where(c => (c.Type == DocumentReferenceTypes.Reference && c.DocumentType == DocumentTypes.CreditNote) ||
                                                                   (c.Type == DocumentReferenceTypes.Receipt && (c.DocumentType == DocumentTypes.Receipt || c.DocumentType == DocumentTypes.CreditReceipt)))
                                                               .Where(c => c.IsDelete == false)
                                                               .ToList();
            var validStatuses = new List<CreditNoteStatus>()
            {
                CreditNoteStatus.Sent,
                CreditNoteStatus.Viewed
            };
            // Example: status Viewed with one matching reference gives a one-entry list of
            // FA.Reset; any status other than Sent or Viewed keeps the incoming actions even when
            // references match.
            if (creditNoteDocumentReferences.Count() > 0 && validStatuses.Contains(document.Status))
            {
                _actions = new List<KeyValuePair<string, int>>();
                _actions.Add(FA.Reset);
            }
        }

        protected override void HandleHasDocumentReferenceByMe()
        {
            var document = _document;
            // Same filter as the to-me branch, applied to the references this note makes to other
            // documents.
            var creditNoteDocumentReferences = _referencedByMe.Where(c => (c.Type == DocumentReferenceTypes.Reference && c.DocumentType == DocumentTypes.CreditNote) ||
                                                                   (c.Type == DocumentReferenceTypes.Receipt && (c.DocumentType == DocumentTypes.Receipt || c.DocumentType == DocumentTypes.CreditReceipt)))
                                                               .Where(c => c.IsDelete == false)
                                                               .ToList();
            var validStatuses = new List<CreditNoteStatus>()
            {
                CreditNoteStatus.Sent,
                CreditNoteStatus.Viewed
            };
            // Same status test as the to-me branch; the replacement list discards every incoming
            // action.
            if (creditNoteDocumentReferences.Count() > 0 && validStatuses.Contains(document.Status))
            {
                _actions = new List<KeyValuePair<string, int>>();
                _actions.Add(FA.Reset);
            }
        }
    }
}
