/*
 * Declares one asynchronous search that takes a SimpleQuery and returns a
 * BankingChannelDTOListResult.
 */
using Dallanix.Logic.Models.BankingChannel;
using System.Threading.Tasks;

namespace Dallanix.Logic.Interfaces.BankingChannel
{
    interface IBankingChannelsService
    {
        Task<BankingChannelDTOListResult> FindResultByAsync(SimpleQuery searchQuery);
    }
}
