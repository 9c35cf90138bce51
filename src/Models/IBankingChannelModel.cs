/*
 * Shape of a banking channel: id, channel type, URL and status, plus a StatusString that is set
 * independently of Status.
 */
namespace Dallanix.Logic.Models
{
    public interface IBankingChannelModel
    {
        long Id { get; set; }
        BankingChannelType BankingChannelType { get; set; }
        string Url { get; set; }
        BankingChannelsStatus Status { get; set; }
        string StatusString { get; set; }
    }
}
