// Stand-in for the Revenue Department's VAT web service (vatserviceRD3): a console server on 127.0.0.1 answering
// the two SOAP 1.1 operations the project calls, "Service" (by TIN, several comma-joined) and "ServiceByName",
// from the branches of Registry. Usage: RdVatService [PORT] (0 takes a free port); prints the port it listens on.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace RdVatService
{
    public static class Program
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";
        private static readonly XNamespace Ns = "https://rdws.rd.go.th/serviceRD3/vatserviceRD3";

        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 0;
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("RdVatService listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            Console.Out.Flush();
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                int status = 200;
                string body;
                try
                {
                    body = Answer(ReadBody(stream));
                }
                catch (Exception error)
                {
                    status = 500;
                    body = Fault(error.Message);
                }
                byte[] content = Encoding.UTF8.GetBytes(body);
                string head = "HTTP/1.1 " + status + (status == 200 ? " OK" : " Internal Server Error") + "\r\n"
                    + "Content-Type: text/xml; charset=utf-8\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n";
                byte[] headBytes = Encoding.ASCII.GetBytes(head);
                stream.Write(headBytes, 0, headBytes.Length);
                stream.Write(content, 0, content.Length);
            }
        }

        /// <summary>Reads the request line and headers, then Content-Length bytes of body.</summary>
        private static string ReadBody(Stream stream)
        {
            var header = new List<byte>();
            while (header.Count < 4 || header[header.Count - 4] != '\r' || header[header.Count - 3] != '\n' || header[header.Count - 2] != '\r' || header[header.Count - 1] != '\n')
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    throw new IOException("The request ended inside its headers.");
                }
                header.Add((byte)b);
            }
            string[] lines = Encoding.ASCII.GetString(header.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            if (!lines[0].StartsWith("POST ", StringComparison.Ordinal))
            {
                throw new InvalidOperationException("Only POST is served.");
            }
            string lengthLine = lines.FirstOrDefault(l => l.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase));
            // Only a Content-Length body is read, so a request sent with chunked transfer coding
            // is read as an empty body and answered with a 500 fault, since the empty text fails
            // to parse; an HTTP/1.1 server such as the real service's accepts chunked bodies.
            int length = lengthLine == null ? 0 : int.Parse(lengthLine.Substring(15).Trim(), CultureInfo.InvariantCulture);
            byte[] body = new byte[length];
            int read = 0;
            while (read < length)
            {
                int n = stream.Read(body, read, length - read);
                if (n <= 0)
                {
                    throw new IOException("The request ended inside its body.");
                }
                read += n;
            }
            return Encoding.UTF8.GetString(body);
        }

        /// <summary>The SOAP answer to one operation: each field an array, one item per branch found.</summary>
        private static string Answer(string request)
        {
            XElement call = XDocument.Parse(request).Descendants(Soap + "Body").Elements().FirstOrDefault();
            if (call == null)
            {
                throw new InvalidOperationException("The envelope has no body.");
            }
            Func<string, string> arg = name => (string)call.Elements().FirstOrDefault(e => e.Name.LocalName == name) ?? string.Empty;
            int branch;
            int.TryParse(arg("BranchNumber"), out branch);
            List<Branch> found;
            switch (call.Name.LocalName)
            {
                case "Service":
                    found = Registry.ByTaxIds(arg("TIN").Split(','), branch);
                    break;
                case "ServiceByName":
                    found = Registry.ByName(arg("Name"), branch);
                    break;
                default:
                    throw new InvalidOperationException("Unknown operation " + call.Name.LocalName + ".");
            }

            var fields = new List<KeyValuePair<string, Func<Branch, string>>>
            {
                Field("vNID", b => b.NID), Field("vtitleName", b => b.TitleName), Field("vName", b => b.Name),
                Field("vBranchTitleName", b => b.BranchTitleName), Field("vBranchName", b => b.BranchName),
                Field("vBranchNumber", b => b.BranchNumber.ToString(CultureInfo.InvariantCulture)),
                Field("vBuildingName", b => b.BuildingName), Field("vFloorNumber", b => b.FloorNumber),
                Field("vVillageName", b => b.VillageName), Field("vRoomNumber", b => b.RoomNumber),
                Field("vHouseNumber", b => b.HouseNumber), Field("vMooNumber", b => b.MooNumber),
                Field("vSoiName", b => b.SoiName), Field("vStreetName", b => b.StreetName),
                Field("vThambol", b => b.Thambol), Field("vAmphur", b => b.Amphur), Field("vProvince", b => b.Province),
                Field("vPostCode", b => b.PostCode),
                Field("vBusinessFirstDate", b => b.BusinessFirstDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture))
            };
            var result = new XElement(Ns + (call.Name.LocalName + "Result"),
                fields.Select(f => new XElement(Ns + f.Key, found.Select(b => new XElement(Ns + "anyType", f.Value(b))))));
            return Envelope(new XElement(Ns + (call.Name.LocalName + "Response"), result));
        }

        private static KeyValuePair<string, Func<Branch, string>> Field(string name, Func<Branch, string> value)
        {
            return new KeyValuePair<string, Func<Branch, string>>(name, value);
        }

        private static string Fault(string message)
        {
            return Envelope(new XElement(Soap + "Fault", new XElement("faultcode", "soap:Client"), new XElement("faultstring", message)));
        }

        private static string Envelope(XElement content)
        {
            return new XDocument(new XElement(Soap + "Envelope",
                new XAttribute(XNamespace.Xmlns + "soap", Soap), new XAttribute(XNamespace.Xmlns + "xsi", Xsi),
                new XElement(Soap + "Body", content))).ToString(SaveOptions.DisableFormatting);
        }
    }
}
