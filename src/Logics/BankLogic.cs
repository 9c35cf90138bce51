/*
 * Reads bank reference records and adds their logo URLs and a custom-bank flag for the banking
 * logic. GetBankList can serve the bank list from a Redis cache when the feature toggle is on,
 * filling that cache after a database read; the variant that includes deleted custom banks never
 * uses the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dallanix.CurrentProfile;
using Dallanix.Data;
using M = System.Linq.Expressions.Expression<System.Func<Dallanix.Data.Bank, bool>>;
using Dallanix.Data.Models;
using Dallanix.Logic.Interfaces;
using Newtonsoft.Json;

namespace Dallanix.Logic.Logics
{
    public class BankLogic
    {
        ICurrentProfile _currentProfile;
        IDataHandler<Bank> _bankHandler;
        IFeatureToggle _featureToggle;
        IRedisBankService _redisBankService;

        public BankLogic(ICurrentProfile currentProfile,
        IDataHandler<Bank> bankHandler,
        IFeatureToggle featureToggle,
        IRedisBankService redisBankService)
        {
            this._currentProfile = currentProfile;
            this._bankHandler = bankHandler;
            this._featureToggle = featureToggle;
            this._redisBankService = redisBankService;
        }

        public IList<Bank> GetBankList()
        {
            var list = new List<Bank>();
            if (_featureToggle.IsBankCaching == true)
            {
                var cacheData = _redisBankService.GetValue();
                if (cacheData != null)
                {
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<List<Bank>>(cacheData);

                }
            }



            // Only banks with country code th are listed, in OrderNumber order.
            string CountryCode = "th";

            list = _bankHandler.GetQuery(b => b.CountryCode == CountryCode && !b.IsDelete).OrderBy(o => o.OrderNumber).ToList();
            // Logo URLs are set on the entities before caching, so cached entries carry them too.
            list.ForEach(f => f.Url = GetLogoUrl(f));

            if (_featureToggle.IsBankCaching == true)
            {
                _redisBankService.SetHashData(list);
            }
            return list;
        }

        public IList<Bank> GetBankWithCustomListList()
        {
            string CountryCode = "th";

            // Keeps undeleted banks plus deleted ones that are custom, ordered by OrderNumber,
            // then non-custom before custom.
            var list = _bankHandler.GetQuery(b => b.CountryCode == CountryCode
            && (!b.IsDelete || ((b.IsDelete && b.IsCustomBank) == true))
            ).OrderBy(o => o.OrderNumber).ThenBy(o => o.IsCustomBank).ToList();

            list.ForEach(f => f.Url = GetLogoUrl(f));
            return list;
        }

        /// <summary>
        /// Joins the profile's media folder, a fixed logo path and the bank's Url; a null bank
        /// gives an empty string.
        /// </summary>
        public string GetLogoUrl(Bank model)
        {
            if (model != null)
            {
                var urlSite = _currentProfile.MediaFolder;
                return urlSite + "share/logo-bank/" + model.Url;
            }

            return string.Empty;
        }

        /// <summary>
        /// True only when a bank with this id exists and is flagged custom; each call is a separate
        /// lookup.
        /// </summary>
        public bool CheckCustomBank(int bankId)
        {
            var result = false;
            if (_bankHandler.Find(c => c.Id == bankId && c.IsCustomBank) != null)
            {
                result = true;
            }

            return result;
        }

        public Bank GetBank(int bankId)
        {
            return _bankHandler.Find(c => c.Id == bankId);
        }


    }
}
