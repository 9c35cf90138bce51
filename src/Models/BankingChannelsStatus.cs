namespace Dallanix.Logic.Models
{
    public enum BankingChannelsStatus
    {
        Activated,
        Active,
        Cancel,
        Enable,
        Enabled,
        WaitApprove
    }
}
