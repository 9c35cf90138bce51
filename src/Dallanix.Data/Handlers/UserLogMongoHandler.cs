/*
 * Reads and updates per-user log documents in the Mongo collection named "UserLog", each matched
 * by UserId. Collection access and inserts come from the MongoDataHandler base. The premium
 * referral and payment attachment updates upsert, so they create the user's document when none
 * matches.
 */
using System;
using System.IO;
using Core.Interface;
using Dallanix.Data.Models.Mongo;
using MongoDB.Driver;

namespace Dallanix.Data.Handlers
{
    public class UserLogMongoHandler : MongoDataHandler<UserLog, IMongoDBContext>
    {
        public UserLogMongoHandler(IMongoDBContext context)
            : base(context, "UserLog")
        {
        }

        public UserLog FindUser(long userId)
        {
            // Returns null when the user has no log document.
            return GetCollection().Find(u => u.UserId == userId).FirstOrDefault();
        }

        public void SaveUser(UserLog userLog)
        {
            SaveDocument(userLog);
        }

        public void UpdateUser(long userId, UpdateDefinition<UserLog> update)
        {
            // There is no upsert here, so when the user has no document the update changes
            // nothing.
            GetCollection().UpdateOne(u => u.UserId == userId, update);
        }

        public void UpgradePremiumReferralConversion(long userId)
        {
            // Stamps the server's local time from DateTime.Now, not UTC.
            GetCollection().UpdateOne(u => u.UserId == userId, Builders<UserLog>.Update.Set(u => u.PremiumReferralConversionOn, DateTime.Now), new UpdateOptions { IsUpsert = true });
        }

        /// <summary>
        /// Records the stored file (its folder and name) of a payment slip the user sent.
        /// </summary>
        public void SavePaymentAttachment(string path, string fileName, long userId)
        {
            // GetDirectoryName gives null for a root or null path, so the name is then combined
            // with an empty folder. For example, path uploads/tmp/a1.png with fileName slip.png
            // stores uploads/tmp/slip.png, with the platform separator.
            var stored = Path.Combine(Path.GetDirectoryName(path) ?? string.Empty, fileName);
            // Push appends, so saving the same file twice lists it twice.
            GetCollection().UpdateOne(u => u.UserId == userId, Builders<UserLog>.Update.Push(u => u.PaymentAttachments, stored), new UpdateOptions { IsUpsert = true });
        }
    }
}
