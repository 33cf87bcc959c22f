using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace SecurityConfigurator.Tests
{
    /// <summary>
    /// Site discovery on the stand-ins, the main window's site combo and labels, Help's link and
    /// the single-instance check.
    /// </summary>
    public class SiteTests
    {
        [Fact]
        public void DiscoveryKeepsOnlyCmsSitesWhoseLoginWorks()
        {
            using (var standIns = new StandIns())
            {
                // static: a folder without web.config; oldcms: version 7.5; badlogin: wrong password
                var read = new ReadCMSConfigInfo();
                var connections = read.GetCMSConnectionStrings();
                var sites = read.GetCmsSites();

                // Only three of the six web directories are kept, for the reasons listed above.
                Assert.Equal(new[] { "./sites/cms1", "./sites/cms2", "./sites/cms3" }, sites.Select(s => s.SitePhysicalPath));
                // Site 1's images folder is no application; site 2 has two bindings, the first on 8080.
                Assert.Equal(new[] { "/1", "/oldcms", "/2", "/static", "/3", "/4" }, new ReadIISInfo().GetWebDirs().Select(d => d.ApplicationName));
                // The second part of each connection string after its first nine characters, e.g.
                // "database=CMS1" gives "CMS1".
                Assert.Equal(new[] { "CMS1", "CMS2", "CMS3" }, connections.Select(c => c.ConnectionString.Split(';')[1].Substring(9)));
                var cms2 = sites[1];
                Assert.Equal("/2", cms2.ApplicationName);
                Assert.Equal("8080", cms2.SitePort);
                Assert.Equal(7.61, cms2.SiteVersion);
                Assert.Equal("./sites/cms2\\uploadedImages", cms2.UploadedImagesPath);
                Assert.Equal("./sites/cms2\\privateassets", cms2.PrivateAssetLocation);
                Assert.Equal(new object[] { "mail.cms2.test", 25, "mailer", "/" }, new object[] { cms2.SMTPServer, cms2.SMTPPort, cms2.SMTPUsername, cms2.WebConfigSitePath });
                Assert.Equal(new[] { "CMS2_Public", "CMS2_Private" }, new[] { cms2.PubCatalogName, cms2.PrivCatalogName });
            }
        }

        [Fact]
        public void SiteMissingFoldersTakesThemFromItsAssetServiceWhenItAnswers()
        {
            using (var standIns = new StandIns())
            {
                // cms3, version 7.62, has no uploadedFiles and no uploadedImages folder.
                Func<string[]> cms3Paths = () =>
                {
                    var read = new ReadCMSConfigInfo();
                    read.GetCMSConnectionStrings();
                    // cms3's site is named "4".
                    var cms3 = read.GetCmsSites().Single(s => s.SiteName == "4");
                    return new[] { cms3.AssetLocation, cms3.PrivateAssetLocation, cms3.UploadedFilesLocation, cms3.UploadedImagesPath };
                };
                // Without the asset service, the missing folders default to paths under the site's
                // folder.
                Assert.Equal(new[] { "./sites/cms3\\assets", "./sites/cms3\\privateassets", "./sites/cms3\\uploadedFiles", "./sites/cms3\\uploadedImages" }, cms3Paths());

                standIns.StartAssetService();
                // Once the service answers, it supplies the two missing folders; the two that
                // exist are kept.
                Assert.Equal(new[] { "./sites/cms3\\assets", "./sites/cms3\\privateassets", "\\\\fileserver\\cms3\\uploadedFiles", "\\\\fileserver\\cms3\\uploadedImages" }, cms3Paths());
            }
        }

        [Fact]
        public void MainWindowListsSitesAndShowsTheChosenOne()
        {
            using (var standIns = new StandIns())
            using (var form = StandIns.OpenForm())
            {
                Assert.Equal(new object[] { "All", "1", "2", "4" }, form.SiteComboBox.Items.Cast<object>());
                // While "All" is chosen, the detail labels show 21 asterisks.
                Assert.Equal("*********************", form.LblDBServer.Text);
                Assert.Equal("./sites/cms1", form.AssetsPathEdit.Text);
                Assert.Equal(standIns.ServiceDir, form.PrivateAssetsPathEdit.Text);

                form.SiteComboBox.SelectedIndex = 2;
                // The DB server shows as host and port separated by a comma.
                Assert.Equal(new[] { "2", "./sites/cms2", "127.0.0.1," + standIns.Port, "CMS2" },
                    new[] { form.LblSiteId.Text, form.LblAssetsPathEdit.Text, form.LblDBServer.Text, form.LblDBName.Text });

                // Changing the connection text refills the server and database labels from its
                // Data Source and Initial Catalog.
                form.DBNameLabel.Text = "Data Source=SQL1;Initial Catalog=CMS9";
                Assert.Equal(new[] { "SQL1", "CMS9" }, new[] { form.LblDBServer.Text, form.LblDBName.Text });

                form.SiteComboBox.SelectedIndex = 0;
                Assert.All(new[] { form.LblSiteId, form.LblAssetsPathEdit, form.LblDBServer, form.LblDBName }, l => Assert.Equal("*********************", l.Text));
            }
        }

        [Fact]
        public void HelpLinkUsesTheAliasOrFallsBack()
        {
            using (var standIns = new StandIns())
            using (var form = StandIns.OpenForm())
            {
                Assert.Equal("./sites/cms1/workarea/help/Documents/Sync/SecurityConfigurator.htm", form.GetHelpLink(0).Replace("\\", "/"));
                Assert.True(File.Exists(form.GetHelpLink(0)));
                Assert.Equal("./sites/cms2/workarea/help/index.html?alias=esync_sec_cert", form.GetHelpLink(1).Replace("\\", "/"));

                File.Delete("sites/cms2/workarea/collectiontopiclist.xml");
                Assert.Equal("./sites/cms2/workarea/help/index.html?alias=NoCollectiontopiclist.xml", form.GetHelpLink(1).Replace("\\", "/"));
            }
        }

        [Fact]
        public void SecondStartOpensNoSecondWindow()
        {
            using (var standIns = new StandIns())
            {
                // Runs as the start script does: a copy of the program, under Mono named after it.
                string app = Path.Combine(standIns.Dir, "app");
                StandIns.Copy(StandIns.ProgramDir, app);
                // Log files are cleared so that the first instance's log shows when it is up.
                foreach (string log in Directory.GetFiles(app, "*.LOG")) File.Delete(log);
                File.Copy(Process.GetCurrentProcess().MainModule.FileName, Path.Combine(app, "SecurityConfigurator"));
                var start = new ProcessStartInfo(Path.Combine(app, "SecurityConfigurator"), Path.Combine(app, "SecurityConfigurator.exe")) { WorkingDirectory = standIns.Dir, UseShellExecute = false };

                var first = Process.Start(start);
                try
                {
                    // Waits up to 300 × 100 ms = 30 s for the first log, then a second more.
                    for (int i = 0; i < 300 && Directory.GetFiles(app, "*.LOG").Length == 0; i++) Thread.Sleep(100);
                    Thread.Sleep(1000);
                    var second = Process.Start(start);
                    // The second start exits with 0 within 30 s and writes no log of its own,
                    // while the first keeps running.
                    Assert.True(second.WaitForExit(30000));
                    Assert.Equal(0, second.ExitCode);
                    Assert.Single(Directory.GetFiles(app, "*.LOG"));
                    Assert.False(first.HasExited);
                }
                finally
                {
                    // The first instance never exits by itself, so it is killed even if an
                    // assertion failed.
                    first.Kill();
                }
            }
        }
    }
}
