/*
 * Wraps one page of banking channel DTOs with a total count, starting on page one unless
 * CurrentPage is set.
 */
using Dallanix.Logic.Services;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dallanix.Logic.Models.BankingChannel
{
    public class BankingChannelDTOListResult : Dallanix.Logic.Interfaces.ISimpleListResult
    {
        public BankingChannelDTOListResult()
        {
            CurrentPage = 1;
        }
        public IEnumerable<BankingChannelDTO> List { get; set; }
        public int Total { get; set; }

        public int CurrentPage { get; set; }
    }
}
