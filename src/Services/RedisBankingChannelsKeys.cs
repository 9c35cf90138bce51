/*
 * Lists two key kinds, one for all channels and one for each channel, with explicit values 1 and
 * 3.
 */
namespace Dallanix.Logic.Services
{
    public enum RedisBankingChannelsKeys
    {
        AllChannels = 1,
        EachChannel = 3
    }
}
