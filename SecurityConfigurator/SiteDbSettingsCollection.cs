/*
 * Stores SiteDbSettings elements as a System.Configuration element collection. Each element is
 * keyed by its Name, or by its SitePath when Name is empty. Add, Remove and the indexer all go
 * through the base collection's stored elements, so Remove and duplicate checks use that same key.
 */
using System;
using System.Configuration;

namespace SecurityConfigurator
{
    /// <summary>
    /// Site db settings collection
    /// </summary>
    [ConfigurationCollection(typeof(SiteDbSettings))]
    public sealed class SiteDbSettingsCollection : ConfigurationElementCollection
    {
        // Private declarations

        private static readonly ConfigurationProperty _propSiteDbSettings = new ConfigurationProperty(null, typeof(SiteDbSettingsCollection), null, ConfigurationPropertyOptions.IsDefaultCollection);
        private static ConfigurationPropertyCollection _properties = new ConfigurationPropertyCollection();

        static SiteDbSettingsCollection()
        {
            // The static constructor puts the single property into the static collection once,
            // before any instance exists.
            _properties.Add(_propSiteDbSettings);
        }

        /// <summary>
        /// Indexer
        /// </summary>
        /// <param name="index">Index</param>
        /// <returns></returns>
        public SiteDbSettings this[int index]
        {
            get
            {
                return (SiteDbSettings)BaseGet(index);
            }
            set
            {
                // Removing first makes the set replace the element at that slot; otherwise the
                // insert would push the old element to index + 1.
                if (BaseGet(index) != null)
                    BaseRemoveAt(index);
                BaseAdd(index, value);
            }
        }

        // Public functions

        /// <summary>
        /// Add new site db object
        /// </summary>
        /// <param name="siteDb">Site db object</param>
        public void Add(SiteDbSettings siteDb)
        {
            // A null element is ignored without error, and a non-null one has
            // UpdatePropertyCollection run before it is stored.
            if (siteDb != null)
            {
                siteDb.UpdatePropertyCollection();
                BaseAdd(siteDb);
            }
        }

        /// <summary>
        /// Clear all items
        /// </summary>
        public void Clear()
        {
            BaseClear();
        }

        /// <summary>
        /// Remove item by name
        /// </summary>
        /// <param name="name">Name key</param>
        public void Remove(String name)
        {
            // Pass the same key GetElementKey produced: Name, or SitePath for an element with no
            // name.
            BaseRemove(name);
        }


        // Protected functions

        protected override ConfigurationElement CreateNewElement()
        {
            // The configuration system calls this to build an empty element for each entry it
            // reads.
            return new SiteDbSettings();
        }

        protected override Object GetElementKey(ConfigurationElement element)
        {
            String elementName = ((SiteDbSettings)element).Name;
            // Example: Name "" and SitePath "/site1" give the key "/site1", so an unnamed element
            // can clash with another whose Name or SitePath is the same.
            if (String.IsNullOrEmpty(elementName))
            {
                elementName = ((SiteDbSettings)element).SitePath;
            }
            return elementName;
        }


    }
}
