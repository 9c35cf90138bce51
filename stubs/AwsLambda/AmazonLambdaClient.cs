// Stand-in for the AWS Lambda client (AWSSDK.Lambda is not served on the package registry). There is
// no Lambda service here: an invocation is accepted and answered with an empty payload.
using System.IO;
using Amazon.Lambda.Model;
using Amazon.Runtime;

namespace Amazon.Lambda
{
    public enum InvocationType
    {
        Event,
        RequestResponse,
        DryRun
    }

    public class AmazonLambdaClient
    {
        public AmazonLambdaClient(string awsAccessKeyId, string awsSecretAccessKey, RegionEndpoint region)
        {
            Credentials = new BasicAWSCredentials(awsAccessKeyId ?? string.Empty, awsSecretAccessKey ?? string.Empty);
            Region = region;
        }

        public AWSCredentials Credentials { get; private set; }
        public RegionEndpoint Region { get; private set; }

        public InvokeResponse Invoke(InvokeRequest request)
        {
            return new InvokeResponse
            {
                StatusCode = request.InvocationType == InvocationType.Event ? 202 : 200,
                Payload = new MemoryStream()
            };
        }
    }
}

namespace Amazon.Lambda.Model
{
    public class InvokeRequest
    {
        public string FunctionName { get; set; }
        public InvocationType InvocationType { get; set; }
        public string Payload { get; set; }
    }

    public class InvokeResponse
    {
        public int StatusCode { get; set; }
        public MemoryStream Payload { get; set; }
    }
}
