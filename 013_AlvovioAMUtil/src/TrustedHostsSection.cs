using System.Configuration;

namespace Alvovio.AM.Util
{
    /// <summary>
    /// The web portal's trusted hosts, kept in its web.config:
    /// &lt;trustedHosts&gt;&lt;hosts&gt;&lt;add name=".." fqdn=".."&gt;&lt;aliases&gt;&lt;add value=".."/&gt;&lt;/aliases&gt;&lt;/add&gt;&lt;/hosts&gt;&lt;/trustedHosts&gt;,
    /// declared as a section of type "Alvovio.AM.Util.TrustedHostsSection, Alvovio.AM.Util".
    /// </summary>
    public class TrustedHostsSection : ConfigurationSection
    {
        [ConfigurationProperty("hosts")]
        public ConfigurationElementCollection<HostElement> Hosts
        {
            get { return (ConfigurationElementCollection<HostElement>)this["hosts"]; }
        }
    }

    /// <summary>One trusted host, known by its fully qualified name.</summary>
    public class HostElement : ConfigurationElement, IKeyedElement
    {
        [ConfigurationProperty("name")]
        public string Name
        {
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }

        [ConfigurationProperty("fqdn", IsRequired = true, IsKey = true)]
        public string FQDN
        {
            get { return (string)this["fqdn"]; }
            set { this["fqdn"] = value; }
        }

        /// <summary>The host's other names (host headers).</summary>
        [ConfigurationProperty("aliases")]
        public ConfigurationElementCollection<AliasElement> Aliases
        {
            get { return (ConfigurationElementCollection<AliasElement>)this["aliases"]; }
            set { this["aliases"] = value; }
        }

        object IKeyedElement.Key
        {
            get { return FQDN; }
        }
    }

    public class AliasElement : ConfigurationElement, IKeyedElement
    {
        [ConfigurationProperty("value", IsRequired = true, IsKey = true)]
        public string Value
        {
            get { return (string)this["value"]; }
            set { this["value"] = value; }
        }

        object IKeyedElement.Key
        {
            get { return Value; }
        }
    }

    /// <summary>An element of a ConfigurationElementCollection, told apart by its key.</summary>
    public interface IKeyedElement
    {
        object Key { get; }
    }

    /// <summary>A configuration collection of one element type, written as add elements.</summary>
    public class ConfigurationElementCollection<T> : ConfigurationElementCollection where T : ConfigurationElement, IKeyedElement, new()
    {
        public void Add(T element)
        {
            BaseAdd(element);
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new T();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((T)element).Key;
        }
    }
}
