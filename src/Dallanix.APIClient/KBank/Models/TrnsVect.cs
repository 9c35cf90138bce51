using System.Collections.Generic;

namespace Dallanix.APIClient.KBank.Models
{
    public class TrnsVect
    {
        public List<CBSTransaction> CBSTransaction { get; set; }
    }
}
