/*
 * Narrows the action list of a debit note according to its document references. Without references
 * in either direction the list is emptied. Otherwise the to-me references are checked, and the
 * by-me list only when the to-me list is null or empty. A branch replaces the list with a single
 * FA.Reset entry when some non-deleted reference matches its filter and the note is Viewed;
 * otherwise the incoming list stays as it is.
 */
using Dallanix.Data;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dallanix.Logic.MigrateProject.ActionSheetStatus
{
    public class DebitNoteActionSheetStatus : BaseActionSheetStatus<DebitNote, MongoDocument>
    {
        #region Override MigrateProject

        public DebitNoteActionSheetStatus() : base()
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
                // When both lists are non-empty only this branch runs, so references made by this
                // note are ignored.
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
            // Matches non-deleted entries that are Type Reference with DocumentType CreditNote, or
            // Type Receipt with DocumentType Receipt or CreditReceipt.
            var debitnoteDocumentReferences = _referencedToMe.Where(c => (c.Type == DocumentReferenceTypes.Reference && c.DocumentType == DocumentTypes.CreditNote) ||
                                                                   (c.Type == DocumentReferenceTypes.Receipt && (c.DocumentType == DocumentTypes.Receipt || c.DocumentType == DocumentTypes.CreditReceipt)))
                                                               .Where(c => c.IsDelete == false).ToList();
            var validStatuses = new List<DebitNoteStatus>()
            {
                DebitNoteStatus.Viewed,
            };
            // Only Viewed qualifies, so a Sent debit note with matching references keeps its
            // incoming actions; a Viewed one with one matching reference gets a one-entry list of
            // FA.Reset.
            if (debitnoteDocumentReferences.Count() > 0 && validStatuses.Contains(document.Status))
            {
                _actions = new List<KeyValuePair<string, int>>();
                _actions.Add(FA.Reset);
            }
        }

        protected override void HandleHasDocumentReferenceByMe()
        {
            var document = _document;
            // Same filter as the to-me branch, applied to references this note makes.
            var debitnoteDocumentReferences = _referencedByMe.Where(c => (c.Type == DocumentReferenceTypes.Reference && c.DocumentType == DocumentTypes.CreditNote) ||
                                                                   (c.Type == DocumentReferenceTypes.Receipt && (c.DocumentType == DocumentTypes.Receipt || c.DocumentType == DocumentTypes.CreditReceipt)))
                                                               .Where(c => c.IsDelete == false).ToList();
            var validStatuses = new List<DebitNoteStatus>()
            {
                DebitNoteStatus.Viewed,
            };
            // Same Viewed-only test; on a match every incoming action is dropped in favour of
            // FA.Reset.
            if (debitnoteDocumentReferences.Count() > 0 && validStatuses.Contains(document.Status))
            {
                _actions = new List<KeyValuePair<string, int>>();
                _actions.Add(FA.Reset);
            }
        }
    }
}
