/*
 * Request body for setting a bank menu order. It holds one grouping id and the items in their
 * desired order, and the item list starts empty.
 */
using AutoMapper;
using Elastic.Apm.Api;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Services;
using System.Collections.Generic;

namespace Dallanix.Logic.Models.BankMenu
{
    public class BankMenuEntriesModel
    {
        public BankMenuEntriesModel()
        {
            this.BankMenuItems = new List<BankMenuItem>();

        }
        public int BankMenuGrouping { get; set; }
        public List<BankMenuItem> BankMenuItems { get; set; }


    }
}
