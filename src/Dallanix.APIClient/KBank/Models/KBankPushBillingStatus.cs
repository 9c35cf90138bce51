namespace Dallanix.APIClient.KBank.Models
{
    /// <summary>The kind of bill payment push sent to the bank.</summary>
    public enum KBankPushBillingStatus
    {
    }
}
