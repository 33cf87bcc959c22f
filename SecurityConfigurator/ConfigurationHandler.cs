using System;
using System.Configuration;
using System.Collections.Generic;
using System.IO;
namespace SecurityConfigurator
{
    /// <summary>
    /// <para>
    /// Overridden Configuration file to write data to specific section and save modifications
    /// </para>
    /// </summary>
    public class ConfigurationHandler
    {
        
        #region parameters

        /// <summary>
        /// Opened once in the constructor, which throws when it cannot be opened.
        /// </summary>
        private  System.Configuration.Configuration _dataConfig;
        List<SiteInformation> _siteInfo;
        List<ConnectionStringSettings> _connectionStrings;

        #endregion

        #region Constructors
        /// <summary>
        /// Constructor for the configurationhandler object
        /// </summary>
        /// <param name="connectionStrings">List of all connectionstrings</param>
        /// <param name="siteInfo">List of all siteInformations</param>
        public ConfigurationHandler(List<ConnectionStringSettings> connectionStrings, List<SiteInformation> siteInfo)
        {

            // The two lists are paired by index: _siteInfo[i] must describe the site whose
            // connection string is _connectionStrings[i], and _siteInfo must hold at least as many
            // entries.
            _connectionStrings = connectionStrings;
            _siteInfo = siteInfo;
            try
            {
                _dataConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                throw;
            }
        }
        #endregion

       
        #region OverridenGetSection
        /// <summary>
        /// Adds the information to the web congiruation object
        /// </summary>
        /// <returns>SiteDbSettingsCollection with all sites and their corresponding db strings</returns>
        private SiteDbSettingsCollection AddToConfigSection()
        {
            // Both sections must be declared in this tool's own configuration file; GetSection
            // returns null for a missing section and the casts below then fail.
            ConnectionStringsSection connStrSection = (ConnectionStringsSection)_dataConfig.GetSection("connectionStrings");
            SiteDbStringSection siteDbStringSection = (SiteDbStringSection)_dataConfig.GetSection("siteDbStrings");
      
            // Existing entries are dropped, so each save replaces the stored site list instead of
            // appending to it.
            connStrSection.ConnectionStrings.Clear();
            siteDbStringSection.SiteDbStrings.Clear();

            // ForceSave makes the sections get written even when Save(Modified) would otherwise
            // treat them as unchanged.
            connStrSection.SectionInformation.ForceSave = true;
            siteDbStringSection.SectionInformation.ForceSave = true;

            for (int i = 0; i < _connectionStrings.Count; i++)
            {

                string sitePath = _siteInfo[i].WebServicePath.Substring(0, _siteInfo[i].WebServicePath.LastIndexOf("/"));
                
                // Only the first site with a given path is stored; a later duplicate is skipped
                // along with its connection string.
                if (!CheckAlreadyExists(ref siteDbStringSection, sitePath))
                {

                    // The name is built from the list index, so skipped duplicates leave gaps such
                    // as ConnStr0, ConnStr2.
                    string sName = "ConnStr" + i;
                    _connectionStrings[i].Name = sName;
                    connStrSection.ConnectionStrings.Add(_connectionStrings[i]);

                    SiteDbSettings sdbSettings = new SiteDbSettings();
                    sdbSettings.Name = sName;
                    sdbSettings.ConnectionString = _connectionStrings[i].ConnectionString;
                    sdbSettings.SitePath = sitePath;
                    sdbSettings.Type = "cms400";
                    sdbSettings.Active = "true";
                    try
                    {
                        // Parsing as a Uri throws for a relative or malformed path, and the site
                        // is then left out of siteDbStrings, and its connection string with it.
                        Uri uri = new Uri(sdbSettings.SitePath);

                        string configDir = sdbSettings.SitePath.Replace(uri.Scheme, "");

                        configDir = configDir.Replace("://", "");
                        configDir = configDir.Replace("/", "_");
                        configDir = configDir.Replace(".", "_");
                        sdbSettings.ConfigDir = "site" + configDir;

                        sdbSettings.PhysicalPath = _siteInfo[i].SitePhysicalPath;
                        sdbSettings.PublishCatalog = _siteInfo[i].PubCatalogName;
                        sdbSettings.PrivateCatalog = _siteInfo[i].PrivCatalogName;
                        sdbSettings.PrivateAssetLocation = _siteInfo[i].PrivateAssetLocation;
                        sdbSettings.AssetLocation = _siteInfo[i].AssetLocation;
                        sdbSettings.UploadedFilesLoc = _siteInfo[i].UploadedFilesLocation;

                        sdbSettings.SMTPServer = _siteInfo[i].SMTPServer;
                        sdbSettings.SMTPPort = _siteInfo[i].SMTPPort;
                        sdbSettings.SMTPUsername = _siteInfo[i].SMTPUsername;
                        sdbSettings.SMTPPassword = _siteInfo[i].SMTPPassword;

                        sdbSettings.WebConfigSitePath = _siteInfo[i].WebConfigSitePath;
                        
                        siteDbStringSection.SiteDbStrings.Add(sdbSettings);

                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        connStrSection.ConnectionStrings.Remove(sName);
                    }
                }
            }

            // Returns the live collection of the section, including entries that were already
            // present before this call.
            return siteDbStringSection.SiteDbStrings;
        }
        /// <summary>
        /// Save the web config overridden configuration file.
        /// </summary>
        /// <returns>SiteDbSettingsCollection object containing all sites in the web environment with their corresponding db strings.</returns>
        public SiteDbSettingsCollection SaveConfigSection()
        {
            // Only IOException is caught here; configuration errors from AddToConfigSection or
            // Save reach the caller.
            try
            {
                SiteDbSettingsCollection siteDbCollection = AddToConfigSection();
                // The lock serialises saves through this instance only; it does not guard other
                // instances or processes writing the same file.
                lock (this)
                {
                    _dataConfig.Save(ConfigurationSaveMode.Modified);
                }
                return siteDbCollection;
            }
            catch (IOException ex)
            {
                Console.WriteLine(ex.Message);
            }
            // Null tells the caller the file could not be written.
            return null;
        }
        #endregion

        /// <summary>
        /// Get the connection strings from the configuration file
        /// </summary>
        /// <returns>List of all connection configured in the configuration file</returns>
        public List<ConnectionStringSettings> GetDbConfigInfo()
        {
            // Entries are returned as they are, so changes to them change the loaded configuration
            // object.
            List<ConnectionStringSettings> connectionStringVal = new List<ConnectionStringSettings>();

            ConnectionStringsSection connSection = (ConnectionStringsSection)_dataConfig.GetSection("connectionStrings");

            for (int i = 0; i < connSection.ConnectionStrings.Count; i++)
            {
                connectionStringVal.Add(connSection.ConnectionStrings[i]);
            }

            return connectionStringVal;
        }

        /// <summary>
        /// Get the site db configuration from the web.config file
        /// </summary>
        /// <returns>SiteDbConfigurationList containing all the corresponding sites and their db configurations.</returns>
        public SiteDbConfigurationList GetSiteConfigInfo()
        {
            SiteDbConfigurationList siteConfigInfo = new SiteDbConfigurationList();

            SiteDbStringSection siteDbSection = (SiteDbStringSection)_dataConfig.GetSection("siteDbStrings");

            for (int i = 0; i < siteDbSection.SiteDbStrings.Count; i++)
            {
                siteConfigInfo.Add(siteDbSection.SiteDbStrings[i]);
            }

            return siteConfigInfo;
        }
        /// <summary>
        /// Checks whether the sitepath already exists and returns true else false
        /// </summary>
        /// <param name="siteDbStringSection">SiteDbStringSection</param>
        /// <param name="sitePath">sitePath to check</param>
        /// <returns>Returns true if the sitePath exists else false.</returns>
        private bool CheckAlreadyExists(ref SiteDbStringSection siteDbStringSection, string sitePath)
        {
            // Comparison is ordinal and case-sensitive, so URLs that differ only in case count as
            // different sites.
            foreach (SiteDbSettings settings in siteDbStringSection.SiteDbStrings)
            {
                if (settings.SitePath == sitePath)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
