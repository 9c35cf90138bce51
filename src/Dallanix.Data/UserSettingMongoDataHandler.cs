using Core.Interface;
using Dallanix.Data.Handlers;
using Dallanix.Data.Models.Mongo;
using MongoDB.Driver;

namespace Dallanix.Data
{
    public class UserSettingMongoDataHandler : MongoDataHandler<UserSetting, IMongoDBContext>
    {
        public UserSettingMongoDataHandler(IMongoDBContext context)
            : base(context, "UserSetting")
        {
        }

        public UserSetting FindSettings(long companyId, long userId)
        {
            return GetCollection().Find(s => s.CompanyId == companyId && s.UserId == userId).FirstOrDefault();
        }

        public void ReplaceSettings(UserSetting setting)
        {
            GetCollection().ReplaceOne(s => s.Id == setting.Id, setting);
        }
    }
}
