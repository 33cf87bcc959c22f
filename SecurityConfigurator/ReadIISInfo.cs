/*
 * Lists the web applications configured in IIS by walking the IIS metabase through ADSI. The
 * constructor gathers every IIsWebServer entry under W3SVC. For each, it reads the site's Root
 * entry and the Root's direct children, and builds one SiteInformation per application with
 * physical path, application name, site id and port. Results pile up in _webDirs, which GetWebDirs
 * returns. Errors are written to the console and simply yield fewer entries. _applicationName is
 * shared state that DoesExist reads during List.Exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.DirectoryServices;

namespace SecurityConfigurator
{
    /// <summary>
    /// Get IIS Web sites and info 
    /// </summary>
    public class ReadIISInfo
    {
        /// <summary>
        /// Filled once by the constructor; GetWebDirs hands out this same list.
        /// </summary>
        private List<SiteInformation> _webDirs;
        /// <summary>
        /// Name of the candidate being added, read by the DoesExist predicate.
        /// </summary>
        private string _applicationName;
        #region Constructor
        public ReadIISInfo()
        {
            // If the metabase can't be opened, this list is empty and so is _webDirs.
            List<DirectoryEntry> IISSites = GetIISSites();
            _webDirs = new List<SiteInformation>(1);
            foreach (DirectoryEntry dirEntry in IISSites)
            {
                _webDirs.AddRange(GetWebDirectories(dirEntry));
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Get web directories
        /// </summary>
        /// <returns>List of all web directories.</returns>
        public List<SiteInformation> GetWebDirs()
        {
            return _webDirs;
        }
        /// <summary>
        /// Connect to IIS using directory services. 
        /// </summary>
        /// <returns>List os all sites from iis.</returns>
        List<DirectoryEntry> GetIISSites()
        {
            List<DirectoryEntry> iisSites = new List<DirectoryEntry>(1);
            try
            {
                DirectoryEntry rootEntry = new DirectoryEntry("IIS://localhost/W3SVC");
                foreach (DirectoryEntry entry in rootEntry.Children)
                {
                    // Only site entries are kept; other children of W3SVC are skipped.
                    if (entry.SchemaClassName == "IIsWebServer")
                    {
                        iisSites.Add(entry);
                    }
                }
            }
            catch (DirectoryServicesCOMException ex)
            {
                Console.WriteLine(ex.Message);
            }
            return iisSites;
        }
        /// <summary>
        /// Gets the list of sites in the webDirectories
        /// </summary>
        /// <param name="objEntry">ADSI Directory Entry Object</param>
        /// <returns>List of sites in the web directory.</returns>
        List<SiteInformation> GetWebDirectories(DirectoryEntry objEntry)
        {
            List<SiteInformation> webDirs = new List<SiteInformation>(2);
            try
            {
                // The entry name is the numeric site id. A non-numeric name throws, and that whole
                // site is skipped through the catch below.
                int siteName = Convert.ToInt32(objEntry.Name);
                // Binding text has the form "ip:port:host", so the part at index 1 is the port.
                // Only the first binding is used; a site with several has one value each.
                var serverBindings = objEntry.Properties["ServerBindings"][0].ToString().Split(':');
                // Defaults to 80 when the first binding has no colon.
                String portNumber = "80";
                if (serverBindings.Length > 1)
                {
                    portNumber = serverBindings[1];
                }
                objEntry.Properties["ServerComment"].Value.ToString();
                // Switches to the site's Root entry. Properties below now come from Root, not from
                // the site entry.
                objEntry = new DirectoryEntry("IIS://localhost/W3svc/" + siteName + "/Root");
                var childNodes = objEntry.Children;
                if (string.Compare(objEntry.SchemaClassName, "IIsWebServer") == 0 || string.Compare(objEntry.SchemaClassName, "IIsWebDirectory") == 0 || string.Compare(objEntry.SchemaClassName, "IIsWebVirtualDir") == 0)
                {
                    SiteInformation siteInfo = new SiteInformation();
                    siteInfo.SitePhysicalPath = objEntry.Properties["Path"].Value.ToString();
                    // The last segment of AppRoot names the application. For an AppRoot ending in
                    // ".../1/ROOT", the segment is "root", so the parent segment "1", the site id,
                    // is used instead.
                    siteInfo.ApplicationName = Path.GetFileName((string)objEntry.Properties["AppRoot"].Value);
                    if (siteInfo.ApplicationName.ToLower() == "root")
                    {
                        siteInfo.ApplicationName = Path.GetFileName(Path.GetDirectoryName((string)objEntry.Properties["AppRoot"].Value));
                    }
                    else
                    {
                        // Marks the application with "/" plus its name. ReadCMSConfigInfo opens
                        // such entries by application name instead of by folder, unless a real
                        // Path replaces this below.
                        siteInfo.SitePhysicalPath = "/" + siteInfo.ApplicationName;
                    }

                    if (objEntry.Properties["Path"].Count > 0)
                    {
                        siteInfo.SitePhysicalPath = (string)objEntry.Properties["Path"][0];
                    }
                    // Names are stored with a leading "/", for example "/shop".
                    siteInfo.ApplicationName = "/" + siteInfo.ApplicationName;
                    siteInfo.SiteName = siteName.ToString();
                    siteInfo.SitePort = portNumber;

                    if (siteInfo.ApplicationName.ToLower() != "/root")
                    {
                        // Set before Exists so DoesExist compares against this candidate.
                        // Duplicates are checked only within this one site's list, so the same
                        // name under two sites is kept twice.
                        _applicationName = siteInfo.ApplicationName;
                        if (!webDirs.Exists(DoesExist))
                        {
                            webDirs.Add(siteInfo);
                        }
                    }
                }
                // Only direct children of Root are scanned; deeper virtual directories are not
                // found. A child that is no application (no AppRoot) belongs to the root's
                // application and is passed over.
                foreach (DirectoryEntry childEntry in childNodes)
                {
                    // Only children that are applications, meaning they have an AppRoot, are
                    // taken.
                    if ((string.Compare(childEntry.SchemaClassName, "IIsWebServer") == 0 || string.Compare(childEntry.SchemaClassName, "IIsWebDirectory") == 0 || string.Compare(childEntry.SchemaClassName, "IIsWebVirtualDir") == 0) && childEntry.Properties["AppRoot"].Value != null)
                    {
                        SiteInformation siteInfo = new SiteInformation();

                        if (childEntry.Properties["Path"] != null && childEntry.Properties["Path"].Value != null)
                        {
                            siteInfo.SitePhysicalPath = childEntry.Properties["Path"].Value.ToString();
                        }
                        else if (objEntry.Properties["Path"] != null)
                        {
                            // A child with no Path of its own takes the Root's folder.
                            siteInfo.SitePhysicalPath = objEntry.Properties["Path"].Value.ToString();
                        }
                        
                        siteInfo.ApplicationName = Path.GetFileName((string)childEntry.Properties["AppRoot"].Value);
                        if (siteInfo.ApplicationName.ToLower() == "root")
                        {
                            siteInfo.ApplicationName = Path.GetFileName(Path.GetDirectoryName((string)childEntry.Properties["AppRoot"].Value));
                        }
                        else
                        {
                            // Like the root case, a non-root name becomes a "/"-marked path, which
                            // a real Path replaces on the next step.
                            siteInfo.SitePhysicalPath = "/" + siteInfo.ApplicationName;
                        }
                        if (childEntry.Properties["Path"] != null && childEntry.Properties["Path"].Value != null)
                        {
                            siteInfo.SitePhysicalPath = childEntry.Properties["Path"].Value.ToString();

                        }
                      
                        siteInfo.ApplicationName = "/" + siteInfo.ApplicationName;
                        siteInfo.SiteName = siteName.ToString();
                        siteInfo.SitePort = portNumber;

                        if (siteInfo.ApplicationName.ToLower() != "/root")
                        {
                            _applicationName = siteInfo.ApplicationName;
                            if (!webDirs.Exists(DoesExist))
                            {
                                webDirs.Add(siteInfo);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure part way through keeps the entries already added for this site.
                Console.WriteLine(ex.Message);
            }
            return webDirs;

        }
        /// <summary>
        /// Check whether the applicationName is the same
        /// </summary>
        /// <param name="siteInfo">Site Information</param>
        /// <returns>Return true if the application name is the same else false.</returns>
        private bool DoesExist(SiteInformation siteInfo)
        {
            // Compares against _applicationName, which must be set just before List.Exists is
            // called.
            if (siteInfo.ApplicationName == _applicationName)
            {
                return true;
            }
            return false;
        }
        #endregion
    }
}
