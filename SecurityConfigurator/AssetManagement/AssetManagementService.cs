using System.Web.Services;
using System.Web.Services.Protocols;

namespace SecurityConfigurator.AssetManagement
{
    /// <summary>
    /// Client of a CMS site's asset management web service (assetmanagement.asmx).
    /// </summary>
    [WebServiceBinding(Name = "AssetManagementServiceSoap", Namespace = "http://tempuri.org/")]
    public class AssetManagementService : SoapHttpClientProtocol
    {
        /// <summary>
        /// Where the site keeps its assets, private assets, uploaded files and uploaded images.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/GetDataForCurrentSite")]
        public SitePathsForSync GetDataForCurrentSite()
        {
            return (SitePathsForSync)Invoke("GetDataForCurrentSite", new object[0])[0];
        }
    }

    public class SitePathsForSync
    {
        public string AssetsPath { get; set; }

        public string PrivateAssetsPath { get; set; }

        public string UploadedFilesPath { get; set; }

        public string UploadedImagesPath { get; set; }
    }
}
