namespace Dallanix.APIClient.KBank.Models
{
    /// <summary>One account's statement for a date range.</summary>
    public class CBS1192I01Response
    {
        public CBSAccount CBSAccount { get; set; }
        public CBSNavCntrl CBSNavCntrl { get; set; }
    }
}
