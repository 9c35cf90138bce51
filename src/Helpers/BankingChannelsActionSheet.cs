using System.Collections.Generic;

using Dallanix.Logic.Models;

namespace Dallanix.Logic.Helpers
{
    public static class BankingChannelsActionSheet
    {
        /// <summary>
        /// The actions offered for a banking channel in the given status.
        /// </summary>
        public static List<KeyValuePair<string, int>> GetSheet(BankingChannelsStatus status)
        {
            return new List<KeyValuePair<string, int>>();
        }
    }
}
