/*
 * One dated depreciation row for the book of account, with its document serial, local and foreign
 * descriptions, amount and record id.
 */
using System;

namespace Dallanix.Logic.Models
{
    public class DepreciationBookOfAccount
    {
        public DateTime PostedDate { get; set; }
        public string DocumentSerial { get; set; }
        public string Description { get; set; }
        public string DescriptionForeign { get; set; }
        public decimal Value { get; set; }
        public long RecordId { get; set; }
    }
}
