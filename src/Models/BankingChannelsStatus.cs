/*
 * Status of a banking channel; Active, Enable and Enabled alias Activated.
 */
namespace Dallanix.Logic.Models
{
    public enum BankingChannelsStatus
    {
        Activated,
        Active = Activated,
        Enable = Activated,
        Enabled = Activated,
        Cancel,
        WaitApprove
    }
}
