using System;
using System.Configuration;
using Jallavik.SecurityConfig.Core;
using SecurityConfigurator;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SecurityConfigurator.Tests
{
    /// <summary>
    /// Rules that need no server: the makecert command line, the certificate grid's records,
    /// the site db list's lookups, the site port and the core library's exception messages.
    /// </summary>
    public class RulesTests
    {
        [Fact]
        public void GenerateArgumentPutsFlagsInOrderWithQuotedFiles()
        {
            var arg = new MakeCertArgument
            {
                GeneratedKeyLengthInBits = 2048,
                MarkPrivateKeyExportable = true,
                SubjectPrivateKeyFile = "my \"key\".pvk",
                FileName = "Cloud.cer",
                SubjectKeyType = MakeCertArgument.KeyType.Exchange,
                SignatureAlgorithmValue = MakeCertArgument.SignatureAlgorithm.sha256,
                SubjectCertificateStoreLocation = MakeCertArgument.StoreLocation.currentuser,
                ValidityPeriodStart = new DateTime(2024, 1, 31),
                SubjectCertificateName = "Cloud",
                CreateSelfSignedCertificate = false
            };

            // The date keeps its "/" under a culture whose date separator is ".".
            StandIns.InCulture("de-DE", () => Assert.Equal("-r -n CN=Cloud -b 01/31/2024 -sky 1 -sv \"my key.pvk\" \"Cloud.cer\" -a sha256 -pe -sr currentuser -len 2048",
                MakeCertArgumentBuilder.GenerateArgument(arg)));
            // An empty argument object and null both give an empty string.
            Assert.Equal("", MakeCertArgumentBuilder.GenerateArgument(new MakeCertArgument()));
            Assert.Equal("", MakeCertArgumentBuilder.GenerateArgument(null));
        }

        [Fact]
        public void AddDetailsMergesAspectsPerComputerAndMovesItLast()
        {
            var data = new CertificateData();
            data.addDetails("HOSTA", EntryAspects.CerFile);
            data.addDetails("HOSTB", EntryAspects.PvkFile);
            data.addDetails("HOSTA", EntryAspects.PfxFile);
            // Names are matched with case, so "hosta" becomes a computer of its own.
            data.addDetails("hosta", EntryAspects.EndPointKeyEntry);

            // Gaining the .pfx moved HOSTA behind HOSTB, and "hosta" was appended after it.
            Assert.Equal(new[] { "HOSTB", "HOSTA", "hosta" }, data.ConvertAll(d => d.ComputerName));
            Assert.Equal(new object[] { "HOSTA", true, true, false, false, false, false }, data[1].toObjectArray());

            // Setting the flag properties updates aspects.
            data[1].hasCer = false;
            data[1].hasServiceEntry = true;
            Assert.Equal(EntryAspects.PfxFile | EntryAspects.ServiceKeyEntry, data[1].aspects);
        }

        [Fact]
        public void SiteDbListFindsByNameIgnoringCaseAndByConnection()
        {
            var list = new SiteDbConfigurationList();
            list.Add(new SiteDbSettings("ConnStr0", "http://a/cms") { ConnectionString = "server=A;database=One;" });
            list.Add(new SiteDbSettings("connstr1", "http://b/cms") { ConnectionString = "server=B;database=Two;" });
            list.Add(new SiteDbSettings("CONNSTR1", "http://c/cms") { ConnectionString = "server=C;database=Two;" });

            // Find ignores case and returns the first match; a missing name gives null.
            Assert.Equal("http://b/cms", list.Find("ConnStr1").SitePath);
            Assert.Null(list.Find("ConnStr9"));
            Assert.Equal(new[] { "http://b/cms", "http://c/cms" }, list.FindAll("CONNSTR1").ConvertAll(s => s.SitePath));
            Assert.Empty(list.FindAll("ConnStr9"));
            // The connection string is matched ignoring case as well.
            Assert.Equal("http://c/cms", list.GetSiteDBSettingsForConnection(list, "SERVER=c;DATABASE=two;").SitePath);
            Assert.Null(list.GetSiteDBSettingsForConnection(list, "server=D;"));
            // The fixed attributes, "active" among them, are no extra parameters.
            Assert.Empty(list[0].Parameters.AllKeys);
        }

        [Fact]
        public void SitePortIsEmptyOnlyForPort80()
        {
            var site = new SiteInformation();
            site.SitePort = "80";
            // Only exactly "80" is stored as empty; "080" is kept as given.
            Assert.Equal("", site.SitePort);
            site.SitePort = "8080";
            Assert.Equal("8080", site.SitePort);
            site.SitePort = "080";
            Assert.Equal("080", site.SitePort);
        }

        [Fact]
        public void ExceptionHandlerHintsAdministratorOnlyWhenAccessIsDenied()
        {
            // Only an access-denied error gets the advice to run as an Administrator; other
            // exceptions are shown through ToString, and null shows nothing.
            Assert.Equal(new[] { "Registry: Access is DENIED.\r\nThe operation did not succeed.\r\n\r\nPlease close the Security Configurator, run it as an Administrator and retry the operation." },
                StandIns.Showing(() => SecurityConfiguratorExceptionHandler.HandleException(new UnauthorizedAccessException("Registry: Access is DENIED."))));

            var other = new InvalidOperationException("Service not found.");
            Assert.Equal(new[] { other.ToString() }, StandIns.Showing(() => SecurityConfiguratorExceptionHandler.HandleException(other)));
            Assert.Empty(StandIns.Showing(() => SecurityConfiguratorExceptionHandler.HandleException(null)));
        }
    }
}
