using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Jallavik.FileSync.Common.Sync;
using Jallavik.SecurityConfig.Core;
using Microsoft.Win32;
using SecurityConfigHelp;
using Xunit;

namespace SecurityConfigurator.Tests
{
    /// <summary>
    /// Generate and Apply, driven through the main window's own buttons on the stand-ins.
    /// </summary>
    public class CertificateTests
    {
        /// <summary>
        /// Key file names begin with this machine's name, so every expected name is built from it.
        /// </summary>
        private static readonly string Host = Dns.GetHostName();

        /// <summary>
        /// Site index 0 is "All"; the others follow the combo's order. Each answer goes to the next
        /// message box the click opens, and a Generate that runs through shows exactly a Warning
        /// box and then a Jallavik box.
        /// </summary>
        private static void Generate(SecurityConfigurator form, int site, params string[] answers)
        {
            form.SiteComboBox.SelectedIndex = site;
            Assert.Equal(new[] { "Warning", "Jallavik" }, StandIns.Answering(() => StandIns.Control<Button>(form, "IDOK").PerformClick(), answers));
        }

        /// <summary>
        /// Opens the given file rather than the test runner's own configuration.
        /// </summary>
        private static Section ServiceSection(string configFile)
        {
            var map = new ExeConfigurationFileMap { ExeConfigFilename = configFile };
            return (Section)ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None).GetSection("jallavik.serviceModel");
        }

        /// <summary>
        /// The DER form of the certificate, in Base64, is the form the section, the site's
        /// appSettings and the registry are compared against.
        /// </summary>
        private static string PublicKey(string cer)
        {
            return Convert.ToBase64String(new X509Certificate(cer).Export(X509ContentType.Cert));
        }

        /// <summary>
        /// Sorted, so the assertions do not depend on the order in which the directory lists its
        /// files.
        /// </summary>
        private static string[] Names(string dir, string pattern)
        {
            return Directory.GetFiles(dir, pattern).Select(Path.GetFileName).OrderBy(n => n).ToArray();
        }

        private static object RegistryValue(string key, string name)
        {
            // A missing key gives null here instead of throwing.
            return Registry.LocalMachine.OpenSubKey(StandIns.ServiceKey + "\\" + key)?.GetValue(name);
        }

        [Fact]
        public void GenerateForOneSiteInstallsTheKeysInTheServiceAndThatSite()
        {
            using (var standIns = new StandIns())
            using (var form = StandIns.OpenForm())
            {
                // The tools take their dates with "/" under a culture whose date separator is ".".
                StandIns.InCulture("de-DE", () => Generate(form, 1, "Yes"));

                var serverKey = PublicKey(Path.Combine(standIns.ServiceDir, Host + "_SyncServer.cer"));
                // The service folder keeps both sets of files, but site cms1 gets only the client
                // set, and cms2, which was not chosen, gets nothing.
                Assert.Equal(new[] { Host + "_SyncClient.cer", Host + "_SyncClient.pfx", Host + "_SyncClient.pvk", Host + "_SyncServer.cer", Host + "_SyncServer.pfx", Host + "_SyncServer.pvk" },
                    Names(standIns.ServiceDir, Host + "_*"));
                // The .pfx opens with the password "jallavik" and carries its private key.
                Assert.True(new X509Certificate2(Path.Combine(standIns.ServiceDir, Host + "_SyncClient.pfx"), "jallavik").HasPrivateKey);
                Assert.Equal(new[] { Host + "_SyncClient.cer", Host + "_SyncClient.pfx", Host + "_SyncClient.pvk" }, Names("sites/cms1", Host + "_*"));
                Assert.Empty(Names("sites/cms2", Host + "_*"));

                var service = ServiceSection(standIns.ServiceExe + ".config");
                var entry = service.PublicCertificates.Cast<PublicCertificateElement>().Single();
                // The entry is keyed by the client .cer's name but holds the server certificate's
                // public key.
                Assert.Equal(new[] { Host + "_SyncClient.cer", serverKey }, new[] { entry.Key, entry.EncodedValue });
                var serviceElement = service.Services.Cast<ServiceElement>().Single();
                Assert.Equal(new[] { Host + "_SyncClient.cer", Host + "_SyncServer.pfx" }, new[] { serviceElement.ClientCertificates, serviceElement.ServerCertificate });
                Assert.Equal(Host + "_SyncClient.pfx", service.EndPoints.Cast<EndPointElement>().Single().ClientCertificate);

                var map = new ExeConfigurationFileMap { ExeConfigFilename = "sites/cms1/web.config" };
                var site = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
                Assert.Equal(serverKey, site.AppSettings.Settings["encodedValue"].Value);
                Assert.Equal(Host + "_SyncClient.pfx", ((Section)site.GetSection("jallavik.serviceModel")).EndPoints.Cast<EndPointElement>().Single().ClientCertificate);
                // The site that was not chosen keeps an empty encodedValue.
                Assert.Equal("", ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = "sites/cms2/web.config" }, ConfigurationUserLevel.None).AppSettings.Settings["encodedValue"].Value);

                Assert.Equal(serverKey, RegistryValue("Server", Host));
                Assert.Equal(serverKey, RegistryValue("Clients", "1/1"));
            }
        }

        [Fact]
        public void GenerateForAllKeepsKeysUnlessDiscarded()
        {
            using (var standIns = new StandIns())
            using (var form = StandIns.OpenForm())
            {
                // With "All", the Clients key gets one value per site (1/1, 2/2, 4/4), and cms2
                // gets the three client files.
                Generate(form, 0, "Yes");
                string cer = Path.Combine(StandIns.ProgramDir, Host + "_SyncServer.cer");
                var first = File.ReadAllBytes(cer);
                Assert.Equal(new[] { "1/1", "2/2", "4/4" }, Registry.LocalMachine.OpenSubKey(StandIns.ServiceKey + "\\Clients").GetValueNames().OrderBy(n => n));
                Assert.Equal(3, Names("sites/cms2", Host + "_SyncClient.*").Length);

                Generate(form, 0, "Yes");
                // A second run without forceRegeneration leaves the server certificate byte for
                // byte as it was.
                Assert.Equal(first, File.ReadAllBytes(cer));
                // The end point still names one .pfx after the second run, not two.
                Assert.Equal(Host + "_SyncClient.pfx", ServiceSection(standIns.ServiceExe + ".config").EndPoints.Cast<EndPointElement>().Single().ClientCertificate);

                StandIns.Control<CheckBox>(form, "forceRegeneration").Checked = true;
                // With forceRegeneration, the new public key replaces the old one in the registry
                // and in the service's section.
                Generate(form, 0, "Yes");
                var renewed = PublicKey(cer);
                Assert.NotEqual(Convert.ToBase64String(first), renewed);
                Assert.Equal(renewed, RegistryValue("Server", Host));
                Assert.Equal(renewed, ServiceSection(standIns.ServiceExe + ".config").PublicCertificates.Cast<PublicCertificateElement>().Single().EncodedValue);
            }
        }

        [Fact]
        public void GenerateStopsOnNoOrAnEmptyPath()
        {
            using (var standIns = new StandIns())
            using (var form = StandIns.OpenForm())
            {
                var button = StandIns.Control<Button>(form, "IDOK");
                // Answering "No" to the warning ends Generate with no further box.
                Assert.Equal(new[] { "Warning" }, StandIns.Answering(button.PerformClick, "No"));

                // A blank asset path, and then an empty private path, each stop with a
                // SecurityConfigurator box after the warning.
                form.AssetsPathEdit.Text = " ";
                Assert.Equal(new[] { "Warning", "SecurityConfigurator" }, StandIns.Answering(button.PerformClick, "Yes"));
                form.AssetsPathEdit.Text = "./sites/cms1";
                form.PrivateAssetsPathEdit.Text = "";
                Assert.Equal(new[] { "Warning", "SecurityConfigurator" }, StandIns.Answering(button.PerformClick, "Yes"));

                // None of the three stopped runs wrote a certificate or created the Server key,
                // and the button is enabled again.
                Assert.Empty(Directory.GetFiles(StandIns.ProgramDir, "*.cer"));
                Assert.Empty(Directory.GetFiles(standIns.ServiceDir, "*.cer"));
                Assert.Null(Registry.LocalMachine.OpenSubKey(StandIns.ServiceKey + "\\Server"));
                Assert.True(button.Enabled);
            }
        }

        [Fact]
        public void CloudKeyStopsWithoutSuccessWhenMakecertShowsNoPrompt()
        {
            using (var standIns = new StandIns())
            using (var form = StandIns.OpenForm())
            {
                // Under Mono no process has a main window, so makecert's prompt is never found.
                Assert.Equal(new[] { "Warning" }, StandIns.Answering(() => AzureCertificateHandler.HandleButtonClick(form), "Yes"));
                // The status text may carry surrounding whitespace, hence the Trim.
                Assert.Equal("Could not create cloud certificate. Exiting", StandIns.Control<Label>(form, "statusLbl").Text.Trim());
                // The site combo is enabled again after the failure.
                Assert.True(form.SiteComboBox.Enabled);
                // makecert ran in the program's folder, not in the current one.
                Assert.True(File.Exists(Path.Combine(StandIns.ProgramDir, "JallavikCloud.cer")));
                Assert.False(File.Exists("JallavikCloud.cer"));
            }
        }

        [Fact]
        public void ApplyTakesOneOtherMachinesSetOnly()
        {
            using (var standIns = new StandIns())
            using (var form = StandIns.OpenForm())
            {
                // The other machine's six files, made with the same tools and arguments.
                string remote = Path.Combine(standIns.Dir, "remote");
                Directory.CreateDirectory(remote);
                foreach (string name in new[] { "OTHER_SyncServer", "OTHER_SyncClient" })
                {
                    string cer = Path.Combine(remote, name + ".cer");
                    // The same makecert and pvk2pfx arguments, password included, that Generate
                    // uses, so the remote set matches a real one.
                    new CCallMakeCertClass().MakeCertificate(Path.Combine(StandIns.ProgramDir, "makecert.exe"), "-r -n CN=jallavik -b 01/01/2008 -e 01/01/2030 -sky exchange \"" + cer + "\" -sv \"" + Path.ChangeExtension(cer, "pvk") + "\"", 100000, "jallavik");
                    new CCallMakeCertClass().MakePrivateCertificate(Path.Combine(StandIns.ProgramDir, "pvk2pfx.exe"), "-pvk \"" + Path.ChangeExtension(cer, "pvk") + "\" -spc \"" + cer + "\" -pfx \"" + Path.ChangeExtension(cer, "pfx") + "\"", 100000, "jallavik");
                }
                StandIns.Control<RadioButton>(form, "radioButton2").Checked = true;
                var remoteServer = StandIns.Control<TextBox>(form, "remoteServer");
                var button = StandIns.Control<Button>(form, "IDOK");

                // Without the server's .pvk the remote set is incomplete: Apply shows only a
                // SecurityConfigurator box and copies nothing.
                File.Move(Path.Combine(remote, "OTHER_SyncServer.pvk"), Path.Combine(standIns.Dir, "OTHER_SyncServer.pvk"));
                remoteServer.Text = remote;
                Assert.Equal(new[] { "SecurityConfigurator" }, StandIns.Answering(button.PerformClick));
                Assert.Empty(Directory.GetFiles(standIns.ServiceDir, "OTHER*"));

                File.Move(Path.Combine(standIns.Dir, "OTHER_SyncServer.pvk"), Path.Combine(remote, "OTHER_SyncServer.pvk"));
                // With the set whole again, Apply runs through like Generate.
                Assert.Equal(new[] { "Warning", "Jallavik" }, StandIns.Answering(button.PerformClick, "Yes"));

                // Only the other machine's client files are copied; its server files stay where
                // they were.
                Assert.Equal(new[] { "OTHER_SyncClient.cer", "OTHER_SyncClient.pfx", "OTHER_SyncClient.pvk" }, Names(standIns.ServiceDir, "OTHER*"));
                var service = ServiceSection(standIns.ServiceExe + ".config");
                var entry = service.PublicCertificates.Cast<PublicCertificateElement>().Single();
                // As after Generate, the entry takes the client .cer's name and the server's
                // public key, here the other machine's.
                Assert.Equal(new[] { "OTHER_SyncClient.cer", PublicKey(Path.Combine(remote, "OTHER_SyncServer.cer")) }, new[] { entry.Key, entry.EncodedValue });
                // Apply leaves this machine's own server certificate in place.
                Assert.Equal(Host + "_SyncServer.pfx", service.Services.Cast<ServiceElement>().Single().ServerCertificate);
                Assert.Equal("OTHER_SyncClient.pfx", service.EndPoints.Cast<EndPointElement>().Single().ClientCertificate);
            }
        }
    }
}
