using System.Collections.Generic;

namespace Dallanix.APIClient.RdWebService
{
    public class VATSearchByTaxID
    {
        private readonly VATServiceClient _client;

        public VATSearchByTaxID(VATServiceClient client)
        {
            _client = client;
        }

        /// <summary>The registered branches of the tax ids (all branches, all provinces).</summary>
        public vat Search(string publicKey, string secretKey, string[] taxIds)
        {
            return _client.Call("Service", new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("username", publicKey),
                new KeyValuePair<string, string>("password", secretKey),
                new KeyValuePair<string, string>("TIN", string.Join(",", taxIds)),
                new KeyValuePair<string, string>("ProvinceCode", "0"),
                new KeyValuePair<string, string>("BranchNumber", "0"),
                new KeyValuePair<string, string>("AmphurCode", "0")
            });
        }
    }
}
