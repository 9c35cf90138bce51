/*
 * Plain data holder for a banking channel: id, optional chart-of-account id, channel type, untyped
 * detail and action entries.
 */
using System.Collections.Generic;

namespace Dallanix.Logic.Models.BankingChannel
{
    public class BankingChannelRedisDTO
    {
        public long Id { get; set; }
        public long? ChartOfAccountId { get; set; }

        public BankingChannelType BankingChannelType { get; set; }
        public object Detail { get; set; }

        /// <summary>
        /// A list of pairs, not a dictionary, so duplicate keys are allowed.
        /// </summary>
        public List<KeyValuePair<string, int>> actions { get; set; }
    }
}
