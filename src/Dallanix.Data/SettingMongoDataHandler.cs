using Core.Interface;
using Dallanix.Data.Handlers;
using MongoDB.Bson;
using MongoDB.Driver;

namespace Dallanix.Data
{
    /// <summary>
    /// Company settings, one document per company in the "CompanyGlobalSetting" collection.
    /// </summary>
    public class SettingMongoDataHandler : MongoDataHandler<CompanyGlobalSetting, IMongoDBContext>
    {
        public SettingMongoDataHandler(IMongoDBContext context)
            : base(context, "CompanyGlobalSetting")
        {
        }

        public CompanyGlobalSetting FindSettings(long companyId)
        {
            return GetCollection().Find(s => s.CompanyId == companyId).FirstOrDefault();
        }

        public bool ReplaceSettings(long companyId, CompanyGlobalSetting settings)
        {
            var stored = FindSettings(companyId);
            if (stored != null)
            {
                settings.Id = stored.Id;
            }
            else if (settings.Id == ObjectId.Empty)
            {
                // A company's first settings take their own id; otherwise every company's would share the empty one.
                settings.Id = ObjectId.GenerateNewId();
            }
            settings.CompanyId = companyId;
            var result = GetCollection().ReplaceOne(s => s.CompanyId == companyId, settings, new ReplaceOptions { IsUpsert = true });
            return result.IsAcknowledged;
        }

        /// <summary>
        /// Stores the given settings (new ones when null) with the company's default remarks and returns them.
        /// </summary>
        public CompanyGlobalSetting SetDefaultSettings(long companyId, string remarks, CompanyGlobalSetting settings)
        {
            var defaults = settings ?? new CompanyGlobalSetting();
            defaults.Remarks = remarks;
            ReplaceSettings(companyId, defaults);
            return defaults;
        }
    }
}
