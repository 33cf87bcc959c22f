using System;


namespace SecurityConfigurator
{
    /// <summary>
    /// Holder for one site's settings; no setter validates or trims its value, and only SitePort
    /// rewrites what it is given.
    /// </summary>
    public class SiteInformation
    {
        // Private declarations

        private string _siteName;
        /// <summary>
        /// All string fields start as null and stay null until their setter runs.
        /// </summary>
        private string _appName;
        private string _sitePort;
        private string _webServicePath;
        private string _SMTPServer;
        /// <summary>
        /// Starts at 0 until set; any Int32, zero or negative, is accepted.
        /// </summary>
        private Int32 _SMTPPort;
        private string _SMTPUsername;
        private string _SMTPPassword;
        /// <summary>
        /// Kept apart from WebServicePath and SitePhysicalPath; setting one never changes the
        /// others.
        /// </summary>
        private string _WebConfigSitePath;
        private string _sitePhysPath;
        private string _assetLoc;
        private string _privateAssetLoc;
        private string _uploadedFilesLoc;
        private string _pubCatalogName;
        private string _privCatalogName;
        private string _customSearchDirs;
        private string _customSearchExpa;
        private string _excludeExts;
        private string _assetLibraryPath;
        private string _workareaPath;
        private string _uploadedImagesPath;
        private string _remoteAddress;
        /// <summary>
        /// Starts at 0 until a version is assigned.
        /// </summary>
        private double _siteVersion;


        /// <summary>
        /// Get or set site name
        /// </summary>
        public string SiteName
        {
            get
            {
                return _siteName;
            }
            set
            {
                _siteName = value;
            }
        }

        /// <summary>
        /// Get or set site's application name
        /// </summary>
        public string ApplicationName
        {
            get
            {
                return _appName;
            }
            set
            {
                _appName = value;
            }
        }

        /// <summary>
        /// Get or Set site port.
        /// Remark: return empty when it's port 80
        /// </summary>
        public string SitePort
        {
            get
            {
                // Returns "" for port 80, and null when no port was ever set.
                return _sitePort;
            }
            set
            {
                // Only the exact string "80" becomes empty: "80" reads back as "", while "080", "
                // 80" or "8080" are kept as given.
                if (value == "80")
                {
                    _sitePort = "";
                }
                else
                {
                    // Any other value, including null and "", is stored unchanged.
                    _sitePort = value;
                }
            }
        }

       
        /// <summary>
        /// Get or set web service path
        /// </summary>
        public string WebServicePath
        {
            get
            {
                return _webServicePath;
            }
            set
            {
                _webServicePath = value;
            }
        }

        /// <summary>
        /// Ger or set SMTP Server name
        /// </summary>
        public string SMTPServer
        {
            get
            {
                return _SMTPServer;
            }
            set
            {
                _SMTPServer = value;
            }
        }

        /// <summary>
        /// Get or set SMTP server's port 
        /// </summary>
        public Int32 SMTPPort
        {
            get
            {
                return _SMTPPort;
            }
            set
            {
                _SMTPPort = value;
            }
        }

        /// <summary>
        /// Get or set SMTP user name 
        /// </summary>
        public string SMTPUsername
        {
            get
            {
                return _SMTPUsername;
            }
            set
            {
                _SMTPUsername = value;
            }
        }

        /// <summary>
        /// Get or set SMTP user password 
        /// </summary>
        public string SMTPPassword
        {
            get
            {
                return _SMTPPassword;
            }
            set
            {
                _SMTPPassword = value;
            }
        }

        /// <summary>
        /// Get or set site's web config path
        /// </summary>
        public string WebConfigSitePath
        {
            get
            {
                return _WebConfigSitePath;
            }
            set
            {
                _WebConfigSitePath = value;
            }
        }

        /// <summary>
        /// Get or set site's physical path
        /// </summary>
        public string SitePhysicalPath
        {
            get
            {
                return _sitePhysPath;
            }
            set
            {
                _sitePhysPath = value;
            }
        }

        /// <summary>
        /// Get or set site's asset location
        /// </summary>
        public string AssetLocation
        {
            get
            {
                return _assetLoc;
            }
            set
            {
                _assetLoc = value;
            }
        }

        /// <summary>
        /// Get or set site's private asset location
        /// </summary>
        public string PrivateAssetLocation
        {
            get
            {
                return _privateAssetLoc;
            }
            set
            {
                _privateAssetLoc = value;
            }
        }

        /// <summary>
        /// Get or set site's uploaded file location
        /// </summary>
        public string UploadedFilesLocation
        {
            get
            {
                return _uploadedFilesLoc;
            }
            set
            {
                _uploadedFilesLoc = value;
            }
        }

        /// <summary>
        /// Get or set CMS search public catalog name
        /// </summary>
        public string PubCatalogName
        {
            get
            {
                return _pubCatalogName;
            }
            set
            {
                _pubCatalogName = value;
            }
        }

        /// <summary>
        /// Get or set CMS search private catalog name
        /// </summary>
        public string PrivCatalogName
        {
            get
            {
                return _privCatalogName;
            }
            set
            {
                _privCatalogName = value;
            }
        }

        /// <summary>
        /// Get or set CMS search custom search dirs
        /// </summary>
        public string CustomSearchDirs
        {
            get
            {
                return _customSearchDirs;
            }
            set
            {
                _customSearchDirs = value;
            }
        }

        /// <summary>
        /// Get or set CMS search custom search expa
        /// </summary>
        public string CustomSearchExpa
        {
            get
            {
                return _customSearchExpa;
            }
            set
            {
                _customSearchExpa = value;
            }
        }

        /// <summary>
        /// Get or set CMS search out of process sites' excluded pages paths
        /// </summary>
        public string ExcludeExts
        {
            get
            {
                return _excludeExts;
            }
            set
            {
                _excludeExts = value;
            }
        }

        /// <summary>
        /// Get or set site's asset library.
        /// </summary>
        public string AssetLibraryPath
        {
            get
            {
                return _assetLibraryPath;
            }
            set
            {
                _assetLibraryPath = value;
            }
        }

        /// <summary>
        /// Get or set site's workarea's path.
        /// </summary>
        public string WorkareaPath
        {
            get
            {
                return _workareaPath;
            }
            set
            {
                _workareaPath = value;
            }
        }

        /// <summary>
        /// Get or set site's uploaded images path.
        /// </summary>
        public string UploadedImagesPath
        {
            get
            {
                return _uploadedImagesPath;
            }
            set
            {
                _uploadedImagesPath = value;
            }
        }

        /// <summary>
        /// Get or set trusted site's address
        /// </summary>
        public string RemoteAddress
        {
            get
            {
                return _remoteAddress;
            }
            set
            {
                _remoteAddress = value;
            }
        }

        /// <summary>
        /// Get or set site's version.
        /// </summary>
        public double SiteVersion
        {
            get
            {
                return this._siteVersion;
            }
            set
            {
                // Stored as a double, so a value such as 8.5 keeps its fraction; no rounding is
                // applied.
                this._siteVersion = value;
            }
        }

    }
}
