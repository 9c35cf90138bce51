namespace Dallanix.APIClient.KBank.Models
{
    /// <summary>The bank's answer to a bill payment push.</summary>
    public class KBankResponse
    {
    }
}
