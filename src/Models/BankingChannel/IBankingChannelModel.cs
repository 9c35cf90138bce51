/*
 * Describes a banking channel by its id, type, URL and status, with the status kept both as an
 * enum and as a string.
 */
namespace Dallanix.Logic.Models.BankingChannel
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
