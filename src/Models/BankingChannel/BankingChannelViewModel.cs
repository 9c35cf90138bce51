/*
 * Carries banking channel data for JSON transfer: one channel with its account link, type, detail
 * and action pairs, and a grouping of result lists by channel kind.
 */
using Dallanix.Logic.Services;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dallanix.Logic.Models.BankingChannel
{
    public class BankingChannelDTO
    {
        public long Id { get; set; }
        public long? ChartOfAccountId { get; set; }
        public BankingChannelType BankingChannelType { get; set; }

        /// <summary>
        /// Detail is typed by an interface, so JSON reading and writing goes through
        /// RedisConverter.
        /// </summary>
        [JsonConverter(typeof(RedisConverter))]
        public IBankingChannelModel Detail { get; set; }
        public List<KeyValuePair<string, int>> actions { get; set; }
    }


    public class BankingEachChannelsDTO
    {
        public IEnumerable<BankAccountResult> BankAccounts { get; set; }
        public IEnumerable<PettyCashResult> PettyCashes { get; set; }
        public IEnumerable<ChequeResult> Cheques { get; set; }
        public IEnumerable<CreditCardResult> CreditCards { get; set; }
        public IEnumerable<OtherChannelsResult> OtherChannels { get; set; }
    }
}
