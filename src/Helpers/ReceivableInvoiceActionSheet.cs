/*
 * Maps a receivable invoice's current status to a fixed list of actions, each a label/integer pair
 * built from the status enum or taken from FA. It reads only _document.Status, with no reference,
 * deposit or migration checks.
 */
using Dallanix.CurrentProfile;
using Dallanix.Data;
using Dallanix.Data.Extensions;
using Dallanix.Data.Models.Mongo;
using System.Collections.Generic;

namespace Dallanix.Logic.Helpers
{
    public class ReceivableInvoiceActionSheet : DocumentActionSheetHelper<ReceivableInvoice, MongoDocument>
    {
        public ReceivableInvoiceActionSheet(ICurrentProfile currentProfile, ReceivableInvoice document, MongoDocument mongoDocument, List<DocumentReference> referencedByMe, List<DocumentReference> referencedToMe) : base(currentProfile, document, mongoDocument, referencedByMe, referencedToMe)
        {
        }

        public override List<KeyValuePair<string, int>> GetSheet()
        {
            var actions = new List<KeyValuePair<string, int>>();
            var saved = new KeyValuePair<string, int>(ReceivableInvoiceStatus.Draft.ToCamelize(), ((int)ReceivableInvoiceStatus.Draft));
            // Each variable holds the status one step after its name: send carries WaitingPayment
            // and waitingPayment carries Paid.
            var send = new KeyValuePair<string, int>(ReceivableInvoiceStatus.WaitingPayment.ToCamelize(), ((int)ReceivableInvoiceStatus.WaitingPayment));
            var waitingPayment = new KeyValuePair<string, int>(ReceivableInvoiceStatus.Paid.ToCamelize(), ((int)ReceivableInvoiceStatus.Paid));
            var cancel = new KeyValuePair<string, int>(ReceivableInvoiceStatus.Cancelled.ToCamelize(), ((int)ReceivableInvoiceStatus.Cancelled));

            switch (_document.Status)
            {

                case ReceivableInvoiceStatus.Draft:
                    // Draft and WaitingPayment both offer the FA.UpgradeToInvoice entry and
                    // cancel; only WaitingPayment adds reset.
                    actions = new List<KeyValuePair<string, int>>() { send, waitingPayment, FA.UpgradeToInvoice, cancel }; // 1
                    break;

                case ReceivableInvoiceStatus.WaitingPayment:

                    actions = new List<KeyValuePair<string, int>>() { waitingPayment, FA.UpgradeToInvoice, cancel, FA.Reset };  // 3
                    break;

                case ReceivableInvoiceStatus.Paid:
                case ReceivableInvoiceStatus.Cancelled:
                    // Paid and Cancelled share one branch that offers only reset.
                    actions = new List<KeyValuePair<string, int>>() { FA.Reset }; // 5, 7
                    break;

                // Any other status returns the empty list created at the start.
                default:
                    break;
            }

            return actions;
        }
    }
}
