/*
 * Caches dashboard results in Redis, with one hash per company and dashboard type and one field
 * per serialized query. GetValue and SetHashData find the hash from the current profile's company
 * at call time, so the same query under another company never collides. Writes keep the first
 * value stored for a field. Remove clears every dashboard hash for the company, but only when the
 * sale-by-product caching toggle is on.
 */
using Core;
using Dallanix.APIClient;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Logics;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using StackExchange.Redis;
using System;
using System.Collections.Generic;

namespace Dallanix.Logic.Services
{
    public class RedisDashboardsService : IRedisDashboardsService
    {
        private IDatabase _cacheRepo;
        private IFeatureToggle _featureToggle;
        private ICurrentProfile _currentProfile;
        /// <summary>
        /// Each member name becomes the last segment of a hash key, so renaming a member means data
        /// cached under the old name is no longer read.
        /// </summary>
        public enum DashboardType
        {
            SaleByProduct,
            SaleByCustomer,
            SaleByPerson,
            Cash,
            CollectedSummary,
            IncomeExpense,
            PaymentSummary,
            ExpenseCategories,
            IncomeExpenseCash,
            InvoiceCount
        }

        public RedisDashboardsService(IRedisCluster redisService, IFeatureToggle featureToggle, ICurrentProfile currentProfile)
        {
            _featureToggle = featureToggle;
            _cacheRepo = redisService.Connect();
            _currentProfile = currentProfile;
        }

        public string GetValue(DashboardType key, SimpleQuery query)
        {
            var hash = GetHash(key);
            var capValue = _cacheRepo.HashGet(GetHash(key), GetKey(query));
            if (capValue.HasValue)
            {
                return capValue;
            }
            return null;
        }

        public void Remove()
        {
            // When the toggle is off, nothing is deleted and entries stay until they expire.
            if (_featureToggle.IsDashboardSaleByProductCaching)
            {
                foreach (DashboardType type in Enum.GetValues(typeof(DashboardType)))
                {
                    _cacheRepo.KeyDelete(GetHash(type));
                }
            }
        }

        public void SetHashData(object data, DashboardType key, SimpleQuery query)
        {
            var hash = GetHash(key);
            var hashKey = GetKey(query);
            try
            {
                var capValue = _cacheRepo.HashGet(hash, hashKey);
                if (!capValue.HasValue)
                {
                    var dataJson = CustomJavaScriptSerializer.Serialize(data);
                    _cacheRepo.HashSet(hash, hashKey, dataJson);
                    // The expiry covers the whole hash and is reset to five hours from now
                    // whenever a new field is added, so all queries cached for that dashboard
                    // expire together.
                    _cacheRepo.KeyExpire(hash, DateTime.Now.AddHours(5));
                }

            }
            catch (Exception ex)
            {
                Logger.Write(ex);
            }

        }



        #region Key manipulation logic
        //order is important don't play with it  
        private string GetHash(DashboardType key)
        {
            var companyId = _currentProfile.Company.Id;
            // Example: company 12 with SaleByCustomer gives "DashboardCache:12:SaleByCustomer".
            return $"DashboardCache:{ companyId }:{key.ToString()}";
        }

        private string GetKey(SimpleQuery query)
        {

            // The date range is part of the key, so queries that differ only by dates get their
            // own cache entries, and the caller's query is left as it was.
            return CustomJavaScriptSerializer.Serialize(query);
        }
        #endregion
    }
}
