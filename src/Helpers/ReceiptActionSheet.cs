/*
 * Chooses the actions offered for a receipt from its status, with one extra rule. Once the receipt
 * is finished, Reset is offered only if no finished invoice receipt, billing note, invoice deposit
 * receipt or credit note is referenced from it. GetSheet computes that flag first from the by-me
 * references and then switches on status.
 */
using System.Collections.Generic;
using System.Linq;
using Dallanix.Data;
using Dallanix.Data.Extensions;
using Dallanix.Data.Models.Mongo;

namespace Dallanix.Logic.Helpers
{
    public class ReceiptActionSheet : DocumentActionSheetHelper<Receipt, MongoDocument>
	{
		public ReceiptActionSheet(ICurrentProfile currentProfile, Receipt document, MongoDocument mongoDocument, List<DocumentReference> referencedByMe, List<DocumentReference> referencedToMe)
			: base(currentProfile, document, mongoDocument, referencedByMe, referencedToMe)
		{

		}   
		

		public override List<KeyValuePair<string, int>> GetSheet()
		{
			var actions = new List<KeyValuePair<string, int>>();

			var finished = new KeyValuePair<string, int>(ReceiptStatus.Finished.ToCamelize(), (int)ReceiptStatus.Finished);

            // This stays false when _referencedByMe is null, which still lets a finished receipt
            // offer Reset.
            var referencedConvertedExpense = false;
            if (_referencedByMe != null)
            {
                // Matches non-deleted references from this receipt (DocumentId equal to its Id)
                // whose target is one of four document types in that type's own Finished status.
                // For example, a reference to a finished billing note sets the flag, but a
                // reference to a draft one does not.
                referencedConvertedExpense =
                    _referencedByMe
                        .Where(
                            c => (c.DocumentId == _document.Id && ! c.IsDelete)
                                && (
                                    (c.ReferenceDocumentType == DocumentTypes.InvoiceReceipt && c.RefDocumentStatus == (int)InvoiceReceiptStatus.Finished) ||
                                    (c.ReferenceDocumentType == DocumentTypes.BillingNote && c.RefDocumentStatus == (int)BillingNoteStatus.Finished) ||
                                    (c.ReferenceDocumentType == DocumentTypes.InvoiceDepositReceipt && c.RefDocumentStatus == (int)InvoiceDepositReceiptStatus.Finished) ||
                                    (c.ReferenceDocumentType == DocumentTypes.CreditNote && c.RefDocumentStatus == (int)CreditNoteStatus.Finished)
                                    )
                        ).Count() > 0;
            }

            switch (_document.Status)
			{
				case ReceiptStatus.Draft:
					actions = new List<KeyValuePair<string, int>> { 
						FA.ReceivePayment,
						finished
					};

					break;
				case ReceiptStatus.Waiting:
					actions = new List<KeyValuePair<string, int>> { 
						finished,
						FA.Reset
					};

                    break;
				case ReceiptStatus.Finished:

                    // When the flag is true, the list stays empty.
                    if (referencedConvertedExpense is false)
                    {
                        actions = new List<KeyValuePair<string, int>> { 
							 FA.Reset
						};
					} 

					break;
				// Any other status returns an empty list.
				default:
					break;
			}

			return actions;
		}
	}
}
