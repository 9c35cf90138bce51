namespace Dallanix.APIClient.Models
{
    /// <summary>The common base of the answers that a bank adapter imports.</summary>
    public class BaseModel
    {
    }
}
