// Stand-in for a CMS site's asset management web service (assetmanagement/assetmanagement.asmx):
// an HTTP listener on 127.0.0.1 at the given port that answers the SOAP call
// GetDataForCurrentSite with where the site keeps its assets, private assets, uploaded files and
// uploaded images: the appSettings AssetsPath, PrivateAssetsPath, UploadedFilesPath and
// UploadedImagesPath of the site's own web.config. Any other request gets a SOAP fault.
//   mono AssetManagementStandIn.exe <port> <site folder>
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace AssetManagementStandIn
{
    public static class Program
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Service = "http://tempuri.org/";
        private static readonly string[] Paths = { "AssetsPath", "PrivateAssetsPath", "UploadedFilesPath", "UploadedImagesPath" };

        public static void Main(string[] args)
        {
            string webConfig = Path.Combine(args[1], "web.config");
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("Asset management stand-in listening on 127.0.0.1:" + args[0] + " for " + args[1]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                XElement body;
                if (context.Request.HttpMethod == "POST"
                    && context.Request.Url.AbsolutePath.EndsWith("/assetmanagement/assetmanagement.asmx", StringComparison.OrdinalIgnoreCase)
                    && (context.Request.Headers["SOAPAction"] ?? "").Trim('"') == Service.NamespaceName + "GetDataForCurrentSite")
                {
                    var settings = XDocument.Load(webConfig).Root.Element("appSettings").Elements("add");
                    body = new XElement(Service + "GetDataForCurrentSiteResponse",
                        new XElement(Service + "GetDataForCurrentSiteResult",
                            Paths.Select(name => new XElement(Service + name, (string)settings.FirstOrDefault(a => (string)a.Attribute("key") == name).Attribute("value")))));
                }
                else
                {
                    context.Response.StatusCode = 500;
                    body = new XElement(Soap + "Fault",
                        new XElement("faultcode", "soap:Client"),
                        new XElement("faultstring", "Unknown request " + context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath));
                }
                XElement envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", body));
                byte[] reply = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + envelope.ToString(SaveOptions.DisableFormatting));
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.ContentLength64 = reply.Length;
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
        }
    }
}
