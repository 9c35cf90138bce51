namespace Dallanix.APIClient.Models
{
    /// <summary>A bank file fetched over FTP; Output is the path of the downloaded file.</summary>
    public class FTPResponsetModel : BaseModel
    {
        public string Output { get; set; }
    }
}
