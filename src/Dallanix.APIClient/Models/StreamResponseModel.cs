using System.IO;

namespace Dallanix.APIClient.Models
{
    /// <summary>A bank file received as a stream.</summary>
    public class StreamResponseModel : BaseModel
    {
        public Stream Output { get; set; }
    }
}
