/*
 * Keeps an S3 access key, secret key and bucket name, set once through the constructor and held in
 * read-only fields for the life of the instance.
 */
namespace Core.Util.AWSHelpers
{
    /// <summary>The keys and bucket of an S3 media store.</summary>
    public class S3Util
    {
        private readonly string _accessKeyId;
        private readonly string _secretAccessKey;
        private readonly string _bucketName;

        public S3Util(string accessKeyId, string secretAccessKey, string bucketName)
        {
            _accessKeyId = accessKeyId;
            _secretAccessKey = secretAccessKey;
            _bucketName = bucketName;
        }
    }
}
