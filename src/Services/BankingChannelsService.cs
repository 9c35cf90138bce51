/*
 * Builds the current company's banking-channel lists, using a Redis cache through
 * IRedisBankingChannelsService. Each listing first asks for its cached JSON. On a miss, it loads
 * the five channel kinds from their logic classes, stores the result under the company's key and
 * returns it. GetBankingEachChannelsList returns activated channels grouped by kind and filters
 * other channels by type after the cache step. FindResultBy returns every channel as one flat,
 * type-ordered, paged list. A cached list stays until Remove is called for the company.
 */
namespace Dallanix.Logic.Services
{
    using Dallanix.Data.Models;
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;
    using Dallanix.Data;
    using Dallanix.Logic.Interfaces;
    using Dallanix.Logic.Logics;
    using Dallanix.Logic.Models;
    using Helpers;
    using Core;
    using System.Data.SqlClient;
    using Newtonsoft.Json;
    using System.Threading.Tasks;

    public class BankingChannelsService : IBankingChannelsService
    {
        private BankAccountLogic _bankAcctLogic;
        private PettyCashLogic _pettyCashLogic;
        private ChequeLogic _chequeLogic;
        private CreditCardLogic _creditCardLogic;
        private OtherChannelsLogic _otherChannelsLogic;
        private ICurrentProfile _currentProfile;
        private IRedisBankingChannelsService _redisBankingChannelsService;

        public BankingChannelsService(
            ICurrentProfile currentProfile,
             BankAccountLogic bankAcctLogic,
             PettyCashLogic pettyCashLogic,
             ChequeLogic chequeLogic,
             CreditCardLogic creditCardLogic,
             OtherChannelsLogic otherChannelsLogic,
            IRedisBankingChannelsService redisBankingChannelsService)
        {
            _currentProfile = currentProfile;
            _bankAcctLogic = bankAcctLogic;
            _pettyCashLogic = pettyCashLogic;
            _chequeLogic = chequeLogic;
            _creditCardLogic = creditCardLogic;
            _otherChannelsLogic = otherChannelsLogic;
            _redisBankingChannelsService = redisBankingChannelsService;
        }

       

        /// <summary>
        /// Activated banking channels grouped by channel type
        /// </summary>
        public Task<BankingEachChannelsDTO> GetBankingEachChannelsList(SimpleQuery searchQuery)
        {
            // The work runs on a thread-pool thread, and the task completes once the cache read or
            // rebuild and the filtering are done.
            return Task.Run(() =>
          {
              // The type filter is found by column name in either casing, and only the first
              // matching entry is used.
              var _search = searchQuery.Filter.Where(c => c.ColumnName == "type" || c.ColumnName == "Type").FirstOrDefault();
              if (_search != null && !string.IsNullOrEmpty(_search.ColumnValue))
              {
                  // A non-empty type filter first clears both cached lists for the company, so
                  // this call rebuilds the grouped list from the logic classes instead of reading
                  // a cached copy.
                  _redisBankingChannelsService.Remove(_currentProfile.Company.Id);
              }



              var objString = _redisBankingChannelsService.GetValue(_currentProfile.Company.Id, RedisBankingChannelsKeys.EachChannel);
              BankingEachChannelsDTO channel = null;
              if (objString == null)
              {
                  var bankList = _bankAcctLogic.GetBankList(BankingChannelsStatus.Activated);
                  var pettyCashList = _pettyCashLogic.GetPettyCashList(BankingChannelsStatus.Activated);
                  var chequeList = _chequeLogic.GetChequeList(BankingChannelsStatus.Activated);
                  var creditCardList = _creditCardLogic.GetCreditCardList(BankingChannelsStatus.Activated);
                  var otherChannelsList = _otherChannelsLogic.GetOtherChannelsList(BankingChannelsStatus.Activated);

                  channel = new BankingEachChannelsDTO
                  {
                      BankAccounts = bankList,
                      PettyCashes = pettyCashList,
                      Cheques = chequeList,
                      CreditCards = creditCardList,
                      OtherChannels = otherChannelsList
                  };
                  // The DTO is serialized inside this call, so the OtherChannels filtering below
                  // never reaches the cache: the cached copy keeps every activated other channel.
                  _redisBankingChannelsService.SetHashData(_currentProfile.Company.Id, channel, RedisBankingChannelsKeys.EachChannel);
              }
              else
              {
                  channel = JsonConvert.DeserializeObject<BankingEachChannelsDTO>(objString);
              }

              if (_search != null && !string.IsNullOrEmpty(_search.ColumnValue))
              {
                  // ColumnValue must parse as an integer, or int.Parse throws; with a value of 3,
                  // rows whose Type has integer value 3 are kept, along with every Deposit row.
                  channel.OtherChannels = channel.OtherChannels.Where(row => (int)row.Type == int.Parse(_search.ColumnValue) || row.Type == OtherChannelsType.Deposit).ToList();
              }
              else
              {
                  channel.OtherChannels = channel.OtherChannels.Where(row => row.Type == OtherChannelsType.WithHoldingTax || row.Type == OtherChannelsType.Deposit).ToList();
              }

              return channel;
          });
        }

       
        /// <summary>
        /// All banking channels, paged
        /// </summary>
        public Task<BankingChannelDTOListResult> FindResultByAsync(SimpleQuery searchQuery)
        {
            // FindResultBy runs synchronously on the caller's thread, so the task is already
            // complete when it is returned.
            return Task.FromResult(FindResultBy(searchQuery));
        }

        public virtual BankingChannelDTOListResult FindResultBy(SimpleQuery _searchQuery)
        {
            IEnumerable<BankingChannelDTO> groupBankingList;
            var objString = _redisBankingChannelsService.GetValue(_currentProfile.Company.Id, RedisBankingChannelsKeys.AllChannels);
            if (objString == null)
            {
                // These calls pass no status filter, unlike GetBankingEachChannelsList, which asks
                // each logic class for activated channels.
                var bankList = _bankAcctLogic.GetBankList();
                var pettyCashList = _pettyCashLogic.GetPettyCashList();
                var chequeList = _chequeLogic.GetChequeList();
                var creditCardList = _creditCardLogic.GetCreditCardList();
                var otherChannelsList = _otherChannelsLogic.GetOtherChannelsList();

                // Each kind is projected to the same DTO shape, keeping the source record as
                // Detail and deriving the allowed actions from its Status. The sequences are
                // joined in bank, petty cash, cheque, credit card, other-channel order and
                // materialized once before caching.
                groupBankingList = bankList.Select(s => new BankingChannelDTO()
                {
                    Id = s.Id,
                    ChartOfAccountId = s.ChartOfAccountId,
                    BankingChannelType = s.BankingChannelType,
                    Detail = s,
                    actions = BankingChannelsActionSheet.GetSheet(s.Status)
                }).Concat(pettyCashList.Select(s => new BankingChannelDTO()
                {
                    Id = s.Id,
                    ChartOfAccountId = s.ChartOfAccountId,
                    BankingChannelType = s.BankingChannelType,
                    Detail = s,
                    actions = BankingChannelsActionSheet.GetSheet(s.Status)

                })).Concat(chequeList.Select(s => new BankingChannelDTO()
                {
                    Id = s.Id,
                    ChartOfAccountId = s.ChartOfAccountId,
                    BankingChannelType = s.BankingChannelType,
                    Detail = s,
                    actions = BankingChannelsActionSheet.GetSheet(s.Status)
                })).Concat(creditCardList.Select(s => new BankingChannelDTO()
                {
                    Id = s.Id,
                    ChartOfAccountId = s.ChartOfAccountId,
                    BankingChannelType = s.BankingChannelType,
                    Detail = s,
                    actions = BankingChannelsActionSheet.GetSheet(s.Status)
                })).Concat(otherChannelsList.Select(s => new BankingChannelDTO()
                {
                    Id = s.Id,
                    ChartOfAccountId = s.ChartOfAccountId,
                    BankingChannelType = s.BankingChannelType,
                    Detail = s,
                    actions = BankingChannelsActionSheet.GetSheet(s.Status)
                })).ToList();

                // The cached list is unsorted and unpaged, so ordering and paging are applied
                // again on every call, whether the list was cached or not.
                _redisBankingChannelsService.SetHashData(_currentProfile.Company.Id, groupBankingList, RedisBankingChannelsKeys.AllChannels);
            }
            else
            {
                groupBankingList = JsonConvert.DeserializeObject<List<BankingChannelDTO>>(objString);
            }


            // Total is counted before paging, so it gives the full number of channels, not the
            // page length.
            var total = groupBankingList.Count();
            int page = _searchQuery.CurrentPage.HasValue ? _searchQuery.CurrentPage.Value : 1;
            // When paging values are missing, the page defaults to 1 and the size to 1000000, so a
            // query with neither gets up to a million rows on one page.
            int size = _searchQuery.PageSize.HasValue ? _searchQuery.PageSize.Value : 1000000;

            
            // Rows are ranked petty cash, bank account, cheque, credit card, other channels, then
            // anything else. OrderBy is stable, so rows of one kind keep their load order. Paging
            // skips (page - 1) * size rows: page 3 with size 20 skips 40 and takes 20. Page 0
            // gives a negative skip, which Skip treats as zero.
            groupBankingList = groupBankingList.OrderBy(a => a.BankingChannelType == BankingChannelType.PettyCash ? 0 :
                      a.BankingChannelType == BankingChannelType.BankAccount ? 1 :
                      a.BankingChannelType == BankingChannelType.Cheque ? 2 :
                      a.BankingChannelType == BankingChannelType.CreditCard ? 3 :
                      a.BankingChannelType == BankingChannelType.OtherChannels ? 4 : 5)
              .Skip<BankingChannelDTO>((page - 1) * size).Take(size)
              .ToList();


            // CurrentPage repeats the requested or default page as given, even when it is 0 or
            // negative.
            var ok = new BankingChannelDTOListResult
            {
                CurrentPage = page,
                Total = total,
                List = groupBankingList,
            };
            return ok;
        }
    }
}
