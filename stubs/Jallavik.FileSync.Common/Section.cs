// Stand-in for the Jallavik Windows Service's configuration section "jallavik.serviceModel":
// the public certificates it trusts, its services and its end points, with the members the
// SecurityConfigurator calls.
using System.Configuration;

namespace Jallavik.FileSync.Common.Sync
{
    public class Section : ConfigurationSection
    {
        /// <summary>
        /// The section is always written whole. (Mono writes only the changed elements of a
        /// section saved in Modified mode, and would drop the others from the file.)
        /// </summary>
        protected override string SerializeSection(ConfigurationElement parentElement, string name, ConfigurationSaveMode saveMode)
        {
            return base.SerializeSection(parentElement, name, ConfigurationSaveMode.Full);
        }

        [ConfigurationProperty("publicCertificates")]
        public PublicCertificateCollection PublicCertificates
        {
            get { return (PublicCertificateCollection)this["publicCertificates"]; }
        }

        [ConfigurationProperty("services")]
        public ServiceCollection Services
        {
            get { return (ServiceCollection)this["services"]; }
        }

        [ConfigurationProperty("endPoints")]
        public EndPointCollection EndPoints
        {
            get { return (EndPointCollection)this["endPoints"]; }
        }
    }

    public class PublicCertificateElement : ConfigurationElement
    {
        [ConfigurationProperty("key", IsKey = true, IsRequired = true)]
        public string Key
        {
            get { return (string)this["key"]; }
            set { this["key"] = value; }
        }

        [ConfigurationProperty("encodedValue", DefaultValue = "")]
        public string EncodedValue
        {
            get { return (string)this["encodedValue"]; }
            set { this["encodedValue"] = value; }
        }
    }

    public class ServiceElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsKey = true, IsRequired = true)]
        public string Name
        {
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }

        /// <summary>Comma list of the client .cer files the service accepts.</summary>
        [ConfigurationProperty("clientCertificates", DefaultValue = "")]
        public string ClientCertificates
        {
            get { return (string)this["clientCertificates"]; }
            set { this["clientCertificates"] = value; }
        }

        [ConfigurationProperty("serverCertificate", DefaultValue = "")]
        public string ServerCertificate
        {
            get { return (string)this["serverCertificate"]; }
            set { this["serverCertificate"] = value; }
        }
    }

    public class EndPointElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsKey = true, IsRequired = true)]
        public string Name
        {
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }

        /// <summary>Comma list of the client .pfx files the end point presents.</summary>
        [ConfigurationProperty("clientCertificate", DefaultValue = "")]
        public string ClientCertificate
        {
            get { return (string)this["clientCertificate"]; }
            set { this["clientCertificate"] = value; }
        }
    }

    [ConfigurationCollection(typeof(PublicCertificateElement))]
    public class PublicCertificateCollection : ConfigurationElementCollection
    {
        public void AddNewKey(int index, PublicCertificateElement element)
        {
            BaseAdd(index, element);
        }

        public void RemoveKey(string key)
        {
            BaseRemove(key);
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new PublicCertificateElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((PublicCertificateElement)element).Key;
        }
    }

    [ConfigurationCollection(typeof(ServiceElement))]
    public class ServiceCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new ServiceElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ServiceElement)element).Name;
        }
    }

    [ConfigurationCollection(typeof(EndPointElement))]
    public class EndPointCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new EndPointElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((EndPointElement)element).Name;
        }
    }
}
