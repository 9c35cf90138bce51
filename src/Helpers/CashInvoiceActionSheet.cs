/*
 * Chooses which actions a cash invoice offers, based on its current status. Each entry pairs the
 * camel-cased name of a status or action with its integer value, and the shared action pairs come
 * from FA. The constructor hands all of its inputs to DocumentActionSheetHelper. GetSheet reads
 * the inherited _document and, for approved invoices, uses the inherited hasDocRefToMe lookup over
 * document references.
 */
using System.Collections.Generic;

using Dallanix.Data;
using Dallanix.Data.Extensions;
using Dallanix.Data.Models;

namespace Dallanix.Logic.Helpers
{
    public class CashInvoiceActionSheet : DocumentActionSheetHelper<CashInvoice, Data.Models.Mongo.MongoDocument>
    {
        public CashInvoiceActionSheet(ICurrentProfile currentProfile, CashInvoice document, Data.Models.Mongo.MongoDocument mongoDocument, List<DocumentReference> referencedByMe, List<DocumentReference> referencedToMe) : base(currentProfile, document, mongoDocument, referencedByMe, referencedToMe) { }

        public override List<KeyValuePair<string, int>> GetSheet()
        {
            // A status that matches no case below returns this empty list.
            var sheet = new List<KeyValuePair<string, int>>();
            var draft = new KeyValuePair<string, int>(CashInvoiceStatus.Draft.ToCamelize(), (int)(CashInvoiceStatus.Draft));
            var partial = new KeyValuePair<string, int>(CashInvoiceStatus.Partial.ToCamelize(), (int)(CashInvoiceStatus.Partial));
            var waitingApproval = new KeyValuePair<string, int>(CashInvoiceStatus.WaitingApproval.ToCamelize(), (int)(CashInvoiceStatus.WaitingApproval));
            var rejected = new KeyValuePair<string, int>(CashInvoiceStatus.Rejected.ToCamelize(), (int)(CashInvoiceStatus.Rejected));
            var approved = new KeyValuePair<string, int>(CashInvoiceStatus.Approved.ToCamelize(), (int)(CashInvoiceStatus.Approved));

            switch (_document.Status)
            {
                // A draft can take a payment or be submitted for approval, but it offers no Reset.
                case CashInvoiceStatus.Draft:
                    sheet = new List<KeyValuePair<string, int>>() 
				{					
					FA.ReceivePayment,
					waitingApproval,					
			};
                    break;
                case CashInvoiceStatus.Partial:
                    sheet = new List<KeyValuePair<string, int>>() 
				{	
					FA.ReceivePayment,
					waitingApproval,
					FA.Reset
				};
                    break;
                // The waiting-approval entry is offered only while no receipt refers to this
                // invoice. Once one does, an approved invoice offers nothing.
                case CashInvoiceStatus.Approved:
                    sheet = new List<KeyValuePair<string, int>>();
                    if (hasDocRefToMe(_document, DocumentTypes.Receipt) == false)
                    {
                        sheet.Add(waitingApproval);
                    }
                    break;
                // A rejected invoice can go back to waiting approval or be reset, but it cannot
                // take a payment.
                case CashInvoiceStatus.Rejected:
                    sheet = new List<KeyValuePair<string, int>>() 
				{	
					waitingApproval,					
					FA.Reset
				};
                    break;
                // While waiting for approval, Reset is the only action offered.
                case CashInvoiceStatus.WaitingApproval:
                    sheet = new List<KeyValuePair<string, int>>() { FA.Reset };
                    break;
            }
            return sheet;
        }
    }
}
