/*
 * Finds the IIS applications on this machine that are CMS sites and passes them to
 * ConfigurationHandler, which writes them into this program's own configuration. The constructor
 * takes every candidate application from ReadIISInfo. GetCMSConnectionStrings opens each
 * candidate's web.config and accepts it only if it has ek_version of at least 7.6, all the
 * required appSettings keys, and a connection string that really opens; on the way it fills the
 * SiteInformation with asset paths, search catalogue names and SMTP settings. Accepted sites and
 * their connection strings are collected in the same pass, and ConfigurationHandler pairs the two
 * lists by index.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Data.SqlClient;
using System.DirectoryServices;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web.Configuration;
using Jallavik.Cms.WebSearch;
using System.Data;

namespace SecurityConfigurator
{

    /// <summary>
    /// ReadCMSConfigInfo
    /// </summary>
    public class ReadCMSConfigInfo : IReadCMSConfigInfo
    {
        #region Members

        /// <summary>
        /// Built in the constructor; its own constructor already queries IIS.
        /// </summary>
        ReadIISInfo _iisInfo;
        /// <summary>
        /// Every IIS application found, whether or not it is a CMS site; this is the input to each
        /// scan.
        /// </summary>
        List<SiteInformation> _webDirs;
        /// <summary>
        /// Accepted CMS sites from the most recent scan. It is null until GetCMSConnectionStrings
        /// has run, and GetCmsSites and GetSearchHelpLink read it as it stands.
        /// </summary>
        List<SiteInformation> _cmsWebDirs;
        ConfigurationHandler _handler;
        /// <summary>
        /// WSPath of the site being checked, held in a field because List.Exists takes a
        /// one-argument predicate (DoesExist) that must compare against it.
        /// </summary>
        private string _webServicePath;

        #endregion

        #region Constructor
        /// <summary>
        /// Constructor to intialize the IIS info
        /// </summary>
        public ReadCMSConfigInfo()
        {
            // Creating the object therefore performs the full IIS scan at once.
            _iisInfo = new ReadIISInfo();
            _webDirs = _iisInfo.GetWebDirs();
        }

        #endregion

        #region Methods
        /// <summary>
        /// Read the CMS config information and saves the same in the configuration file
        /// </summary>
        public void SaveCMSConfigInfo()
        {
            // Any exception from the scan, the handler's constructor or the save is written to the
            // console and swallowed. The collection returned by SaveConfigSection, null after an
            // IOException, is not used.
            try
            {
                // Must come before the handler is built, because this call rebuilds _cmsWebDirs,
                // the list the handler receives.
                List<ConnectionStringSettings> connectionStrings = GetCMSConnectionStrings();

                _handler = new ConfigurationHandler(connectionStrings, _cmsWebDirs);
                _handler.SaveConfigSection();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        #endregion

       
        #region Get Accessors
        /// <summary>
        /// Get the CMS sites 
        /// </summary>
        /// <returns></returns>
        public List<SiteInformation> GetCmsSites()
        {
            // Returns the live list from the last scan, not a copy, or null if no scan has run.
            return _cmsWebDirs;
        }


        /// <summary>
        /// Gets the connection strings and infromation for each of the sites
        /// </summary>
        /// <returns>list of connection strings in the system.</returns>
        public List<ConnectionStringSettings> GetCMSConnectionStrings()
        {
            // Reset on every call, so repeated scans don't pile up sites from earlier runs.
            _cmsWebDirs = new List<SiteInformation>();
            var connectionStrings = new List<ConnectionStringSettings>(2);
            // One variable is passed by ref to each IsCMSSite call. A site that gets as far as the
            // version check replaces it with that site's own element, so each Add stores the
            // settings of the site just accepted.
            var connectionString = new ConnectionStringSettings();
            foreach (var webDir in _webDirs)
            {
                // A site is accepted only after its connection string has opened, so in practice
                // an empty string is already ruled out there.
                if (IsCMSSite(webDir, ref connectionString) && connectionString.ConnectionString != "")
                {
                    connectionStrings.Add(connectionString);
                }
            }
            return connectionStrings;

        }
        #endregion

        #region Validators
        /// <summary>
        /// Checks whether the directory is a cms enabled site and updates site information
        /// </summary>
        /// <param name="siteInfo">Site information</param>
        /// <param name="connectionString">Connection string</param>
        /// <returns>Returns true if the sitePath is a cms site else false.</returns>
        private bool IsCMSSite(SiteInformation siteInfo, ref ConnectionStringSettings connectionString)
        {
            // The outer catch turns any failure below into a rejection. This covers a missing
            // appSettings key, a missing connection string entry, or a port that isn't a number.
            try
            {
                System.Configuration.Configuration config = null;
                try
                {
                    // A path starting with "/" is how ReadIISInfo marks an application for which
                    // IIS gave no folder. Such sites are opened through the web configuration API
                    // by application name and site id.
                    if (siteInfo.SitePhysicalPath.StartsWith("/"))
                    {
                        config = WebConfigurationManager.OpenWebConfiguration(siteInfo.ApplicationName, siteInfo.SiteName);
                    }
                    else
                    {
                        // Otherwise web.config is read straight from the folder as a mapped exe
                        // configuration. When no such file exists, the site is not a CMS site.
                        string configPath = siteInfo.SitePhysicalPath + "\\web.config";
                        if (File.Exists(configPath))
                        {
                            ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap { ExeConfigFilename = configPath };
                            config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                catch
                {
                }

                // If opening failed, config is still null here and this line throws, which the
                // outer catch turns into false. A config with no appSettings falls through to the
                // final return false.
                if (0 < config.AppSettings.Settings.Count)
                {
                    var configElement = config.AppSettings.Settings["ek_version"];
                    double siteVersion;
                    // Parsed with the invariant culture so "7.6" reads the same on any machine
                    // locale. A missing or non-numeric value drops to the final return false.
                    if (configElement != null && double.TryParse(configElement.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out siteVersion))
                    {
                        // Example: "7.5" is rejected; "7.6" and "8.0" go on.
                        if (siteVersion >= 7.6)
                        {
                            var connectionsSection = (ConnectionStringsSection)config.GetSection("connectionStrings");
                            
                            // Null if the site has no "Jallavik.DbConnection" entry; the validity
                            // check later then throws and the outer catch rejects the site.
                            connectionString = connectionsSection.ConnectionStrings["Jallavik.DbConnection"];

                            // GetSection returns null when the site does not declare a webSearch
                            // section, which the check below allows for.
                            var searchSection = (Jallavik.Cms.WebSearch.Configuration)config.GetSection("webSearch");
                      
                            // Catalogue names are taken from the first provider only; a site without
                            // the section has none.
                            if (searchSection != null && searchSection.DefaultProvider != null && searchSection.Providers != null && searchSection.Providers.Count >= 1)
                            {
                                siteInfo.PubCatalogName = searchSection.Providers[0].Parameters["catalogName"];
                                siteInfo.PrivCatalogName =  searchSection.Providers[0].Parameters["privateCatalogName"];
                            }
                            
                            // WSPath is required: if it is missing, configElement is null, reading
                            // Value throws, and the site is rejected.
                            configElement = config.AppSettings.Settings["WSPath"];
                            siteInfo.WebServicePath = configElement.Value;
                            siteInfo.SiteVersion = siteVersion;
                            
                            // The directory of the file actually opened replaces the stored path.
                            // This gives "/"-marked sites a real folder for the paths built below.
                            if (config.FilePath != "")
                            {
                                siteInfo.SitePhysicalPath = Path.GetDirectoryName(config.FilePath);                              
                            }

                            #region ApplicationPath
                            // Flags, in order, for assets, privateassets, uploadedFiles and
                            // uploadedImages. The workarea folder is not checked.
                            var locationFilesMissing = new[] { false, false, false, false };

                            siteInfo.AssetLocation = siteInfo.SitePhysicalPath + "\\assets";
                            // Collapses the doubled backslash you get when the physical path
                            // already ends in one. For example, "C:\site\" + "\assets" becomes
                            // "C:\site\assets".
                            siteInfo.AssetLocation = siteInfo.AssetLocation.Replace("\\\\", "\\");
                            if (!Directory.Exists(siteInfo.AssetLocation))
                            {
                                locationFilesMissing[0] = true;
                            }

                            siteInfo.PrivateAssetLocation = siteInfo.SitePhysicalPath + "\\privateassets";
                            siteInfo.PrivateAssetLocation = siteInfo.PrivateAssetLocation.Replace("\\\\", "\\");
                            if (!Directory.Exists(siteInfo.PrivateAssetLocation))
                            {
                                locationFilesMissing[1] = true;
                            }

                            siteInfo.UploadedFilesLocation = siteInfo.SitePhysicalPath + "\\uploadedFiles";
                            siteInfo.UploadedFilesLocation = siteInfo.UploadedFilesLocation.Replace("\\\\", "\\");
                            if (!Directory.Exists(siteInfo.UploadedFilesLocation))
                            {
                                locationFilesMissing[2] = true;
                            }

                            siteInfo.WorkareaPath = siteInfo.SitePhysicalPath + "\\workarea";
                            siteInfo.WorkareaPath = siteInfo.WorkareaPath.Replace("\\\\", "\\");

                            siteInfo.UploadedImagesPath = siteInfo.SitePhysicalPath + "\\uploadedImages";
                            siteInfo.UploadedImagesPath = siteInfo.UploadedImagesPath.Replace("\\\\", "\\");
                            if (!Directory.Exists(siteInfo.UploadedImagesPath))
                            {
                                locationFilesMissing[3] = true;
                            }

                            // The asset service is asked only when some folder is missing and the
                            // site is version 7.61 or later. A 7.6 site keeps the locally built
                            // paths even when they don't exist.
                            if ((locationFilesMissing[0] || locationFilesMissing[1] || locationFilesMissing[2] || locationFilesMissing[3]) && siteVersion >= 7.61)
                            {
                                // Example: a WSPath of "x/y/z.asmx" becomes "x/y" here. The next
                                // step keeps everything through the last "/", giving "x/", and
                                // then appends "assetmanagement/assetmanagement.asmx".
                                string assetServicePath = siteInfo.WebServicePath.Substring(0, siteInfo.WebServicePath.LastIndexOf("/"));
                                try
                                {

                                    assetServicePath = assetServicePath.Substring(0, assetServicePath.LastIndexOf("/") + 1);
                                    assetServicePath += "assetmanagement/assetmanagement.asmx";

                                    // Calls the site's asset management web service for its own
                                    // paths. If this fails, the message and URL are logged and the
                                    // local paths stay.
                                    AssetManagement.SitePathsForSync siteData = new AssetManagement.AssetManagementService() { Url = assetServicePath }.GetDataForCurrentSite();
                                    
                                    if (locationFilesMissing[0])
                                    {
                                        // Only the folders flagged as missing are replaced.
                                        // Forward slashes are turned into backslashes to match the
                                        // local path form.
                                        siteInfo.AssetLocation = siteData.AssetsPath.Replace("/", "\\");
                                    }
                                    if (locationFilesMissing[1])
                                    {
                                        siteInfo.PrivateAssetLocation = siteData.PrivateAssetsPath.Replace("/", "\\");
                                    }
                                    if (locationFilesMissing[2])
                                    {
                                        siteInfo.UploadedFilesLocation = siteData.UploadedFilesPath.Replace("/", "\\");
                                    }
                                    if (locationFilesMissing[3])
                                    {
                                        siteInfo.UploadedImagesPath = siteData.UploadedImagesPath.Replace("/", "\\");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine(ex.Message + assetServicePath);
                                }
                            }
                            #endregion

                            #region Get smtp settings
                            // All five SMTP and site-path keys are required, since a missing key
                            // throws on Value and rejects the site.
                            configElement = config.AppSettings.Settings["ek_SMTPServer"];
                            siteInfo.SMTPServer = configElement.Value;

                            configElement = config.AppSettings.Settings["ek_SMTPPort"];
                            // Convert.ToInt32 throws on a non-numeric port, which also rejects the
                            // site.
                            siteInfo.SMTPPort = Convert.ToInt32(configElement.Value);

                            configElement = config.AppSettings.Settings["ek_SMTPUser"];
                            siteInfo.SMTPUsername = configElement.Value;

                            configElement = config.AppSettings.Settings["ek_SMTPPass"];
                            // The stored SMTP password is run through EncodeString in decode mode
                            // before it is kept.
                            siteInfo.SMTPPassword = EncodeString(false, configElement.Value);

                            configElement = config.AppSettings.Settings["ek_sitePath"];
                            siteInfo.WebConfigSitePath = configElement.Value;
                            #endregion

                            // Set before Exists so DoesExist compares against this site. Two
                            // applications with the same WSPath are thus accepted only once, and
                            // the first one found wins.
                            _webServicePath = siteInfo.WebServicePath;
                            if (!_cmsWebDirs.Exists(DoesExist))
                            {
                                // Opens a real database connection; the site is added only if this
                                // succeeds.
                                if (IsConnectionStringValid(connectionString))
                                {
                                    _cmsWebDirs.Add(siteInfo);
                                    return true;
                                }
                                return false;
                            }
                            return false;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            // Reached when appSettings is empty, or ek_version is missing or not a number.
            return false;
        }

        /// <summary>
        /// Checks whether the connection string is valid(using sqldbconnnection , trying to connect to db using the connection string)
        /// </summary>
        /// <param name="connectionString">Connection string to check</param>
        /// <returns>Returns true if connection to database is successful, else false.</returns>
        public static bool IsConnectionStringValid(ConnectionStringSettings connectionString)
        {
            DbConnection cmsDb;
            // Only this exact provider name selects the Oracle client; any other value, including
            // an empty one, is treated as SQL Server. A null argument throws here, outside the
            // try.
            if (connectionString.ProviderName == "System.Data.OracleClient")
            
            cmsDb = new System.Data.OracleClient.OracleConnection(connectionString.ConnectionString);
            else
            {
                cmsDb = new SqlConnection(connectionString.ConnectionString);
            }

            // Returns true only when Open does not throw. The finally block closes the connection
            // in both cases.
            try
            {
                cmsDb.Open();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
            finally
            {
                cmsDb.Close();
            }

            return true;
        }
        /// <summary>
        /// Checks whether the web service path is the same as the current website path
        /// </summary>
        /// <param name="siteInfo">Site information</param>
        /// <returns>Return true if the web service path is the same as the current website path else false.</returns>
        private bool DoesExist(SiteInformation siteInfo)
        {
            // Relies on _webServicePath having been set just before List.Exists is called.
            if (siteInfo.WebServicePath == _webServicePath)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Reversible shift cipher over a 62-symbol alphabet of digits, upper-case and lower-case
        /// letters. Each character is shifted by the code of the key character at the same
        /// position. Any other character passes through unchanged, so the output is always as long
        /// as the input.
        /// </summary>
        private string EncodeString(bool bEncrypt, string szText)
        {
            int[] iKey = new int[0];
            int[] iNum = new int[0];
            int iTemp;
            long i;

            bool bskip;
            string szKey = "";
            string szNum = "";

            // Repeats the key text n/k+1 times for text length n and key length k, enough to cover
            // the text. Example: a 10-character key and a 25-character text give three copies, or
            // 30 characters.
            for (i = 1; i < (szText.Length / "ENCODING_KEY_PLACEHOLDER".Length) + 2; i++)
            {
                szKey += "ENCODING_KEY_PLACEHOLDER";
            }



            // The key is cut to the text's length, so iKey[i] is the code of the key character
            // under text position i.
            iKey = new int[szKey.Substring(0, szText.Length).Length];
            for (i = 0; i < szKey.Substring(0, szText.Length).Length; i++)
            {
                iKey[i] = CSharpAsc(Convert.ToChar(szKey.Substring(Convert.ToInt32(i), 1)));
            }




            iNum = new int[szText.Length];
            for (i = 0; i < szText.Length; i++)
            {
                iNum[i] = CSharpAsc(Convert.ToChar(szText.Substring(Convert.ToInt32(i), 1)));

            }


            for (i = 0; i < iNum.Length; i++)
            {
                bskip = false;

                iTemp = iNum[i];
                // Maps '0'-'9' to 0-9, 'A'-'Z' to 10-35 and 'a'-'z' to 36-61. Any other character
                // sets bskip and is left as it was.
                if (iTemp >= CSharpAsc('0') && iTemp <= CSharpAsc('9'))
                {
                    iTemp -= CSharpAsc('0');
                }
                else if (iTemp >= CSharpAsc('A') && iTemp <= CSharpAsc('Z'))
                {
                    iTemp = iTemp - CSharpAsc('A') + 10;
                }
                else if (iTemp >= CSharpAsc('a') && iTemp <= CSharpAsc('z'))
                {
                    iTemp = iTemp - CSharpAsc('a') + 36;
                }
                else
                {
                    bskip = true;
                }

                if (!bskip)
                {
                    if (bEncrypt)
                    {
                        iTemp = iTemp + iKey[i];
                    }
                    else
                    {
                        // Decoding subtracts the key code. Adding 124, which is two times 62,
                        // doesn't change the result mod 62 but keeps the sum from going negative
                        // for key codes up to 124.
                        iTemp = (iTemp + 124) - iKey[i];
                    }

                    // Worked example with a key character 'K' (code 75). Decoding 'c' (38) gives
                    // 38+124-75=87, and 87%62=25, which is 'P'. Encoding 'P' gives 25+75=100, and
                    // 100%62=38, which is 'c' again.
                    iTemp = iTemp % 62;

                    // Turns the 0-61 value back into a character using the same three ranges as
                    // above.
                    if (iTemp >= 36)
                    {
                        iNum[i] = iTemp - 36 + CSharpAsc('a');
                    }
                    else if (iTemp >= 10)
                    {
                        iNum[i] = iTemp - 10 + CSharpAsc('A');
                    }
                    else
                    {
                        iNum[i] = iTemp + CSharpAsc('0');
                    }
                }
            }

            for (i = 0; i < iNum.Length; i++)
            {
                szNum += Convert.ToChar(iNum[i]).ToString();
            }

            return szNum;
        }

        private int CSharpAsc(char ch)
        {
            // Encodes the single character in the current culture's ANSI code page and returns the
            // first byte. For ASCII digits and letters this is their ASCII code.
            return Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.ANSICodePage).GetBytes(new[] { ch })[0];
        }

        /// <summary>
        /// Returns an empty string when the file can't be read, so the caller can't tell an
        /// unreadable file from an empty one.
        /// </summary>
        private string GetFileContents(string FullPath)
        {
            string strContents = "";

            try
            {
                StreamReader sr = new StreamReader(FullPath);
                strContents = sr.ReadToEnd();
                sr.Close();
            }
            catch
            {
            }

            return strContents;
        }

        /// <summary>
        /// Builds the path of the workarea help page for the search-data topic of the site at
        /// SelectedIndex in _cmsWebDirs. A scan must have run first; an index out of range throws.
        /// </summary>
        public string GetSearchHelpLink(int SelectedIndex)
        {
            var searchHelpFile = "";
            var results = "";
            string tagName;
            const string LocalHtmlFile = "index.html?alias=";
            const string searchConfig = "searchdataconfig";
            var sitesList = this.GetCmsSites();

            var sitePhysicalPath = sitesList[SelectedIndex].SitePhysicalPath;

            // Lowercased only so the "workarea" test below ignores case. The path returned at the
            // end uses the original casing.
            searchHelpFile = sitePhysicalPath.ToLower();

            // If "workarea" appears after the first character, the topic list is expected directly
            // under that path; otherwise it is expected under its workArea subfolder.
            searchHelpFile += searchHelpFile.IndexOf("workarea") > 0
                                  ? "/collectiontopiclist.xml"
                                  : "/workArea/collectiontopiclist.xml";

            if (File.Exists(searchHelpFile))
            {
                var fileContents = GetFileContents(searchHelpFile);
                fileContents = fileContents.ToLower();
                // Looks in the lowercased file for the text name="searchdataconfig" href=" and
                // takes the attribute value that follows.
                tagName = "name=\"" + searchConfig + "\" href=\"";
                
                
                int offset = fileContents.IndexOf(tagName);
                if (offset < 0)
                {
                    // The topic list exists but has no such entry, so it falls back to the alias
                    // itself: "index.html?alias=searchdataconfig".
                    results = LocalHtmlFile + searchConfig;
                }
                else
                {
                    offset += tagName.Length;
                    var temp = fileContents.Substring(offset, 1);

                    // Copies one character at a time until the closing quote.
                    while (temp != "\"" && offset < fileContents.Length)
                    {
                        results += temp;
                        offset += 1;
                        temp = fileContents.Substring(offset, 1);
                    }
                }
            }
            else
            {
                // No topic list at all gives the alias "NoCollectiontopiclist.xml".
                results = LocalHtmlFile + "NoCollectiontopiclist.xml";
            }
            
            // The result, either an href value or an index.html alias, is appended under
            // workarea\help of the site's original-case physical path.
            searchHelpFile = sitePhysicalPath + "\\workarea\\help\\" + results;
            return searchHelpFile;       
        }

        #endregion
    }
}
