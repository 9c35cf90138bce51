/*
 * Redis key kinds for banking channels: the full list or a single channel.
 */
namespace Dallanix.Logic.Models
{
    public enum RedisBankingChannelsKeys
    {
        AllChannels = 1,
        EachChannel = 3
    }
}
