/*
 * A per-company cache split by channel key for storing and reading, while Remove takes only the
 * company id.
 */
using Dallanix.Logic.Services;
using Newtonsoft.Json;

namespace Dallanix.Logic.Interfaces
{
    public interface IRedisBankingChannelsService
    {
        void SetHashData(long companyId, object bankingChannels, RedisBankingChannelsKeys channel);   
        string GetValue(long companyId, RedisBankingChannelsKeys channel);
        void Remove(long companyId);
    }
}
