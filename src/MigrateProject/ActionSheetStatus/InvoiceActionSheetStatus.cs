/*
 * Tailors the action key/value list shown for an invoice, choosing a path by whether other
 * documents reference it and otherwise by the Mongo document's credit type. HandleStatus runs at
 * most one of HandleHasDocumentReference, CreditCashType or CreditDaysType and then always calls
 * RemoveActions. Branches either edit _actions directly or queue pairs in RemoveList and set
 * IsRemoveStatus for that final step. Reference handling reacts to live debit notes, credit notes,
 * receipts and refunds linked to the invoice. The credit-type paths insert or swap payment and
 * receipt actions depending on UsePartialReceipt and the invoice status.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Dallanix.Data;
using Dallanix.Data.Extensions;
using Dallanix.Logic.Helpers;
using Dallanix.Logic.Services;
using Dallanix.Data.Models.Mongo;
using Dallanix.Data.Models;

namespace Dallanix.Logic.MigrateProject.ActionSheetStatus
{
    public class InvoiceActionSheetStatus : BaseActionSheetStatus<Invoice, MongoDocument>
    {
        public InvoiceActionSheetStatus()
            : base()
        {

        }

        public override List<KeyValuePair<string, int>> HandleStatus()
        {
            // A referenced invoice never reaches the credit-type handling, whatever its
            // CreditType.
            if (HasReference)
            {
                HandleHasDocumentReference();
            }
            else if(_mongoDocument.CreditType == CreditTypes.Cash)
            {
                CreditCashType();
            }
            else if (_mongoDocument.CreditType == CreditTypes.Days)
            {
                CreditDaysType();
            }

            // Runs after every branch, including when none applied, so queued removals are
            // processed before the list is returned.
            RemoveActions();
            return _actions;
        }

        protected override void HandleHasDocumentReference()
        {
            // Nothing happens when the incoming reference list is null or empty, even though
            // HasReference was true.
            if (_referencedToMe != null && (_referencedToMe.Count() > 0))
            {
                HandleHasDocumentReferenceToMe();
            }
        }

        protected override void HandleHasDocumentReferenceToMe()
        {
            var document = _document;
            // Collects live incoming links that are either Reference-type from a debit or credit
            // note or Convert-type from a receipt or refund.
            var refVoucherDebitCreditNote = _referencedToMe
                .Where(c => (((c.Type == Dallanix.Data.Enumeration.DocumentReferenceTypes.Reference && (c.DocumentType == DocumentTypes.DebitNote || c.DocumentType == DocumentTypes.CreditNote)) ||
                    (c.Type == Dallanix.Data.Enumeration.DocumentReferenceTypes.Convert && (c.DocumentType == DocumentTypes.Receipt || c.DocumentType == DocumentTypes.Refund))) && !c.IsDelete))
                .ToList();

            var validInvoiceStatus = new List<InvoiceStatus> { InvoiceStatus.WaitingPayment, InvoiceStatus.Unknown };

            // The branches below are exclusive: only the first matching one changes the actions.
            if (refVoucherDebitCreditNote.Count() > 0 && validInvoiceStatus.Contains(document.Status))
            {
                var hasCanceledReceipt = refVoucherDebitCreditNote.Where(c => c.DocumentStatus == InvoiceStatus.Unknown.GetHashCode() && c.DocumentType == DocumentTypes.Receipt).Count() > 0;
                // An Unknown-status invoice with a receipt whose DocumentStatus equals Unknown's
                // integer value keeps its actions unchanged, and because of the else-if chain no
                // later branch runs either.
                if (!(document.Status == InvoiceStatus.Unknown && hasCanceledReceipt))
                {
                    _actions = new List<KeyValuePair<string, int>>();
                    _actions.Add(FA.Reset);
                }
            }
            else if (_referencedToMe.ToList().Where(c =>
                        ((c.Type == Dallanix.Data.Enumeration.DocumentReferenceTypes.Convert && c.DocumentType == DocumentTypes.Receipt) ||
                        (c.Type == Dallanix.Data.Enumeration.DocumentReferenceTypes.Reference && c.DocumentType == DocumentTypes.Receipt))
                        && !c.IsDelete).Count() > 0)
            {
                // Any live receipt link, Convert or Reference, puts received just before
                // UpgradeToReceipt and queues the WHT actions for removal. When an action is
                // absent, FirstOrDefault yields a default pair with a null key, and that default
                // is queued too.
                var upgradeToReceiptIndex = _actions.IndexOf(FA.UpgradeToReceipt);
                var claimWhtKeyPair = _actions.Where(c => c.Key == DocumentActions.WorkWithWht.ToCamelize()).FirstOrDefault();
                var sendWhtKeyPair = _actions.Where(c => c.Key == DocumentActions.RequestWorkWithWht.ToCamelize()).FirstOrDefault();

                if (upgradeToReceiptIndex != -1)
                {
                    _actions.Insert(upgradeToReceiptIndex, FA.received);
                }

                RemoveList.Add(sendWhtKeyPair);
                RemoveList.Add(claimWhtKeyPair);
                IsRemoveStatus = true;
            }
            else if (document.Status == InvoiceStatus.Canceled)
            {
                // A canceled invoice loses all its actions. Reset comes back when nothing is
                // linked, or when no linked debit note or credit note has its own Canceled status
                // value.
                _actions = new List<KeyValuePair<string, int>>();
                if (refVoucherDebitCreditNote.Count <= 0)
                {
                    _actions.Add(FA.Reset);
                }
                else if ((refVoucherDebitCreditNote.Count > 0 &&
                         !refVoucherDebitCreditNote.Where(c => c.DocumentStatus == DebitNoteStatus.Canceled.GetHashCode() && c.DocumentType == DocumentTypes.DebitNote).Any() &&
                         !refVoucherDebitCreditNote.Where(c => c.DocumentStatus == CreditNoteStatus.Canceled.GetHashCode() && c.DocumentType == DocumentTypes.CreditNote).Any()))
                {
                    _actions.Add(FA.Reset);
                }
            }
            else if (_document.Status == InvoiceStatus.Partaial && refVoucherDebitCreditNote.Count > 0)
            {
                // For a partially paid invoice, the clear-billing action for each note type
                // already linked is queued for removal, together with UpgradeToReceipt, void and
                // Reset.
                var debitClearBilling = refVoucherDebitCreditNote.Where(c => c.DocumentType == DocumentTypes.DebitNote).Count() > 0;
                var creditClearBilling = refVoucherDebitCreditNote.Where(c => c.DocumentType == DocumentTypes.CreditNote).Count() > 0;
                if (debitClearBilling)
                {
                    var debitClearBillingKeyPair = _actions.Where(c => c.Key == DocumentActions.DebitNoteClearBilling.ToCamelize()).FirstOrDefault();
                    RemoveList.Add(debitClearBillingKeyPair);
                }
                if (creditClearBilling)
                {
                    var creditClearBillingKeyPair = _actions.Where(c => c.Key == DocumentActions.CreditNoteClearBilling.ToCamelize()).FirstOrDefault();
                    RemoveList.Add(creditClearBillingKeyPair);
                }
                RemoveList.Add(FA.UpgradeToReceipt);
                RemoveList.Add(FA.@void);
                RemoveList.Add(FA.Reset);
            }
        }

        protected override void CreditCashType()
        {
            if (UsePartialReceipt)
            {
                // With partial receipts enabled, ReceivePayment is replaced in place by five
                // upgrade actions: if it sits at index 2, they are inserted at 3 to 7, then
                // RemoveAt(2) shifts them down to 2 to 6 in the same order.
                var receivePaymentidx = _actions.IndexOf(FA.ReceivePayment);
                var idx = receivePaymentidx;
                if (idx != -1)
                {
                    _actions.Insert(++idx, FA.UpgradeToReceipt);
                    _actions.Insert(++idx, FA.UpgradeToBatchBillingNote);
                    _actions.Insert(++idx, FA.UpgradeToBatchReceipt);
                    _actions.Insert(++idx, FA.UpgradeToCreditNote);
                    _actions.Insert(++idx, FA.UpgradeToDebitNote);

                    _actions.RemoveAt(receivePaymentidx);
                }
            }
        }

        protected override void CreditDaysType()
        {
            //user doesn't opt-in partial receipt
            if (!UsePartialReceipt)
            {
                // Without partial receipts, ReceivePayment is inserted right before
                // UpgradeToReceipt when that action exists.
                var upgradeToReceiptIndex = _actions.IndexOf(FA.UpgradeToReceipt);

                if (upgradeToReceiptIndex != -1)
                {
                    _actions.Insert(upgradeToReceiptIndex, FA.ReceivePayment);
                }

                //user doesn't have receipt referenced document
                if (!(_referencedToMe?.Count(c => c.DocumentType == DocumentTypes.Receipt) > 0))
                {
                    // When _referencedToMe is null, the lifted comparison null > 0 is false, so
                    // the WHT and clear-billing actions are removed at once, just as when no
                    // receipt is linked.
                    _actions.RemoveAll(c => c.Key == DocumentActions.RequestWorkWithWht.ToCamelize()
                        || c.Key == DocumentActions.PrintWorkWithWht.ToCamelize()
                        || c.Key == DocumentActions.WorkWithWht.ToCamelize()
                        || c.Key == DocumentActions.DebitNoteClearBilling.ToCamelize() || c.Key == DocumentActions.CreditNoteClearBilling.ToCamelize());
                }
            }
            // This block runs regardless of UsePartialReceipt, and the index is looked up again
            // because the earlier insert may have shifted UpgradeToReceipt.
            if (_document.Status == InvoiceStatus.WaitingPayment)
            {
                var upgradeToReceiptIndex = _actions.IndexOf(FA.UpgradeToReceipt);
                var claimWhtKeyPair = _actions.Where(c => c.Key == DocumentActions.WorkWithWht.ToCamelize()).FirstOrDefault();
                var sendWhtKeyPair = _actions.Where(c => c.Key == DocumentActions.RequestWorkWithWht.ToCamelize()).FirstOrDefault();
                var printWhtKeyPair = _actions.Where(c => c.Key == DocumentActions.PrintWorkWithWht.ToCamelize()).FirstOrDefault();
                var debitClearBillingKeyPair = _actions.Where(c => c.Key == DocumentActions.DebitNoteClearBilling.ToCamelize()).FirstOrDefault();
                var creditClearBillingKeyPair = _actions.Where(c => c.Key == DocumentActions.CreditNoteClearBilling.ToCamelize()).FirstOrDefault();

                if (upgradeToReceiptIndex != -1)
                {
                    _actions.Insert(upgradeToReceiptIndex, FA.ReceivePayment);
                }

                // Unlike the RemoveAll above, these pairs are only queued for RemoveActions, and
                // missing actions contribute default pairs.
                RemoveList.Add(claimWhtKeyPair);
                RemoveList.Add(sendWhtKeyPair);
                RemoveList.Add(printWhtKeyPair);
                RemoveList.Add(debitClearBillingKeyPair);
                RemoveList.Add(creditClearBillingKeyPair);
                IsRemoveStatus = true;
            }
        }
    }
}
