/*
 * Chooses which actions an expense list offers, based on its current status. Each entry pairs the
 * camel-cased name of a status or action with its integer value, and shared action pairs are drawn
 * from FA. The constructor only forwards its inputs to DocumentActionSheetHelper. GetSheet reads
 * only the inherited _document's Status, so document references never affect the result here,
 * unlike the cash invoice sheet.
 */
using System.Collections.Generic;
using Dallanix.Data;
using Dallanix.Data.Extensions;

namespace Dallanix.Logic.Helpers
{
    public class ExpenseActionSheet : DocumentActionSheetHelper<ExpenseList, Data.Models.Mongo.MongoDocument>
    {
        public ExpenseActionSheet(ICurrentProfile currentProfile, ExpenseList document, Data.Models.Mongo.MongoDocument mongoDocument, List<DocumentReference> referencedByMe, List<DocumentReference> referencedToMe) : base(currentProfile, document, mongoDocument, referencedByMe, referencedToMe) { }

        public override List<KeyValuePair<string, int>> GetSheet()
        {
            // Statuses with no case below get this empty list.
            var sheet = new List<KeyValuePair<string, int>>();
            var draft = new KeyValuePair<string, int>(ExpenseStatus.Draft.ToCamelize(), (int)(ExpenseStatus.Draft));
            var partial = new KeyValuePair<string, int>(ExpenseStatus.Partial.ToCamelize(), (int)(ExpenseStatus.Partial));
            var waitingApproval = new KeyValuePair<string, int>(ExpenseStatus.WaitingApproval.ToCamelize(), (int)(ExpenseStatus.WaitingApproval));
            var rejected = new KeyValuePair<string, int>(ExpenseStatus.Rejected.ToCamelize(), (int)(ExpenseStatus.Rejected));

            switch (_document.Status)
            {
                // Draft is the one status here that offers Partial directly, and the one handled
                // status that lacks Reset.
                case ExpenseStatus.Draft:
                    sheet = new List<KeyValuePair<string, int>>() 
				{
					partial,
					FA.ReceivePayment,
                    waitingApproval
            };
                    break;
                case ExpenseStatus.Partial:
                    sheet = new List<KeyValuePair<string, int>>() 
				{	
					FA.ReceivePayment,
					waitingApproval,
					FA.Reset
				};
                    break;
                // An approved expense can be marked rejected, returned to waiting approval or
                // reset.
                case ExpenseStatus.Approved:
                    sheet = new List<KeyValuePair<string, int>>()
            {
                rejected,
                waitingApproval,
                FA.Reset
            };
                    break;
                case ExpenseStatus.Rejected:
                    sheet = new List<KeyValuePair<string, int>>()
                {	
                    waitingApproval,				
					FA.Reset
				};
                    break;
                // Closed and WaitingApproval both offer Reset alone.
                case ExpenseStatus.Closed:
                    sheet = new List<KeyValuePair<string, int>>()
                { 
                    FA.Reset				
                };
                    break;
                case ExpenseStatus.WaitingApproval:
                    sheet = new List<KeyValuePair<string, int>>()
                { 
                   FA.Reset				
                };
                    break;
            }
            return sheet;
        }
    }
}
