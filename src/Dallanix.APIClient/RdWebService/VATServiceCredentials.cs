namespace Dallanix.APIClient.RdWebService
{
    /// <summary>The user name (PublicKey) and password (SecretKey) sent with every call.</summary>
    public class VATServiceCredentials
    {
        public string PublicKey { get; set; }
        public string SecretKey { get; set; }
    }
}
