using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Xml.Linq;
using Core.Util;

namespace Dallanix.APIClient.RdWebService
{
    /// <summary>
    /// SOAP 1.1 client of the Revenue Department VAT web service at the address in the setting
    /// "RdWebServiceUrl". A call without an address, or one the service answers with an error
    /// status or a fault, throws HttpRequestException.
    /// </summary>
    public class VATServiceClient
    {
        private const string ServiceNamespace = "https://rdws.rd.go.th/serviceRD3/vatserviceRD3";
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";
        private static readonly HttpClient Http = new HttpClient();

        public VATServiceClient(string publicKey, string secretKey)
        {
            Credentials = new VATServiceCredentials { PublicKey = publicKey, SecretKey = secretKey };
            SearchByTaxID = new VATSearchByTaxID(this);
            SearchByName = new VATSearchByName(this);
        }

        public VATServiceCredentials Credentials { get; private set; }

        public VATSearchByTaxID SearchByTaxID { get; private set; }

        public VATSearchByName SearchByName { get; private set; }

        internal vat Call(string operation, IEnumerable<KeyValuePair<string, string>> parameters)
        {
            var url = ConfigurationManager.GetAppSetting("RdWebServiceUrl");
            if (string.IsNullOrWhiteSpace(url))
            {
                throw new HttpRequestException("The VAT web service has no address (setting RdWebServiceUrl).");
            }

            XNamespace ns = ServiceNamespace;
            var envelope = new XDocument(
                new XElement(Soap + "Envelope",
                    new XAttribute(XNamespace.Xmlns + "soap", Soap),
                    new XElement(Soap + "Body",
                        new XElement(ns + operation,
                            parameters.Select(p => new XElement(ns + p.Key, p.Value))))));

            var request = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new StringContent(envelope.ToString(SaveOptions.DisableFormatting), Encoding.UTF8, "text/xml")
            };
            request.Headers.Add("SOAPAction", "\"" + ServiceNamespace + "/" + operation + "\"");

            using (var response = Http.Send(request))
            {
                response.EnsureSuccessStatusCode();
                using (var stream = response.Content.ReadAsStream())
                {
                    var document = XDocument.Load(stream);
                    var result = document.Descendants().FirstOrDefault(e => e.Name.LocalName == operation + "Result");
                    if (result == null)
                    {
                        throw new HttpRequestException("The VAT web service answered without " + operation + "Result.");
                    }
                    return ToVat(result);
                }
            }
        }

        private static vat ToVat(XElement result)
        {
            return new vat
            {
                vNID = Values(result, "vNID"),
                vtitleName = Values(result, "vtitleName"),
                vName = Values(result, "vName"),
                vBranchTitleName = Values(result, "vBranchTitleName"),
                vBranchName = Values(result, "vBranchName"),
                vBranchNumber = Values(result, "vBranchNumber"),
                vBuildingName = Values(result, "vBuildingName"),
                vFloorNumber = Values(result, "vFloorNumber"),
                vVillageName = Values(result, "vVillageName"),
                vRoomNumber = Values(result, "vRoomNumber"),
                vHouseNumber = Values(result, "vHouseNumber"),
                vMooNumber = Values(result, "vMooNumber"),
                vSoiName = Values(result, "vSoiName"),
                vStreetName = Values(result, "vStreetName"),
                vThambol = Values(result, "vThambol"),
                vAmphur = Values(result, "vAmphur"),
                vProvince = Values(result, "vProvince"),
                vPostCode = Values(result, "vPostCode"),
                vBusinessFirstDate = Values(result, "vBusinessFirstDate")
            };
        }

        /// <summary>The items of the array element named field; empty when the result lacks it.</summary>
        private static string[] Values(XElement result, string field)
        {
            var array = result.Elements().FirstOrDefault(e => e.Name.LocalName == field);
            if (array == null)
            {
                return new string[0];
            }
            return array.Elements()
                .Select(item => (string)item.Attribute(Xsi + "nil") == "true" ? null : item.Value)
                .ToArray();
        }
    }
}
