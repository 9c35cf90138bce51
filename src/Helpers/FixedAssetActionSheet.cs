using System.Collections.Generic;
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Models;

namespace Dallanix.Logic.Helpers
{
    /// <summary>
    /// Actions a user may pick for a fixed asset, from its status alone. A registered asset can be
    /// sold or donated/destroyed; a sold or donated/destroyed one can only be reset to registered.
    /// </summary>
    public class FixedAssetActionSheet : DocumentActionSheetHelper<FixedAsset, MongoDocument>
    {
        public FixedAssetActionSheet(FixedAsset document)
            : base(null, document, null, null, null)
        {
        }

        public override List<KeyValuePair<string, int>> GetSheet()
        {
            var actions = new List<KeyValuePair<string, int>>();

            var sell = new KeyValuePair<string, int>(FixedAssetStatus.Sell.ToCamelize(), (int)FixedAssetStatus.Sell);
            var donatedOrDestroyed = new KeyValuePair<string, int>(FixedAssetStatus.DonatedOrDestroyed.ToCamelize(), (int)FixedAssetStatus.DonatedOrDestroyed);

            switch (_document.Status)
            {
                case FixedAssetStatus.None:
                case FixedAssetStatus.Registered:
                    actions = new List<KeyValuePair<string, int>>
                    {
                        sell,
                        donatedOrDestroyed
                    };

                    break;
                case FixedAssetStatus.Sell:
                case FixedAssetStatus.DonatedOrDestroyed:
                    actions = new List<KeyValuePair<string, int>>
                    {
                        FA.Reset
                    };

                    break;
            }

            return actions;
        }
    }
}
