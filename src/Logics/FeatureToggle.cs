/*
 * Holds six on/off switches for caching features and keeps them in step with Redis. The
 * constructor opens a database through the injected Redis service. It subscribes to one pub/sub
 * channel per switch, then reads a string key of the same name per switch to seed the fields. The
 * app setting "Stage" picks between the Preprod and Production name sets, and the subscriptions
 * and the initial reads use the same set. After construction, published messages can overwrite the
 * fields at any time, and the read-only properties return whatever value was last stored without
 * calling Redis.
 */
using Core.Util;
using Dallanix.Logic.Interfaces.Service;
using StackExchange.Redis;

namespace Dallanix.Logic.Logics
{
    public class FeatureToggle : IFeatureToggle
    {
        #region Environment Class

        /// <summary>
        /// Names used while the stage contains "preprod". Each string is both a pub/sub channel and
        /// a string key read once at startup, so publishing a change and storing the initial value
        /// must use the same name.
        /// </summary>
        private static class Preprod
        {
            public const string DocumentReferenceCachingRedisKey = "FeatureToggle:Preprod:APICORE:DocumentReferenceCache";

            public const string ExpenseCategoryCachingRedisKey = "FeatureToggle:Preprod:APICORE:ExpenseCategoryCache";

            public const string ProductCachingRedisKey = "FeatureToggle:Preprod:APICORE:ProductCategoryCache";

            public const string DashboardSaleByProductCachingRedisKey = "FeatureToggle:Preprod:APICORE:DashboardSaleByProductCache";

            public const string ChartOfAccountProductCachingRedisKey = "FeatureToggle:Preprod:APICORE:ChartOfAccountProductCache";

            public const string BankCachingRedisKey = "FeatureToggle:Preprod:APICORE:BankCache";
        }

        /// <summary>
        /// Names used for every other stage, including when the Stage setting cannot be read. They
        /// differ from the Preprod set only by lacking the ":Preprod" segment.
        /// </summary>
        private static class Production
        {
            public const string DocumentReferenceCachingRedisKey = "FeatureToggle:APICORE:DocumentReferenceCache";

            public const string ExpenseCategoryCachingRedisKey = "FeatureToggle:APICORE:ExpenseCategoryCache";

            public const string ProductCachingRedisKey = "FeatureToggle:APICORE:ProductCategoryCache";

            public const string DashboardSaleByProductCachingRedisKey = "FeatureToggle:APICORE:DashboardSaleByProductCache";

            public const string ChartOfAccountProductCachingRedisKey = "FeatureToggle:APICORE:ChartOfAccountProductCache";

            public const string BankCachingRedisKey = "FeatureToggle:APICORE:BankCache";
        }

        #endregion Environment Class

        /// <summary>
        /// Each flag starts as false and is seeded by InitDefaultValue. After that, the
        /// subscription callback for its channel overwrites it, and the Is... properties read it
        /// directly.
        /// </summary>
        private bool _documentReferenceCaching;

        private bool _expenseCategoryCahing;

        private bool _productCategoryCaching;

        private bool _dashboardSaleByProductCaching;

        private bool _bankCaching;

        private bool _chartOfAccountProductCaching;

        public FeatureToggle(IRedisService redisService)
        {
            // The subscriber comes from the same multiplexer as the database, so the subscriptions
            // and the initial reads share one connection. Subscriptions are registered before the
            // stored values are read, and both steps run inside the constructor, so an exception
            // from either step propagates out of construction.
            var database = redisService.Connect();
            var redisPubSub = database.Multiplexer.GetSubscriber();
            this.InitSubscribe(redisPubSub);
            this.InitDefaultValue(database);
        }

        private void InitSubscribe(ISubscriber redisPubSub)
        {
            // Starts empty so that, if the lookup throws, the exception is swallowed and the
            // Production names are used.
            var stage = "";
            try
            {
                stage = ConfigurationManager.GetAppSetting("Stage");
            }
            catch (System.Exception)
            {
            }

            // The check is an ordinal, case-sensitive substring match: a stage of "preprod-a"
            // selects the Preprod names, while "Preprod" or "PREPROD" falls through to Production.
            if (stage.Contains("preprod"))
            {
                redisPubSub.Subscribe(Preprod.DocumentReferenceCachingRedisKey, (channe, value) =>
                {
                    // A message with no value yields false, and "true" or "False" in any letter
                    // case parses normally. Any other text makes bool.Parse throw before the
                    // assignment, so the field keeps its previous value.
                    this._documentReferenceCaching = value.HasValue && bool.Parse(value.ToString());
                });
                redisPubSub.Subscribe(Preprod.ExpenseCategoryCachingRedisKey, (channe, value) =>
                {
                    this._expenseCategoryCahing = value.HasValue && bool.Parse(value.ToString());
                });
                redisPubSub.Subscribe(Preprod.ProductCachingRedisKey, (channe, value) =>
                {
                    this._productCategoryCaching = value.HasValue && bool.Parse(value.ToString());
                });
                redisPubSub.Subscribe(Preprod.DashboardSaleByProductCachingRedisKey, (channe, value) =>
                {
                    this._dashboardSaleByProductCaching = value.HasValue && bool.Parse(value.ToString());
                });
                redisPubSub.Subscribe(Preprod.ChartOfAccountProductCachingRedisKey, (channe, value) =>
                {
                    this._chartOfAccountProductCaching = value.HasValue && bool.Parse(value.ToString());
                });
                redisPubSub.Subscribe(Preprod.BankCachingRedisKey, (channe, value) =>
                {
                    this._bankCaching = value.HasValue && bool.Parse(value.ToString());
                });
            }
            else
            {
                // Same six handlers as above, subscribed to the Production channel names.
                redisPubSub.Subscribe(Production.DocumentReferenceCachingRedisKey, (channe, value) =>
                {
                    this._documentReferenceCaching = value.HasValue && bool.Parse(value.ToString());
                });
                redisPubSub.Subscribe(Production.ExpenseCategoryCachingRedisKey, (channe, value) =>
                {
                    this._expenseCategoryCahing = value.HasValue && bool.Parse(value.ToString());
                });
                redisPubSub.Subscribe(Production.ProductCachingRedisKey, (channe, value) =>
                {
                    this._productCategoryCaching = value.HasValue && bool.Parse(value.ToString());
                });
                redisPubSub.Subscribe(Production.DashboardSaleByProductCachingRedisKey, (channe, value) =>
                {
                    this._dashboardSaleByProductCaching = value.HasValue && bool.Parse(value.ToString());
                });
                redisPubSub.Subscribe(Production.ChartOfAccountProductCachingRedisKey, (channe, value) =>
                {
                    this._chartOfAccountProductCaching = value.HasValue && bool.Parse(value.ToString());
                });
                redisPubSub.Subscribe(Production.BankCachingRedisKey, (channe, value) =>
                {
                    this._bankCaching = value.HasValue && bool.Parse(value.ToString());
                });
            }
        }

        /// <summary>
        /// Reads each switch's key once with a blocking StringGet. A missing key gives a RedisValue
        /// without a value, so that switch defaults to false.
        /// </summary>
        private void InitDefaultValue(IDatabase database)
        {
            var stage = "";
            try
            {
                // Repeats the stage lookup from InitSubscribe on its own. Both must pick the same
                // branch, which holds as long as the setting does not change between the two
                // calls.
                stage = ConfigurationManager.GetAppSetting("Stage");
            }
            catch (System.Exception)
            {
            }

            if (stage.Contains("preprod"))
            {
                var documentValue = database.StringGet(Preprod.DocumentReferenceCachingRedisKey);
                // A stored value that bool.Parse does not accept, anything other than "true" or
                // "false" in some letter case, throws a FormatException here. That ends the
                // constructor, and the later keys in this branch are not read.
                this._documentReferenceCaching = documentValue.HasValue && bool.Parse(documentValue.ToString());

                var expenseCategoryValue = database.StringGet(Preprod.ExpenseCategoryCachingRedisKey);
                this._expenseCategoryCahing = expenseCategoryValue.HasValue && bool.Parse(expenseCategoryValue.ToString());

                var productValue = database.StringGet(Preprod.ProductCachingRedisKey);
                this._productCategoryCaching = productValue.HasValue && bool.Parse(productValue.ToString());

                var dashboardSaleByProductValue = database.StringGet(Preprod.DashboardSaleByProductCachingRedisKey);
                this._dashboardSaleByProductCaching = dashboardSaleByProductValue.HasValue && bool.Parse(dashboardSaleByProductValue.ToString());

                var chartOfAccountProductValue = database.StringGet(Preprod.ChartOfAccountProductCachingRedisKey);
                this._chartOfAccountProductCaching = chartOfAccountProductValue.HasValue && bool.Parse(chartOfAccountProductValue.ToString());

                var bankValue = database.StringGet(Preprod.BankCachingRedisKey);
                this._bankCaching = bankValue.HasValue && bool.Parse(bankValue.ToString());
            }
            else
            {
                // Production counterparts of the reads above, in the same order and with the same
                // parsing rules.
                var documentValue = database.StringGet(Production.DocumentReferenceCachingRedisKey);
                this._documentReferenceCaching = documentValue.HasValue && bool.Parse(documentValue.ToString());

                var expenseCategoryValue = database.StringGet(Production.ExpenseCategoryCachingRedisKey);
                this._expenseCategoryCahing = expenseCategoryValue.HasValue && bool.Parse(expenseCategoryValue.ToString());

                var productValue = database.StringGet(Production.ProductCachingRedisKey);
                this._productCategoryCaching = productValue.HasValue && bool.Parse(productValue.ToString());

                var dashboardSaleByProductValue = database.StringGet(Production.DashboardSaleByProductCachingRedisKey);
                this._dashboardSaleByProductCaching = dashboardSaleByProductValue.HasValue && bool.Parse(dashboardSaleByProductValue.ToString());

                var chartOfAccountProductValue = database.StringGet(Production.ChartOfAccountProductCachingRedisKey);
                this._chartOfAccountProductCaching = chartOfAccountProductValue.HasValue && bool.Parse(chartOfAccountProductValue.ToString());

                var bankValue = database.StringGet(Production.BankCachingRedisKey);
                this._bankCaching = bankValue.HasValue && bool.Parse(bankValue.ToString());
            }
        }

        /// <summary>
        /// Returns the cached flag without contacting Redis. The value reflects the startup read
        /// until a message arrives on the matching channel.
        /// </summary>
        public bool IsDocumentReferenceCaching
        {
            get { return this._documentReferenceCaching; }
        }

        public bool IsExpenseCategoryCaching
        {
            get { return this._expenseCategoryCahing; }
        }

        public bool IsProductCategoryCaching
        {
            get { return this._productCategoryCaching; }
        }

        public bool IsDashboardSaleByProductCaching
        {
            get { return this._dashboardSaleByProductCaching; }
        }

        public bool IsChartOfAccountProductCaching
        {
            get { return this._chartOfAccountProductCaching; }
        }

        public bool IsBankCaching
        {
            get { return this._bankCaching; }
        }
    }
}
