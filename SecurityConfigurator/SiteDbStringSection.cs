/*
 * Configuration section with one child, "siteDbStrings", holding a SiteDbSettingsCollection. Reads
 * and writes go through the base class indexer, keyed by the static property that the static
 * constructor registers.
 */
using System.Configuration;

namespace SecurityConfigurator
{
    /// <summary>
    /// Site db string section
    /// </summary>
    public sealed class SiteDbStringSection : ConfigurationSection
    {
        // Private declarations

        private static readonly ConfigurationProperty _propSiteDbStrings = new ConfigurationProperty("siteDbStrings", typeof(SiteDbSettingsCollection), null, ConfigurationPropertyOptions.None);
        private static ConfigurationPropertyCollection _properties = new ConfigurationPropertyCollection();

        static SiteDbStringSection()
        {
            _properties.Add(_propSiteDbStrings);
        }

        /// <summary>
        /// Site db strings property
        /// </summary>
        [ConfigurationPropertyAttribute("siteDbStrings")]
        public SiteDbSettingsCollection SiteDbStrings
        {
            get
            {
                // The base indexer returns an Object, so it is cast to the collection type
                // declared for the property.
                return (SiteDbSettingsCollection)this[_propSiteDbStrings];
            }
            set
            {
                // Assigning replaces the whole collection value stored for this property.
                this[_propSiteDbStrings] = value;
            }
        }


    }
}
