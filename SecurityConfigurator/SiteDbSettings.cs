/*
 * Maps configuration elements that describe a site's database and its site, catalog, asset and
 * SMTP settings onto typed properties, and keeps a list of them that can be searched by name or by
 * connection string. Each SiteDbSettings registers its known attributes as ConfigurationProperty
 * objects in its own collection. Attributes the reader does not recognize are added to that
 * collection as extra string properties and are also copied into the Parameters name/value
 * collection. Whenever the framework asks for Properties or IsModified, UpdatePropertyCollection
 * copies Parameters back into the property collection, so edits made through Parameters are saved
 * with the element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;

namespace SecurityConfigurator
{
    /// <summary>
    /// Strongly typed list of SiteDbSettings
    /// </summary>
    public class SiteDbConfigurationList : List<SiteDbSettings>
    {
        /// <summary>
        /// Holds the name being searched for. Find and FindAll set it just before each search, and
        /// GetSiteDBSettingsForDatabase reads it, because a Predicate receives only the element and
        /// has no other way to get the name.
        /// </summary>
        private string _database;

        /// <summary>
        /// Default constructor
        /// </summary>
        public SiteDbConfigurationList() { }

        /// <summary>
        /// Ability to set initial capacity of collection
        /// </summary>
        public SiteDbConfigurationList(int capacity) : base(capacity) { }

        /// <summary>
        /// Ability to populate list using an IEnumerable object
        /// </summary>
        public SiteDbConfigurationList(IEnumerable<SiteDbSettings> collection) :
            base(collection)
        { }

        /// <summary>
        /// Allows for easy, case insensitive searching for a SiteDbSettings object
        /// </summary>
        public new SiteDbSettings Find(string database)
        {
            // The field must be assigned before the base search runs. For a search on "Shop", an
            // element named "SHOP" matches; the first such element in list order is returned, or
            // null when none matches.
            _database = database;
            return base.Find(GetSiteDBSettingsForDatabase);
        }

        public new List<SiteDbSettings> FindAll(string database)
        {
            // Runs the same match as Find but returns every matching element in list order.
            // Elements with duplicate names are all included, and the result is an empty list when
            // nothing matches.
            _database = database;
            return base.FindAll(GetSiteDBSettingsForDatabase);
        }

        /// <summary>
        /// Performs a case insensitive lookup to find a SiteDbSetting object
        /// </summary>
        private bool GetSiteDBSettingsForDatabase(SiteDbSettings settings)
        {
            // Both sides are lowercased with the current culture before they are compared. A null
            // Name on an element, or a null search name, throws NullReferenceException here.
            if (settings.Name.ToLower() == _database.ToLower())
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Searches the list passed in, not this instance. It returns the first element whose
        /// connection string equals the given one, ignoring case, or null when the list is empty or
        /// nothing matches. A null ConnectionString on a visited element throws.
        /// </summary>
        public SiteDbSettings GetSiteDBSettingsForConnection(SiteDbConfigurationList settingsList,
            string connectionString)
        {
            foreach (SiteDbSettings settings in settingsList)
            {
                if (settings.ConnectionString.ToLower() == connectionString.ToLower())
                {
                    return settings;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// This class wraps the ConfigurationElement class to allow
    /// for simple, strongly typed SiteDbSetting elements
    /// </summary>
    public sealed class SiteDbSettings : ConfigurationElement
    {
        #region Strongly Typed Properties

        /// <summary>
        /// Each field describes one attribute of the element. The name given to each
        /// ConfigurationProperty constructor is the attribute name that is read from and written to
        /// the configuration file.
        /// </summary>
        readonly ConfigurationProperty _propName;
        readonly ConfigurationProperty _propConnectionString;
        readonly ConfigurationProperty _propType;
        readonly ConfigurationProperty _propSitePath;
        readonly ConfigurationProperty _propActive;
        readonly ConfigurationProperty _propConfigDir;
        readonly ConfigurationProperty _propSitePhysicalPath;
        readonly ConfigurationProperty _propPubCatalog;
        readonly ConfigurationProperty _propPrivCatalog;
        readonly ConfigurationProperty _propCustomDirs;
        readonly ConfigurationProperty _propCustomDirsExpa;
        readonly ConfigurationProperty _propExcludeExts;
        readonly ConfigurationProperty _propAssetLoc;
        readonly ConfigurationProperty _propPrivateAssetLoc;
        readonly ConfigurationProperty _propUploadedFilesLoc;
        readonly ConfigurationProperty _propSMTPServer;
        readonly ConfigurationProperty _propSMTPPort;
        readonly ConfigurationProperty _propSMTPUsername;
        readonly ConfigurationProperty _propSMTPPassword;
        readonly ConfigurationProperty _propWebConfigSitePath;

        /// <summary>
        /// Holds the fixed properties plus any custom ones added during deserialization or
        /// synchronization. Properties hands this instance to the framework, so its contents decide
        /// which attributes are read and saved.
        /// </summary>
        readonly ConfigurationPropertyCollection _properties;

        /// <summary>
        /// Custom attribute name/value pairs, built lazily by Parameters. It stays null until first
        /// read, and while it is null UpdatePropertyCollection leaves _properties untouched.
        /// </summary>
        NameValueCollection _propertyNames;

        public SiteDbSettings()
        {
            // IsKey marks name as the key attribute that identifies this element.
            _propName = new ConfigurationProperty("name", typeof(string), null,
                ConfigurationPropertyOptions.IsKey);
            _propConnectionString = new ConfigurationProperty("connectionstring", typeof(string), null,
                ConfigurationPropertyOptions.None);
            _propType = new ConfigurationProperty("type", typeof(string), null,
                ConfigurationPropertyOptions.None);
            _propSitePath = new ConfigurationProperty("sitepath", typeof(string), null,
                ConfigurationPropertyOptions.None);
            _propActive = new ConfigurationProperty("active", typeof(string), null,
                ConfigurationPropertyOptions.None);
            _propConfigDir = new ConfigurationProperty("confdir", typeof(string), null,
                ConfigurationPropertyOptions.None);
            _propSitePhysicalPath = new ConfigurationProperty("physicalpath", typeof(string), null,
                ConfigurationPropertyOptions.None);
            _propPubCatalog = new ConfigurationProperty("publishcatalog", typeof(string), null,
                ConfigurationPropertyOptions.None);
            _propPrivCatalog = new ConfigurationProperty("privatecatalog", typeof(string), null,
                ConfigurationPropertyOptions.None);
            _propCustomDirs = new ConfigurationProperty("customdirs", typeof(string), null,
                ConfigurationPropertyOptions.None);
            _propCustomDirsExpa = new ConfigurationProperty("customdirsexpa", typeof(string), null,
                ConfigurationPropertyOptions.None);
            _propExcludeExts = new ConfigurationProperty("excludeexts", typeof(string), null,
                ConfigurationPropertyOptions.None);
            _propAssetLoc = new ConfigurationProperty("assetloc", typeof(string), null,
                ConfigurationPropertyOptions.None);
            _propPrivateAssetLoc = new ConfigurationProperty("privateassetloc", typeof(string), null,
                ConfigurationPropertyOptions.None);
            _propUploadedFilesLoc = new ConfigurationProperty("uploadedfilesloc", typeof(string), null,
                ConfigurationPropertyOptions.None);
            _propSMTPServer = new ConfigurationProperty("smtpserver", typeof(string), null,
                ConfigurationPropertyOptions.None);
            // smtpport is the only property typed int; the others are strings given no default
            // value.
            _propSMTPPort = new ConfigurationProperty("smtpport", typeof(int), null,
                ConfigurationPropertyOptions.None);
            _propSMTPUsername = new ConfigurationProperty("smtpusername", typeof(string), null,
                ConfigurationPropertyOptions.None);
            _propSMTPPassword = new ConfigurationProperty("smtppassword", typeof(string), null,
                ConfigurationPropertyOptions.None);
            _propWebConfigSitePath = new ConfigurationProperty("webconfigsitepath", typeof(string), null,
                ConfigurationPropertyOptions.None);

            // Every declared property is added here because the framework reads and writes only
            // the attributes present in the collection returned by Properties.
            _properties = new ConfigurationPropertyCollection();

            _properties.Add(_propName);
            _properties.Add(_propConnectionString);
            _properties.Add(_propType);
            _properties.Add(_propSitePath);
            _properties.Add(_propActive);
            _properties.Add(_propConfigDir);
            _properties.Add(_propSitePhysicalPath);
            _properties.Add(_propPubCatalog);
            _properties.Add(_propPrivCatalog);
            _properties.Add(_propCustomDirs);
            _properties.Add(_propCustomDirsExpa);
            _properties.Add(_propExcludeExts);
            _properties.Add(_propAssetLoc);
            _properties.Add(_propPrivateAssetLoc);
            _properties.Add(_propUploadedFilesLoc);
            _properties.Add(_propSMTPServer);
            _properties.Add(_propSMTPPort);
            _properties.Add(_propSMTPUsername);
            _properties.Add(_propSMTPPassword);
            _properties.Add(_propWebConfigSitePath);

        }

        /// <summary>
        /// Chains to the default constructor so that the property objects exist before the Name and
        /// SitePath setters use them.
        /// </summary>
        public SiteDbSettings(string name, string sitepath)
            : this()
        {
            Name = name;
            SitePath = sitepath;
        }

        [ConfigurationPropertyAttribute("name")]
        public string Name
        {
            // Each typed property reads and writes through the ConfigurationElement indexer with
            // its ConfigurationProperty field, so the value lives in the element's stored state
            // and is included when the element is saved.
            get { return (string)this[_propName]; }
            set { this[_propName] = value; }
        }

        [ConfigurationPropertyAttribute("connectionstring")]
        public string ConnectionString
        {
            get { return (string)this[_propConnectionString]; }
            set { this[_propConnectionString] = value; }
        }

        [ConfigurationPropertyAttribute("type")]
        public string Type
        {
            get { return (string)this[_propType]; }
            set { this[_propType] = value; }
        }

        [ConfigurationPropertyAttribute("sitepath")]
        public string SitePath
        {
            get { return (string)this[_propSitePath]; }
            set { this[_propSitePath] = value; }
        }

        [ConfigurationPropertyAttribute("active")]
        public string Active
        {
            get { return (string)this[_propActive]; }
            set { this[_propActive] = value; }
        }

        [ConfigurationPropertyAttribute("confdir")]
        public string ConfigDir
        {
            get { return (string)this[_propConfigDir]; }
            set { this[_propConfigDir] = value; }
        }

        [ConfigurationPropertyAttribute("physicalpath")]
        public string PhysicalPath
        {
            get { return (string)this[_propSitePhysicalPath]; }
            set { this[_propSitePhysicalPath] = value; }
        }

        [ConfigurationPropertyAttribute("publishcatalog")]
        public string PublishCatalog
        {
            get { return (string)this[_propPubCatalog]; }
            set { this[_propPubCatalog] = value; }
        }

        [ConfigurationPropertyAttribute("privatecatalog")]
        public string PrivateCatalog
        {
            get { return (string)this[_propPrivCatalog]; }
            set { this[_propPrivCatalog] = value; }
        }

        [ConfigurationPropertyAttribute("assetloc")]
        public string AssetLocation
        {
            get { return (string)this[_propAssetLoc]; }
            set { this[_propAssetLoc] = value; }
        }

        [ConfigurationPropertyAttribute("privateassetloc")]
        public string PrivateAssetLocation
        {
            get { return (string)this[_propPrivateAssetLoc]; }
            set { this[_propPrivateAssetLoc] = value; }
        }

        [ConfigurationPropertyAttribute("uploadedfilesloc")]
        public string UploadedFilesLoc
        {
            get { return (string)this[_propUploadedFilesLoc]; }
            set { this[_propUploadedFilesLoc] = value; }
        }

        [ConfigurationPropertyAttribute("smtpserver")]
        public string SMTPServer
        {
            get { return (string)this[_propSMTPServer]; }
            set { this[_propSMTPServer] = value; }
        }

        [ConfigurationPropertyAttribute("smtpport")]
        public int SMTPPort
        {
            // Unboxes to int, matching the int type given to smtpport in the constructor.
            get { return (int)this[_propSMTPPort]; }
            set { this[_propSMTPPort] = value; }
        }

        [ConfigurationPropertyAttribute("smtpusername")]
        public string SMTPUsername
        {
            get { return (string)this[_propSMTPUsername]; }
            set { this[_propSMTPUsername] = value; }
        }

        [ConfigurationPropertyAttribute("smtppassword")]
        public string SMTPPassword
        {
            get { return (string)this[_propSMTPPassword]; }
            set { this[_propSMTPPassword] = value; }
        }

        [ConfigurationPropertyAttribute("webconfigsitepath")]
        public string WebConfigSitePath
        {
            get { return (string)this[_propWebConfigSitePath]; }
            set { this[_propWebConfigSitePath] = value; }
        }




        #endregion


        /// <summary>
        /// Ability to retrieve parameters as a name value collection
        /// </summary>
        public NameValueCollection Parameters
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the collection
                // exists. The inner test stops two threads that both saw null from each building
                // it.
                if (_propertyNames == null)
                {
                    lock (this)
                    {
                        if (_propertyNames == null)
                        {
                            // The InvariantCulture comparer is case-sensitive, so keys that differ
                            // only in case, such as "Color" and "color", are separate entries.
                            _propertyNames = new NameValueCollection(StringComparer.InvariantCulture);

                            foreach (ConfigurationProperty simpleProperty in _properties)
                            {
                                // Only properties outside the fixed attribute list are copied. As
                                // a result, the collection holds just the custom attributes that
                                // were added from unrecognized input.
                                if (simpleProperty.Name != "name" &&
                                    simpleProperty.Name != "connectionstring" &&
                                    simpleProperty.Name != "type" &&
                                    simpleProperty.Name != "sitepath" &&
                                    simpleProperty.Name != "settings" &&
                                    simpleProperty.Name != "active" &&
                                    simpleProperty.Name != "confdir" &&
                                    simpleProperty.Name != "physicalpath" &&
                                    simpleProperty.Name != "publishcatalog" &&
                                    simpleProperty.Name != "privatecatalog" &&
                                    simpleProperty.Name != "customdirs" &&
                                    simpleProperty.Name != "customdirsexpa" &&
                                    simpleProperty.Name != "excludeexts" &&
                                    simpleProperty.Name != "assetloc" &&
                                    simpleProperty.Name != "privateassetloc" &&
                                    simpleProperty.Name != "uploadedfilesloc" &&
                                    simpleProperty.Name != "smtpserver" &&
                                    simpleProperty.Name != "smtpport" &&
                                    simpleProperty.Name != "smtpusername" &&
                                    simpleProperty.Name != "smtppassword" &&
                                    simpleProperty.Name != "webconfigsitepath" )
                                {
                                    // The snapshot is taken only once. Properties added to
                                    // _properties later reach Parameters only through explicit
                                    // writes, as OnDeserializeUnrecognizedAttribute makes.
                                    _propertyNames.Add(simpleProperty.Name, (string)this[simpleProperty]);
                                }
                            }
                        }
                    }
                }
                return _propertyNames;
            }
        }

        /// <summary>
        /// Strongly typed collection of custom settings
        /// </summary>
        protected override ConfigurationPropertyCollection Properties
        {
            get
            {
                // Synchronizes first, so that any change made through Parameters is already in the
                // collection the framework reads when it serializes.
                UpdatePropertyCollection();
                return _properties;
            }
        }

        // helper to get property from collection

        private string GetProperty(string name)
        {
            // Returns the stored string for a property in the collection, or null when the name is
            // unknown. UpdatePropertyCollection uses it to compare current values.
            if (_properties.Contains(name))
            {
                ConfigurationProperty property = _properties[name];

                if (property != null)
                    return (string)this[property];
            }

            return null;
        }

        // helper to set value in property collection, creates new property if does not exist

        private bool SetProperty(string name, string value)
        {
            // Reuses an existing property, or registers a new string property with no default, and
            // then writes the value. The result is true after the write.
            ConfigurationProperty property = null;

            if (_properties.Contains(name))
            {
                property = _properties[name];
            }
            else
            {
                property = new ConfigurationProperty(name,
                    typeof(string), null);
                _properties.Add(property);
            }

            if (property != null)
            {
                this[property] = value;
                return true;
            }
            else
            {
                return false;
            }
        }

        // make sure we serialize _properties

        protected override bool IsModified()
        {
            // Synchronization runs first. If it changed anything, the element reports itself
            // modified without consulting the base class; otherwise the base class decides.
            return UpdatePropertyCollection() || base.IsModified();
        }

        // ensure unrecognized attributes put into _properties

        protected override bool OnDeserializeUnrecognizedAttribute(string name, string value)
        {
            // The unknown attribute becomes a string property whose default is the value read, and
            // that value is stored on the element. Returning true tells ConfigurationElement the
            // attribute was handled, so no error is raised for it.
            ConfigurationProperty property = new ConfigurationProperty(name,
                typeof(string), value);
            _properties.Add(property);
            this[property] = value;

            // Reading Parameters here may build the collection, and a freshly built collection
            // already contains this property from _properties. The indexer write then sets the
            // same value, so the pair is present either way.
            Parameters[name] = value;

            return true;
        }

        internal bool UpdatePropertyCollection()
        {
            bool isDirty = false;

            // Names are gathered first and removed after the loop, because removing items from
            // _properties while enumerating it would invalidate the enumerator.
            ArrayList removeList = null;

            // first collect any custom properties that are no longer named
            if (_propertyNames != null)
            {
                foreach (ConfigurationProperty property in _properties)
                {
                    // A custom property is dropped when Parameters no longer holds a value for it;
                    // Get returns null both for a missing key and for a key whose value is null.
                    // Example: with custom properties color and size in the collection and
                    // Parameters holding only color, size is removed and isDirty becomes true.
                    if (property.Name != "name" &&
                        property.Name != "connectionstring" &&
                        property.Name != "type" &&
                        property.Name != "sitepath" &&
                        property.Name != "active" &&
                        property.Name != "confdir" &&
                        property.Name != "physicalpath" &&
                        property.Name != "publishcatalog" &&
                        property.Name != "privatecatalog" &&
                        property.Name != "customdirs" &&
                        property.Name != "customdirsexpa" &&
                        property.Name != "excludeexts" &&
                        property.Name != "assetloc" &&
                        property.Name != "privateassetloc" &&
                        property.Name != "uploadedfilesloc" &&
                        property.Name != "smtpserver" &&
                        property.Name != "smtpport" &&
                        property.Name != "smtpusername" &&
                        property.Name != "smtppassword" &&
                        property.Name != "webconfigsitepath" &&
                        _propertyNames.Get(property.Name) == null)
                    {
                        if (removeList == null)
                            removeList = new ArrayList();
                        removeList.Add(property.Name);
                        isDirty = true;
                    }
                }

                // remove properties out of the loop
                if (removeList != null)
                {
                    foreach (string name in removeList)
                    {
                        _properties.Remove(name);
                    }
                }

                // now make sure we have all of the attributes set

                foreach (string name in _propertyNames)
                {
                    // Continuing the example: if Parameters holds color=red while the property
                    // stores blue, SetProperty writes red and isDirty is set. If both hold red,
                    // nothing is written.
                    string value = _propertyNames[name];
                    string currentValue = GetProperty(name);

                    // A name not yet among the properties is added; a known one is written only
                    // when its value differs.
                    if (!_properties.Contains(name) || value != currentValue)
                    {
                        SetProperty(name, value);
                        isDirty = true;
                    }
                }
            }

            // True when any property was removed, added or changed; IsModified relies on this so
            // that synchronized edits are treated as modifications and saved.
            return isDirty;
        }
    }


}
