using Core.Interface;
using Dallanix.Data.Handlers;
using Dallanix.Data.Models.Mongo;
using MongoDB.Bson;
using MongoDB.Driver;

namespace Dallanix.Data
{
    public class UserSettingMongoDataHandler : MongoDataHandler<UserSetting, IMongoDBContext>
    {
        public UserSettingMongoDataHandler(IMongoDBContext context)
            : base(context, "UserSetting")
        {
        }

        /// <summary>
        /// The user's settings in the company; a user who has none yet gets new, empty ones, stored
        /// by their first replace.
        /// </summary>
        public UserSetting FindSettings(long companyId, long userId)
        {
            return GetCollection().Find(s => s.CompanyId == companyId && s.UserId == userId).FirstOrDefault()
                ?? new UserSetting { Id = ObjectId.GenerateNewId(), CompanyId = companyId, UserId = userId };
        }

        public void ReplaceSettings(UserSetting setting)
        {
            GetCollection().ReplaceOne(s => s.Id == setting.Id, setting, new ReplaceOptions { IsUpsert = true });
        }
    }
}
