// Stand-in for the CMS search module's configuration section "webSearch": the default provider
// and the providers, whose parameters name the search catalogs.
using System.Configuration;

namespace Jallavik.Cms.WebSearch
{
    public class Configuration : ConfigurationSection
    {
        [ConfigurationProperty("defaultProvider")]
        public string DefaultProvider
        {
            get { return (string)this["defaultProvider"]; }
        }

        [ConfigurationProperty("providers")]
        public ProviderSettingsCollection Providers
        {
            get { return (ProviderSettingsCollection)this["providers"]; }
        }
    }
}
