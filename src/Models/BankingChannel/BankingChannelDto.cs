/*
 * Carries bank account and petty cash result lists together; both stay null until assigned.
 */
using System.Collections.Generic;

namespace Dallanix.Logic.Models.BankingChannel
{
    public class BankingChannelDto
    {
        public IList<BankAccountResult> BankAccountResult { get; set; }
        public IList<PettyCashResult> PettyCashResult { get; set; }
    }
}
