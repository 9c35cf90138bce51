/*
 * Adds the creator's display name to the auto-key history record it extends.
 */
using Dallanix.Data;
using Dallanix.Data.Models;

namespace Dallanix.Logic.Models
{
    public class HistoryResult : AutoKeyHistory
    {
        public string CreatedName { get; set; }
    }
}
