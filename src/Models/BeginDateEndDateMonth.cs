/*
 * Holds a begin date and an end date; nothing here checks their order.
 */
using System;
using System.Web;

namespace Dallanix.Logic.Models
{
    public class BeginDateEndDateMonth
    {
        public DateTime BeginDate { get; set; }
        public DateTime EndDate { get; set; }
    }
}
