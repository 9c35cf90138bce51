/*
 * Holds the shared state and entry point for deciding which actions a document's action sheet
 * offers. Process stores the profile, the incoming action list, the document pair and both
 * reference lists, derives UsePartialReceipt and HasReference from them, and then calls the
 * virtual HandleStatus. Process discards the value HandleStatus returns, so an override must leave
 * its outcome in _actions. The base HandleStatus and the reference and credit hooks do nothing, so
 * a plain instance keeps the actions exactly as passed in.
 */
using Dallanix.Data;
using Dallanix.Data.Mongo;
using Dallanix.Logic.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dallanix.Logic.MigrateProject.ActionSheetStatus
{
    public class BaseActionSheetStatus<T, TMongoDocument>
        where T : class, IDocument
        where TMongoDocument : class, IMongoDocument, new()
    {
        public ICurrentProfile _currentProfile;

        public List<KeyValuePair<string, int>> _actions { get; set; }
        public T _document { get; set; }
        public TMongoDocument _mongoDocument { get; set; }
        public List<DocumentReference> _referencedToMe { get; set; }
        public List<DocumentReference> _referencedByMe { get; set; }

        public bool UsePartialReceipt { get; set; }
        /// <summary>
        /// True when either reference list is non-null and non-empty; Process computes it before
        /// HandleStatus runs, so overrides can branch on it.
        /// </summary>
        public bool HasReference { get; set; }
        public bool IsRemoveStatus = false;

        /// <summary>
        /// Pairs that RemoveActions strips from _actions; it starts empty for each new instance.
        /// </summary>
        public List<KeyValuePair<string, int>> RemoveList { get; set; }

        public BaseActionSheetStatus()
        {
            RemoveList = new List<KeyValuePair<string, int>>();
        }

        public virtual void Process(
            ICurrentProfile currentProfile,
            List<KeyValuePair<string, int>> actions,
            T document,
            TMongoDocument mongoDocument,
            List<DocumentReference> referencedToMe = null,
            List<DocumentReference> referencedByMe = null)
        {
            // These fields are stored before the flags are derived, because HasReference and every
            // HandleStatus override read them; currentProfile, its Company and CompanyPreferences
            // must be non-null for the next step.
            _currentProfile = currentProfile;
            _actions = actions;
            _document = document;
            _mongoDocument = mongoDocument;
            _referencedToMe = referencedToMe;
            _referencedByMe = referencedByMe;

            // Is company use partial receipt
            UsePartialReceipt = _currentProfile.Company.CompanyPreferences.UsePartialReceipt;

            // Has reference
            HasReference = (_referencedToMe != null && _referencedToMe.Count() > 0) ||
                           (_referencedByMe != null && _referencedByMe.Count() > 0);

            // Results are read back from _actions after this call.
            HandleStatus();
        }

        public virtual List<KeyValuePair<string, int>> HandleStatus()
        {
            // Base method, don't do anything.
            return _actions;
        }

        protected virtual void HandleHasDocumentReference()
        {
        }

        protected virtual void HandleHasDocumentReferenceToMe()
        {
        }

        protected virtual void HandleHasDocumentReferenceByMe()
        {
        }

        protected virtual void CreditCashType()
        {
        }

        protected virtual void CreditDaysType()
        {
        }

        protected void RemoveActions()
        {
            // Except compares whole key-value pairs (name and number) and yields each remaining
            // pair once, so duplicates collapse: [(a,1),(a,1),(b,2)] minus [(b,2)] becomes
            // [(a,1)].
            _actions = _actions.Except(RemoveList).ToList();
        }
    }
}
