namespace Dallanix.APIClient.KBank.Models
{
    public class DoServiceResponse
    {
        public CBS1192I01Response CBS1192I01Response { get; set; }
    }
}
