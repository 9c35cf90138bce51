/*
 * Chooses the actions a withholding tax document offers, based on its status. Each entry pairs the
 * camel-cased name of a status or FA action with its integer value. A draft can only move to
 * pending, and a pending document can move to complete or be reset. A complete document can only
 * be reset.
 */
using System.Collections.Generic;
using Dallanix.Data;
using Dallanix.Data.Extensions;

namespace Dallanix.Logic.Helpers
{
    public class WithholdingTaxActionSheet : DocumentActionSheetHelper<WithholdingTax, Data.Models.Mongo.TaxDocument>
    {
        public WithholdingTaxActionSheet(ICurrentProfile currentProfile, WithholdingTax document, Data.Models.Mongo.TaxDocument mongoDocument, List<DocumentReference> referencedByMe, List<DocumentReference> referencedToMe) : base(currentProfile, document, mongoDocument, referencedByMe, referencedToMe) { }

        public override List<KeyValuePair<string, int>> GetSheet()
        {
            // Any status without a case below yields this empty list.
            var sheet = new List<KeyValuePair<string, int>>();
            var draft = new KeyValuePair<string, int>(WithholdingTaxStatus.Draft.ToCamelize(), (int)(WithholdingTaxStatus.Draft));
            var complete = new KeyValuePair<string, int>(WithholdingTaxStatus.Complete.ToCamelize(), (int)(WithholdingTaxStatus.Complete));
            var pending = new KeyValuePair<string, int>(WithholdingTaxStatus.Pending.ToCamelize(), (int)(WithholdingTaxStatus.Pending));

            switch (_document.Status)
            {
                // Reset is offered from Pending and Complete, but not from Draft.
                case WithholdingTaxStatus.Pending:
                    sheet = new List<KeyValuePair<string, int>>() 
				{	
					complete,
					FA.Reset
            };
                    break;
                case WithholdingTaxStatus.Draft:
                    sheet = new List<KeyValuePair<string, int>>() 
				{	
					pending				
				};
                    break;
                case WithholdingTaxStatus.Complete:
                    sheet = new List<KeyValuePair<string, int>>() { FA.Reset };
                    break;
            }

            return sheet;
        }
    }
}
