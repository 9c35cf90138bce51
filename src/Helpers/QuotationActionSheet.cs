/*
 * Builds the actions offered for one quotation from its current Status alone. Each entry pairs a
 * camel-cased status name with that status's integer value, and GetSheet picks a fixed list for
 * each status. The constructor passes every argument unchanged to the base helper, and GetSheet
 * reads the inherited _document.
 */
using System.Collections.Generic;
using Dallanix.Data;
using Dallanix.Data.Models.Mongo;

namespace Dallanix.Logic.Helpers
{
    /// <summary>
    /// Actions a user may pick for a quotation, from its status alone. An open or accepted
    /// quotation can be upgraded to a billing note, invoice or cash invoice.
    /// </summary>
    public class QuotationActionSheet : DocumentActionSheetHelper<Quotation, MongoDocument>
    {
        public QuotationActionSheet(ICurrentProfile currentProfile, Quotation document, MongoDocument mongoDocument, List<DocumentReference> referencedByMe, List<DocumentReference> referencedToMe)
            : base(currentProfile, document, mongoDocument, referencedByMe, referencedToMe)
        {
        }

        public override List<KeyValuePair<string, int>> GetSheet()
        {
            // Any status without a case below keeps this empty list, so callers get no actions
            // rather than null.
            var actions = new List<KeyValuePair<string, int>>();

            // The value is the enum's integer, so a picked entry can be cast back to a
            // QuotationStatus.
            var accepted = new KeyValuePair<string, int>(QuotationStatus.Accepted.ToCamelize(), (int)QuotationStatus.Accepted);
            var rejected = new KeyValuePair<string, int>(QuotationStatus.Rejected.ToCamelize(), (int)QuotationStatus.Rejected);
            var cancel = new KeyValuePair<string, int>(QuotationStatus.Cancel.ToCamelize(), (int)QuotationStatus.Cancel);

            switch (_document.Status)
            {
                case QuotationStatus.Open:
                    actions = new List<KeyValuePair<string, int>>
                    {
                        accepted,
                        rejected,
                        FA.UpgradeToBillingNote,
                        FA.UpgradeToInvoice,
                        FA.UpgradeToCashInvoice,
                        cancel
                    };

                    break;
                // Accepted and rejected are no longer offered once a quotation is accepted, and a
                // reset becomes available.
                case QuotationStatus.Accepted:
                    actions = new List<KeyValuePair<string, int>>
                    {
                        FA.UpgradeToBillingNote,
                        FA.UpgradeToInvoice,
                        FA.UpgradeToCashInvoice,
                        cancel,
                        FA.Reset
                    };

                    break;
                // These three statuses share one list whose only action is a reset.
                case QuotationStatus.Rejected:
                case QuotationStatus.Cancel:
                case QuotationStatus.Expired:
                    actions = new List<KeyValuePair<string, int>>
                    {
                        FA.Reset
                    };

                    break;
            }

            return actions;
        }
    }
}
