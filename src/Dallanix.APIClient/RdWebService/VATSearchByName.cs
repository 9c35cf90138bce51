using System.Collections.Generic;

namespace Dallanix.APIClient.RdWebService
{
    public class VATSearchByName
    {
        private readonly VATServiceClient _client;

        public VATSearchByName(VATServiceClient client)
        {
            _client = client;
        }

        /// <summary>The registered branches whose name matches companyName.</summary>
        public vat Search(string publicKey, string secretKey, string companyName)
        {
            return _client.Call("ServiceByName", new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("username", publicKey),
                new KeyValuePair<string, string>("password", secretKey),
                new KeyValuePair<string, string>("Name", companyName),
                new KeyValuePair<string, string>("ProvinceCode", "0"),
                new KeyValuePair<string, string>("BranchNumber", "0"),
                new KeyValuePair<string, string>("AmphurCode", "0")
            });
        }
    }
}
