// Stand-in for IIS's Microsoft.Web.Administration (IIS is a host that this machine lacks).
// ServerManager keeps IIS's sites, bindings, applications and virtual directories in a file
// shaped like IIS's applicationHost.config:
//   <configuration><system.applicationHost><sites>
//     <site name="Default Web Site" id="1">
//       <application path="/CCSAM_Web"><virtualDirectory path="/" physicalPath="/srv/am"/></application>
//       <bindings><binding protocol="https" bindingInformation="*:443:am.example.test"/></bindings>
//     </site></sites></system.applicationHost></configuration>
// and application pools, and the sections set for a site path in location elements. The file is
// named by the environment variable APPLICATIONHOST_CONFIG (default: applicationHost.config beside
// the program). Only the members this repository calls are here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Microsoft.Web.Administration
{
    public class ServerManager : IDisposable
    {
        public const string ConfigPathVariable = "APPLICATIONHOST_CONFIG";
        private readonly XmlDocument _document = new XmlDocument();
        private readonly string _path;

        public ServerManager()
        {
            _path = Environment.GetEnvironmentVariable(ConfigPathVariable);
            if (string.IsNullOrEmpty(_path))
                _path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "applicationHost.config");
            _document.Load(_path);
        }

        internal XmlElement Section(string name)
        {
            XmlElement host = Child(_document.DocumentElement, "system.applicationHost");
            return Child(host, name);
        }

        internal static XmlElement Child(XmlElement parent, string name)
        {
            XmlElement child = parent[name];
            if (child == null)
                child = (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(name));
            return child;
        }

        public SiteCollection Sites
        {
            get { return new SiteCollection(Section("sites")); }
        }

        public ApplicationPoolCollection ApplicationPools
        {
            get { return new ApplicationPoolCollection(Section("applicationPools")); }
        }

        public Configuration GetApplicationHostConfiguration()
        {
            return new Configuration(_document.DocumentElement);
        }

        /// <summary>Writes the changes back to the file.</summary>
        public void CommitChanges()
        {
            _document.Save(_path);
        }

        /// <summary>
        /// Does nothing in this stub, while the real ServerManager releases the configuration
        /// objects it holds.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>A list of elements of one name under a parent element, looked up by their key attribute.</summary>
    public class ConfigurationElementCollectionBase<T> : IEnumerable<T> where T : ConfigurationElement
    {
        private readonly string _elementName;
        private readonly string _keyName;
        private readonly Func<XmlElement, T> _create;

        internal ConfigurationElementCollectionBase(XmlElement parent, string elementName, string keyName, Func<XmlElement, T> create)
        {
            Parent = parent;
            _elementName = elementName;
            _keyName = keyName;
            _create = create;
        }

        internal XmlElement Parent { get; private set; }

        public T this[string key]
        {
            get { return this.FirstOrDefault(e => string.Equals(e.Element.GetAttribute(_keyName), key, StringComparison.OrdinalIgnoreCase)); }
        }

        protected T AddElement(string key)
        {
            var element = (XmlElement)Parent.AppendChild(Parent.OwnerDocument.CreateElement(_elementName));
            element.SetAttribute(_keyName, key);
            return _create(element);
        }

        public void Remove(T element)
        {
            Parent.RemoveChild(element.Element);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Parent.ChildNodes.OfType<XmlElement>().Where(e => e.Name == _elementName).Select(_create).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>One element of the file; attributes are read and written by name.</summary>
    public class ConfigurationElement
    {
        internal ConfigurationElement(XmlElement element)
        {
            Element = element;
        }

        internal XmlElement Element { get; private set; }

        internal string Get(string name)
        {
            return Element.GetAttribute(name);
        }

        /// <summary>An attribute's value: a number when it is one, 0 when it is not set.</summary>
        public object this[string attributeName]
        {
            // Unlike the real library, which types each attribute by its configuration schema and
            // gives that schema's default when the attribute is unset, this stub returns 0 for any
            // unset or empty attribute, an int for any text that parses as one, and the text
            // otherwise. For example, "true" comes back as a string, not a bool.
            get
            {
                string value = Element.GetAttribute(attributeName);
                int number;
                return value.Length == 0 ? (object)0 : int.TryParse(value, out number) ? (object)number : value;
            }
            set { Element.SetAttribute(attributeName, Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)); }
        }

        public ConfigurationElement GetChildElement(string elementName)
        {
            return new ConfigurationElement(ServerManager.Child(Element, elementName));
        }
    }

    /// <summary>applicationHost.config, where a section for a site path sits in a location element.</summary>
    public class Configuration
    {
        private readonly XmlElement _root;

        internal Configuration(XmlElement root)
        {
            _root = root;
        }

        /// <summary>The section (as "a/b/c") that applies to the path ("site/application").</summary>
        public ConfigurationSection GetSection(string sectionPath, string locationPath)
        {
            XmlElement location = _root.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == "location" && e.GetAttribute("path") == locationPath);
            if (location == null)
            {
                location = (XmlElement)_root.AppendChild(_root.OwnerDocument.CreateElement("location"));
                location.SetAttribute("path", locationPath);
            }
            XmlElement element = location;
            foreach (string part in sectionPath.Split('/'))
                element = ServerManager.Child(element, part);
            return new ConfigurationSection(element);
        }
    }

    public class ConfigurationSection : ConfigurationElement
    {
        internal ConfigurationSection(XmlElement element) : base(element) { }
    }

    public class ApplicationPoolCollection : ConfigurationElementCollectionBase<ApplicationPool>
    {
        internal ApplicationPoolCollection(XmlElement pools) : base(pools, "add", "name", e => new ApplicationPool(e)) { }

        public ApplicationPool Add(string name)
        {
            return AddElement(name);
        }
    }

    public class ApplicationPool : ConfigurationElement
    {
        internal ApplicationPool(XmlElement element) : base(element) { }

        public string Name
        {
            get { return Get("name"); }
        }

        public bool Enable32BitAppOnWin64
        {
            get { return Get("enable32BitAppOnWin64") == "true"; }
            set { Element.SetAttribute("enable32BitAppOnWin64", value ? "true" : "false"); }
        }
    }

    public class SiteCollection : ConfigurationElementCollectionBase<Site>
    {
        internal SiteCollection(XmlElement sites) : base(sites, "site", "name", e => new Site(e)) { }
    }

    public class Site : ConfigurationElement
    {
        internal Site(XmlElement element) : base(element) { }

        public string Name
        {
            get { return Get("name"); }
        }

        public ApplicationCollection Applications
        {
            get { return new ApplicationCollection(Element); }
        }

        public BindingCollection Bindings
        {
            get { return new BindingCollection(ServerManager.Child(Element, "bindings")); }
        }
    }

    public class ApplicationCollection : ConfigurationElementCollectionBase<Application>
    {
        internal ApplicationCollection(XmlElement site) : base(site, "application", "path", e => new Application(e)) { }

        /// <summary>A new application at the path, its root virtual directory at the physical path.</summary>
        public Application Add(string path, string physicalPath)
        {
            Application application = AddElement(path);
            var root = (XmlElement)application.Element.AppendChild(application.Element.OwnerDocument.CreateElement("virtualDirectory"));
            root.SetAttribute("path", "/");
            root.SetAttribute("physicalPath", physicalPath);
            return application;
        }
    }

    public class Application : ConfigurationElement
    {
        internal Application(XmlElement element) : base(element) { }

        public string Path
        {
            get { return Get("path"); }
        }

        public string ApplicationPoolName
        {
            get { return Get("applicationPool"); }
            set { Element.SetAttribute("applicationPool", value); }
        }

        public VirtualDirectoryCollection VirtualDirectories
        {
            get { return new VirtualDirectoryCollection(Element); }
        }
    }

    public class VirtualDirectoryCollection : ConfigurationElementCollectionBase<VirtualDirectory>
    {
        internal VirtualDirectoryCollection(XmlElement application) : base(application, "virtualDirectory", "path", e => new VirtualDirectory(e)) { }
    }

    public class VirtualDirectory : ConfigurationElement
    {
        internal VirtualDirectory(XmlElement element) : base(element) { }

        public string Path
        {
            get { return Get("path"); }
        }
    }

    public class BindingCollection : ConfigurationElementCollectionBase<Binding>
    {
        internal BindingCollection(XmlElement bindings) : base(bindings, "binding", "bindingInformation", e => new Binding(e)) { }
    }

    /// <summary>A site binding; bindingInformation is "address:port:host header".</summary>
    public class Binding : ConfigurationElement
    {
        internal Binding(XmlElement element) : base(element) { }

        public string Protocol
        {
            get { return Get("protocol"); }
        }

        public string BindingInformation
        {
            get { return Get("bindingInformation"); }
        }

        private string[] Parts
        {
            get { return BindingInformation.Split(':'); }
        }

        public string Host
        {
            get { return Parts.Length > 2 ? Parts[2] : string.Empty; }
        }

        public System.Net.IPEndPoint EndPoint
        {
            get
            {
                string address = Parts[0];
                return new System.Net.IPEndPoint(address == "*" || address == "" ? System.Net.IPAddress.Any : System.Net.IPAddress.Parse(address), int.Parse(Parts[1]));
            }
        }
    }
}
