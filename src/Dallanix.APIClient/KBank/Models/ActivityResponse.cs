using Dallanix.APIClient.Models;

namespace Dallanix.APIClient.KBank.Models
{
    /// <summary>The bank's answer to an account activity (statement) request.</summary>
    public class ActivityResponse : BaseModel
    {
        public DoServiceResponse doServiceResponse { get; set; }
    }
}
