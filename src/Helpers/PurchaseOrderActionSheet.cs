/*
 * Maps a purchase order's status to the actions offered for it, using only the status; no
 * references or migration checks are involved. Draft can move to Waiting and Waiting can be
 * Rejected. Both of those allow the two upgrades and cancel. Rejected, Cancelled and Approved
 * offer only Reset.
 */
using System.Collections.Generic;
using Dallanix.Data;
using Dallanix.Data.Extensions;
using Dallanix.Data.Models.Mongo;

namespace Dallanix.Logic.Helpers
{
    public class PurchaseOrderActionSheet : DocumentActionSheetHelper<PurchaseOrder, MongoDocument>
	{
		public PurchaseOrderActionSheet(ICurrentProfile currentProfile, PurchaseOrder document, MongoDocument mongoDocument, List<DocumentReference> referencedByMe, List<DocumentReference> referencedToMe)
			: base(currentProfile, document, mongoDocument, referencedByMe, referencedToMe)
		{

		}

		/// <summary>
		/// Any status without a case returns an empty list.
		/// </summary>
		public override List<KeyValuePair<string, int>> GetSheet()
		{
			var actions = new List<KeyValuePair<string, int>>();

			// Each status pair joins the enum member's ToCamelize text with its numeric value.
			var cancel = new KeyValuePair<string, int>(PurchaseOrderStatus.Cancelled.ToCamelize(), (int)PurchaseOrderStatus.Cancelled);
			var waiting = new KeyValuePair<string, int>(PurchaseOrderStatus.Waiting.ToCamelize(), (int)PurchaseOrderStatus.Waiting);
			var rejected = new KeyValuePair<string, int>(PurchaseOrderStatus.Rejected.ToCamelize(), (int)PurchaseOrderStatus.Rejected);

			switch (_document.Status)
			{
				case PurchaseOrderStatus.Draft:
					actions = new List<KeyValuePair<string, int>> { 
						waiting,
						FA.UpgradeToPurchase,
						FA.UpgradeToExpense,
						cancel
					};

					break;
				case PurchaseOrderStatus.Waiting:
					actions = new List<KeyValuePair<string, int>>
					{
						rejected,
						FA.UpgradeToPurchase,
						FA.UpgradeToExpense,
						cancel,
						FA.Reset
					};

					break;
				case PurchaseOrderStatus.Rejected:
				case PurchaseOrderStatus.Cancelled:
				case PurchaseOrderStatus.Approved:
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
