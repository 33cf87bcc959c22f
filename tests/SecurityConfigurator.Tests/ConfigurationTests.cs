using System.Configuration;
using System.IO;
using System.Linq;
using Xunit;

namespace SecurityConfigurator.Tests
{
    /// <summary>
    /// The program's own configuration of the sites (ConfigurationHandler, through
    /// ReadCMSConfigInfo.SaveCMSConfigInfo) and the search help link.
    /// </summary>
    public class ConfigurationTests
    {
        [Fact]
        public void SaveCMSConfigInfoStoresEachSitePathOnce()
        {
            // SaveCMSConfigInfo writes the test process's own configuration file, so its text is
            // kept and put back in the finally block for the tests that follow.
            string file = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath;
            string original = File.ReadAllText(file);
            try
            {
                using (var standIns = new StandIns())
                {
                    new ReadCMSConfigInfo().SaveCMSConfigInfo();
                    // A new handler reads back what was just saved.
                    var handler = new ConfigurationHandler(null, null);
                    Assert.Equal(new[] { "ConnStr0", "ConnStr1", "ConnStr2" }, handler.GetDbConfigInfo().Select(c => c.Name));
                    var sites = handler.GetSiteConfigInfo();
                    Assert.Equal(new[] { "http://localhost/workarea", "http://localhost:8080/workarea", "http://127.0.0.1:" + standIns.AssetPort + "/workarea" }, sites.Select(s => s.SitePath));
                    var cms2 = sites.Find("connstr1");
                    Assert.Equal(new object[] { "sitelocalhost:8080_workarea", "./sites/cms2", "CMS2_Public", "./sites/cms2\\assets", "mail.cms2.test", 25, "cms400", "true" },
                        new object[] { cms2.ConfigDir, cms2.PhysicalPath, cms2.PublishCatalog, cms2.AssetLocation, cms2.SMTPServer, cms2.SMTPPort, cms2.Type, cms2.Active });
                    Assert.Equal(handler.GetDbConfigInfo()[1].ConnectionString, cms2.ConnectionString);

                    string webConfig = "sites/cms2/web.config";
                    // cms2's service URL now points at the same site path as cms1's, so the save
                    // keeps only the first of the two and drops ConnStr1.
                    File.WriteAllText(webConfig, File.ReadAllText(webConfig).Replace("http://localhost:8080/workarea/ServerControlWS.asmx", "http://localhost/workarea/Other.asmx"));
                    new ReadCMSConfigInfo().SaveCMSConfigInfo();
                    handler = new ConfigurationHandler(null, null);
                    Assert.Equal(new[] { "ConnStr0", "ConnStr2" }, handler.GetDbConfigInfo().Select(c => c.Name));
                    Assert.Equal(new[] { "./sites/cms1", "./sites/cms3" }, handler.GetSiteConfigInfo().Select(s => s.PhysicalPath));
                }
            }
            finally
            {
                File.WriteAllText(file, original);
            }
        }

        [Fact]
        public void SearchHelpLinkUsesTheSearchAliasOrFallsBack()
        {
            using (var standIns = new StandIns())
            {
                var read = new ReadCMSConfigInfo();
                read.GetCMSConnectionStrings();
                // cms1 falls back to the fixed help page (with its double slash); cms2 has
                // collectiontopiclist.xml and gets the alias link.
                Assert.Equal("./sites/cms1/workarea/help//documents/search/searchdataconfig.htm", read.GetSearchHelpLink(0).Replace("\\", "/"));
                Assert.Equal("./sites/cms2/workarea/help/index.html?alias=searchdataconfig", read.GetSearchHelpLink(1).Replace("\\", "/"));
                File.Delete("sites/cms2/workarea/collectiontopiclist.xml");
                // Without that file, the link still takes the alias form, naming the missing file.
                Assert.Equal("./sites/cms2/workarea/help/index.html?alias=NoCollectiontopiclist.xml", read.GetSearchHelpLink(1).Replace("\\", "/"));
            }
        }
    }
}
