namespace Dallanix.APIClient.Models
{
    public class User
    {
        public long Id { get; set; }
    }
}
