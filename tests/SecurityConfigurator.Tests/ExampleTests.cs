using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Jallavik.FileSync.Common.Sync;
using Jallavik.SecurityConfig.Core;
using Xunit;

namespace SecurityConfigurator.Tests
{
    /// <summary>
    /// The parts the main window does not open, on the main window as the example host joins
    /// them: the Certificate Manager and the core library's site helpers.
    /// </summary>
    public class ExampleTests
    {
        private static readonly string Host = Dns.GetHostName();

        /// <summary>
        /// Key files in the service folder and entries in the service's section, as Generate and
        /// Apply leave them.
        /// </summary>
        private static void Keys(StandIns standIns, string[] files, string[] certificateKeys, string clientCertificates, string endPointCertificates)
        {
            foreach (string file in files)
            {
                File.WriteAllText(Path.Combine(standIns.ServiceDir, file), "");
            }
            var config = ConfigurationManager.OpenExeConfiguration(standIns.ServiceExe);
            var section = (Section)config.GetSection("jallavik.serviceModel");
            foreach (string key in certificateKeys)
            {
                // Adding at Count appends, so the entries keep the order given.
                section.PublicCertificates.AddNewKey(section.PublicCertificates.Count, new PublicCertificateElement { Key = key, EncodedValue = "AAAA" });
            }
            section.Services.Cast<ServiceElement>().Single().ClientCertificates = clientCertificates;
            section.EndPoints.Cast<EndPointElement>().Single().ClientCertificate = endPointCertificates;
            config.Save(ConfigurationSaveMode.Modified);
        }

        private static object[][] Rows(DataGridView grid)
        {
            // One array of cell values per row, the computer name first.
            return grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells.Cast<DataGridViewCell>().Select(c => c.Value).ToArray()).ToArray();
        }

        [Fact]
        public void CertificateManagerMergesFilesAndEntriesPerComputer()
        {
            using (var standIns = new StandIns())
            using (var form = StandIns.OpenForm())
            {
                Keys(standIns, new[] { "HOSTA_SyncClient.cer", "HOSTA_SyncClient.pvk", "HOSTB_SyncClient.pfx", "HOSTC_SyncServer.cer" },
                    new[] { "HOSTB_SyncClient.cer", "HOSTC_SyncServer.cer" }, "HOSTA_SyncClient.cer, HOSTB_SyncClient.cer", "HOSTA_SyncClient.pfx");

                using (var manager = new CertificateManagerForm(form))
                {
                    // After the name the columns are .cer, .pfx, .pvk, public-certificate entry,
                    // service list and end-point list, as the flags of the rows show. HOSTC has
                    // only _SyncServer items and gets no row.
                    Assert.Equal(new[]
                    {
                        new object[] { "HOSTB", false, true, false, true, true, false },
                        new object[] { "HOSTA", true, false, true, false, true, true }
                    }, Rows(StandIns.Control<DataGridView>(manager, "certGridView1")));
                }
            }
        }

        [Fact]
        public void CertificateManagerRemovesARemoteComputerOnly()
        {
            using (var standIns = new StandIns())
            using (var form = StandIns.OpenForm())
            {
                // HOSTBB's name holds HOSTB's, and the lists have spaces after their commas.
                Keys(standIns, new[] { Host + "_SyncClient.cer", "HOSTB_SyncClient.cer", "HOSTB_SyncClient.pfx", "HOSTB_SyncClient.pvk" },
                    new[] { Host + "_SyncClient.cer", "HOSTB_SyncClient.cer", "HOSTBB_SyncClient.cer" }, Host + "_SyncClient.cer, HOSTB_SyncClient.cer, HOSTBB_SyncClient.cer", "HOSTBB_SyncClient.pfx, HOSTB_SyncClient.pfx");
                using (var manager = new CertificateManagerForm(form))
                {
                    manager.Show();
                    var grid = StandIns.Control<DataGridView>(manager, "certGridView1");
                    var remove = StandIns.Control<Button>(manager, "Remove");

                    // The first row is this machine, and Remove stays disabled for it.
                    grid.CurrentCell = grid.Rows[0].Cells[1];
                    grid.CurrentCell = grid.Rows[0].Cells[2];
                    Assert.Equal(Host, grid.Rows[0].Cells[0].Value);
                    Assert.False(remove.Enabled);

                    int hostB = Rows(grid).ToList().FindIndex(r => (string)r[0] == "HOSTB");
                    // Selecting a remote computer's row enables Remove, and each of its two
                    // warnings must be answered Yes.
                    grid.CurrentCell = grid.Rows[hostB].Cells[1];
                    grid.CurrentCell = grid.Rows[hostB].Cells[2];
                    Assert.True(remove.Enabled);
                    Assert.Equal(new[] { "Warning", "Warning" }, StandIns.Answering(remove.PerformClick, "Yes", "Yes"));

                    // HOSTBB survives although its name begins with HOSTB, and the lists keep
                    // their ", " separators.
                    Assert.Equal(new[] { Host, "HOSTBB" }, Rows(grid).Select(r => r[0]));
                    Assert.Empty(Directory.GetFiles(standIns.ServiceDir, "HOSTB*"));
                    var section = (Section)ConfigurationManager.OpenExeConfiguration(standIns.ServiceExe).GetSection("jallavik.serviceModel");
                    Assert.Equal(new[] { Host + "_SyncClient.cer", "HOSTBB_SyncClient.cer" }, section.PublicCertificates.Cast<PublicCertificateElement>().Select(e => e.Key));
                    Assert.Equal(Host + "_SyncClient.cer, HOSTBB_SyncClient.cer", section.Services.Cast<ServiceElement>().Single().ClientCertificates);
                    Assert.Equal("HOSTBB_SyncClient.pfx", section.EndPoints.Cast<EndPointElement>().Single().ClientCertificate);
                }
            }
        }

        [Fact]
        public void SiteHelpersShowTheChosenSiteByPositionOrByName()
        {
            using (var standIns = new StandIns())
            using (var form = StandIns.OpenForm())
            {
                // The selection handler is attached here, as the example host does.
                form.SiteComboBox.SelectedIndexChanged += delegate { SiteComboHelper.HandleSiteCombo_SelectedIndexChangedEvent(form); };
                form.SiteComboBox.Items.Clear();
                // Refilled this way, the combo lists site folders instead of site names.
                form.IISReader.PopulateSiteCombo(form.SiteComboBox, form.DBNameLabel, form.AssetsPathEdit, form.PrivateAssetsPathEdit, form.ServicePathOnly);
                Assert.Equal(new object[] { "All", "./sites/cms1", "./sites/cms2", "./sites/cms3" }, form.SiteComboBox.Items.Cast<object>());
                Assert.Equal(standIns.ServiceDir, form.PrivateAssetsPathEdit.Text);

                form.SiteComboBox.SelectedIndex = 2;
                Assert.Equal(new[] { "2", "./sites/cms2", "./sites/cms2", "CMS2" },
                    new[] { form.LblSiteId.Text, form.AssetsPathEdit.Text, form.LblAssetsPathEdit.Text, form.LblDBName.Text });

                // With fewer sites than connection strings, the site is found by the name shown.
                form.SiteComboBox.SelectedIndex = 0;
                form.IISReader.SiteInfoList.RemoveAt(0);
                form.SiteComboBox.Items[3] = "2";
                form.SiteComboBox.SelectedIndex = 3;
                // The site is taken by the shown name "2", while the DB name still follows the
                // combo's position, which gives CMS3.
                Assert.Equal(new[] { "2", "./sites/cms2", "CMS3" }, new[] { form.LblSiteId.Text, form.AssetsPathEdit.Text, form.LblDBName.Text });
            }
        }
    }
}
