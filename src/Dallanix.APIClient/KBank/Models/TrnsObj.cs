namespace Dallanix.APIClient.KBank.Models
{
    public class TrnsObj
    {
        public TrnsVect trnsVect { get; set; }
    }
}
