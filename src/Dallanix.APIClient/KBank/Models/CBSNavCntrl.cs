namespace Dallanix.APIClient.KBank.Models
{
    public class CBSNavCntrl
    {
        /// <summary>The number of transactions of the statement.</summary>
        public int NumRec { get; set; }
    }
}
