/*
 * Maps a purchase's status to the actions offered for it. Draft and Waiting offer a mix of status
 * pairs and FA entries, while Cancelled and Rejected offer only Reset.
 */
using System.Collections.Generic;
using Dallanix.Data;
using Dallanix.Data.Extensions;
using Dallanix.Data.Models.Mongo;

namespace Dallanix.Logic.Helpers
{
    public class PurchaseActionSheet : DocumentActionSheetHelper<Purchase, MongoDocument>
	{
		public PurchaseActionSheet(ICurrentProfile currentProfile, Purchase document, MongoDocument mongoDocument, List<DocumentReference> referencedByMe, List<DocumentReference> referencedToMe)
			: base(currentProfile, document, mongoDocument, referencedByMe, referencedToMe)
		{

		}

		/// <summary>
		/// Only the status is read; no reference lists or migration checks are used. Any status
		/// without a case returns an empty list.
		/// </summary>
		public override List<KeyValuePair<string, int>> GetSheet()
		{
			var actions = new List<KeyValuePair<string, int>>();

			// Each status pair joins the status's ToCamelize text with its numeric value, in the
			// same form as the FA entries.
			var cancel = new KeyValuePair<string, int>(PurchaseStatus.Cancelled.ToCamelize(), (int)PurchaseStatus.Cancelled);
			var waiting = new KeyValuePair<string, int>(PurchaseStatus.Waiting.ToCamelize(), (int)PurchaseStatus.Waiting);

			switch (_document.Status)
			{
				case PurchaseStatus.Draft:
					actions = new List<KeyValuePair<string, int>> { 
						waiting,
						FA.ReceivePayment,
						cancel
					};

					break;
				case PurchaseStatus.Waiting:
					actions = new List<KeyValuePair<string, int>>
					{
						FA.ReceivePayment,
						cancel,
						FA.Reset
					};

					break;
				case PurchaseStatus.Cancelled:
				case PurchaseStatus.Rejected:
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
