/*
 * Declares an internal, Task-based search that turns a SimpleQuery into a
 * BankingChannelDTOListResult.
 */
using Dallanix.Logic.Models;
using System.Threading.Tasks;

namespace Dallanix.Logic.Interfaces
{
    internal interface IBankingChannelsService
    {
        Task<BankingChannelDTOListResult> FindResultByAsync(SimpleQuery searchQuery);
    }
}
