/*
 * Picks the actions offered for a debit note from its status. It follows the shape of the
 * credit-note sheet with two differences: the draft case never offers ReceivePayment, and there is
 * no Approved branch. GetSheet computes a finished-receipt flag up front, switches on status, and
 * in the cancelled states inspects child references that point at this note. When the note counts
 * as migrated for the profile's company, a DebitNoteActionSheetStatus processes the list, and its
 * _actions becomes the result.
 */
using System.Collections.Generic;
using System.Linq;
using Dallanix.Data;
using Dallanix.Data.Extensions;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.MigrateProject.ActionSheetStatus;
using Dallanix.Logic.MigrateProject.Extensions;

namespace Dallanix.Logic.Helpers
{
    public class DebitNoteActionSheet : DocumentActionSheetHelper<DebitNote, MongoDocument>
    {
        public DebitNoteActionSheet(ICurrentProfile currentProfile, DebitNote document, MongoDocument mongoDocument, List<DocumentReference> referencedByMe, List<DocumentReference> referencedToMe)
            : base(currentProfile, document, mongoDocument, referencedByMe, referencedToMe)
        {

        }

        /// <summary>
        /// A status with no case, or a branch whose conditions all fail, returns an empty list.
        /// </summary>
        public override List<KeyValuePair<string, int>> GetSheet()
        {
            var actions = new List<KeyValuePair<string, int>>();

            // One finished pair, shared by every branch that offers it.
            var finished = new KeyValuePair<string, int>(DebitNoteStatus.Finished.ToCamelize(), (int)DebitNoteStatus.Finished);

            var referenceDocument = new List<DocumentReference>();

            var referenceDocumentToMe = new List<DocumentReference>();
            var childCNReceiptToMe = false;

            var referencedToDnDocument = new List<DocumentReference>();
            var childDNReceiptToMe = false;

            var purchaseChildReceipt = false;

            if (_referencedByMe != null)
            {
                // True when a non-deleted reference from this note (DocumentId equal to its Id)
                // targets a Finished invoice receipt. Only the Finished case reads it.
                purchaseChildReceipt = _referencedByMe.Where(c => c.DocumentId == _document.Id && !c.IsDelete && c.ReferenceDocumentType == DocumentTypes.InvoiceReceipt && c.RefDocumentStatus == (int)InvoiceReceiptStatus.Finished).Count() > 0;
            }


            switch (_document.Status)
            {
                case DebitNoteStatus.Draft:

                    if (_referencedByMe != null)
                    {
                        // This filter has no DocumentId match, so any non-deleted invoice receipt
                        // reference in the list counts.
                        referenceDocument = _referencedByMe.Where(c => c.ReferenceDocumentType == DocumentTypes.InvoiceReceipt && !c.IsDelete).ToList();
                    }

                    var canceledReceipt = referenceDocument.Where(i => i.RefDocumentStatus == (int)InvoiceReceiptStatus.Cancelled).Count();

                    // Any cancelled receipt cuts the draft list to finished alone. Otherwise the
                    // three-entry list is returned, whether or not receipts exist.
                    if (canceledReceipt > 0)
                    {
                        actions = new List<KeyValuePair<string, int>> {
                            finished
                        };
                    }
                    else
                    {
                        actions = new List<KeyValuePair<string, int>> {
                            FA.UpgradeToBatchBillingNote,
                            FA.UpgradeToBatchReceipt,
                            finished
                        };
                    }

                    break;
                case DebitNoteStatus.Waiting:
                    actions = new List<KeyValuePair<string, int>>
                    {
                        FA.Reset
                    };

                    break;
                case DebitNoteStatus.Finished:
                    // A finished invoice receipt reference suppresses Reset, leaving the list
                    // empty.
                    if (!purchaseChildReceipt)
                    {
                        actions = new List<KeyValuePair<string, int>>
                        {
                            FA.Reset
                        };
                    }

                    break;
                case DebitNoteStatus.Cancelled:
                    if (_referencedToMe != null)
                    {
                        // The child links counted here are credit notes, and their statuses are
                        // compared against CreditNoteStatus values.
                        referenceDocumentToMe = _referencedToMe.Where(c => c.Type == DocumentReferenceTypes.Child && c.DocumentType == DocumentTypes.CreditNote && !c.IsDelete).ToList();
                        childCNReceiptToMe = referenceDocumentToMe.Count() > 0;
                    }
                    // If such a child exists but none is Finished, neither this block nor the next
                    // adds anything, so the list is empty.
                    if (childCNReceiptToMe)
                    {
                        var canceledFinished = referenceDocumentToMe.Where(b => b.DocumentStatus == (int)CreditNoteStatus.Finished).Count();
                        if (canceledFinished > 0)
                        {
                            actions.Add(finished);
                            break;
                        }


                    }

                    // With no credit-note child, four entries are returned, ending with Reset.
                    if (!childCNReceiptToMe)
                    {
                       
                        actions = new List<KeyValuePair<string, int>>
                        {
                            FA.UpgradeToBatchBillingNote,
                            FA.UpgradeToBatchReceipt,
                            finished,
                            FA.Reset
                        };
                    }
                    break;

                case DebitNoteStatus.CancelledFinished:

                    if (_referencedToMe != null)
                    {
                        referenceDocumentToMe = _referencedToMe.Where(c => c.Type == DocumentReferenceTypes.Child && c.DocumentType == DocumentTypes.CreditNote && !c.IsDelete).ToList();
                        childCNReceiptToMe = referenceDocumentToMe.Count() > 0;

                        // Debit-note children matter only when no credit-note child exists.
                        referencedToDnDocument = _referencedToMe.Where(c => c.Type == DocumentReferenceTypes.Child && c.DocumentType == DocumentTypes.DebitNote && !c.IsDelete).ToList();
                        childDNReceiptToMe = referencedToDnDocument.Count() > 0;
                    }

                    // The first match wins. A Finished credit-note child gives finished, and a
                    // Waiting or Draft one gives Reset. Any other child status leaves the list
                    // empty.
                    if (childCNReceiptToMe)
                    {
                        if (referenceDocumentToMe.Where(b => b.DocumentStatus == (int)CreditNoteStatus.Finished).Count() > 0)
                        {
                            actions.Add(finished);
                            break;
                        }

                        if (referenceDocumentToMe.Where(b => b.DocumentStatus == (int)CreditNoteStatus.Waiting || b.DocumentStatus == (int)CreditNoteStatus.Draft).Count() > 0)
                        {
                            actions.Add(FA.Reset);
                            break;
                        }
                    }


                    // When only debit-note children exist, a Finished one gives finished;
                    // otherwise nothing is added.
                    if (!childCNReceiptToMe && childDNReceiptToMe)
                    {
                        if (referencedToDnDocument.Where(r => r.DocumentStatus == (int)DebitNoteStatus.Finished).Count() > 0)
                        {
                            actions.Add(finished);
                            break;
                        }
                    }

                    // With no children of either kind, both finished and Reset are offered.
                    if (!childCNReceiptToMe && !childDNReceiptToMe)
                    {
                        actions.Add(finished);
                        actions.Add(FA.Reset);
                    }


                    break;
                default:
                    break;
            }

            // This runs after the switch for every status, on the list built above.
            if (_document.IsDocumentMigration(_currentProfile.CompanyMigrations))
            {
                var debitNoteActionSheetWithMigration = new DebitNoteActionSheetStatus();

                debitNoteActionSheetWithMigration.Process(
                    _currentProfile,
                    actions,
                    _document,
                    _mongoDocument,
                    _referencedToMe,
                    _referencedByMe);

                // The migration helper's list replaces the local one outright.
                actions = debitNoteActionSheetWithMigration._actions;
                
            }

            return actions;
        }
    }
}
