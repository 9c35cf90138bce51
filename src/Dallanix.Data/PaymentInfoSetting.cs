using System.Collections.Generic;

namespace Dallanix.Data
{
    /// <summary>
    /// Payment details printed on documents: the bank accounts offered for transfer.
    /// </summary>
    public class PaymentInfoSetting
    {
        public List<long> TransferBanks { get; set; }
    }
}
