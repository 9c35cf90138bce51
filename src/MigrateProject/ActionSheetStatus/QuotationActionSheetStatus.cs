/*
 * Trims the actions shown for a quotation: an unreferenced quotation in Accepted, Rejected,
 * Approved or Expired status gets an empty list, and the Close, DisplayRemark, Contact and Log
 * actions are always removed.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Dallanix.Data;
using Dallanix.Logic.Helpers;
using Dallanix.Logic.Interfaces;
using Dallanix.Data.Extensions;
using Dallanix.Data.Models;
using Dallanix.Data.Models.Mongo;

namespace Dallanix.Logic.MigrateProject.ActionSheetStatus
{
    public class QuotationActionSheetStatus : BaseActionSheetStatus<Quotation, MongoDocument>
    {
        public QuotationActionSheetStatus()
            : base()
        {

        }

        public override List<KeyValuePair<string, int>> HandleStatus()
        {
            // A quotation with references keeps its actions apart from the removals at the end.
            if (!HasReference)
            {
                List<QuotationStatus> statuses = new List<QuotationStatus>
                    {
                        QuotationStatus.Accepted,
                        QuotationStatus.Rejected,
                        QuotationStatus.Approved,
                        QuotationStatus.Expired
                    };
                if (statuses.Contains(_document.Status))
                {
                    _actions = new List<KeyValuePair<string, int>>();
                }
            }
            // Runs after the possible reset, so on a fresh empty list it simply removes nothing.
            _actions.RemoveAll(c => c.Key == DocumentActions.Close.ToCamelize() || c.Key == DocumentActions.DisplayRemark.ToCamelize() || c.Key == DocumentActions.Contact.ToCamelize() || c.Key == DocumentActions.Log.ToCamelize());
            return _actions;
        }
    }
}
