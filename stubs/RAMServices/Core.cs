// Stand-in for the RAM server's core framework (namespaces Core...): the caller's level, the
// questionnaire properties and the property collections written into an invitation. The RAM
// server is not in this repository; only the members the integration services call are here.
using System.Collections.Generic;
using System.Security.Principal;
using System.Xml;
using Core.FrameWork.Objects.Properties;
using RAMServices.Definitions;

namespace Core
{
    /// <summary>
    /// A caller's level in RAM: administrators and power users are the members of the Windows
    /// groups RAM_Administrators and RAM_PowerUsers; any other known caller is an end user.
    /// </summary>
    public class InternalToken
    {
        private readonly WindowsIdentity _identity;

        public InternalToken(WindowsIdentity identity)
        {
            _identity = identity;
        }

        public UserPermissions GetCurrentUsersLevel()
        {
            if (_identity == null)
                return UserPermissions.NonExist;
            var principal = new WindowsPrincipal(_identity);
            if (principal.IsInRole("RAM_Administrators"))
                return UserPermissions.Admin;
            if (principal.IsInRole("RAM_PowerUsers"))
                return UserPermissions.PowerUser;
            return UserPermissions.End;
        }
    }
}

namespace Core.FrameWork.Objects.Properties
{
    public class PropertyString
    {
        public PropertyString(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public string StringValue { get; set; }
        public bool IsAsset { get; set; }
        public bool Hidden { get; set; }
        public bool ReadOnly { get; set; }
    }

    /// <summary>
    /// A named set of properties, written as
    /// &lt;Properties Name=".."&gt;&lt;Property Name=".." Value=".." Hidden=".." ReadOnly=".." IsAsset=".."/&gt;&lt;/Properties&gt;.
    /// </summary>
    public class PropertyStringCollection : List<PropertyString>
    {
        public PropertyStringCollection(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public void Add(string key, string value)
        {
            Add(new PropertyString(key) { StringValue = value });
        }

        /// <summary>The collection as an element of the document; the three flags of the server's writer don't change this form.</summary>
        public XmlElement ToXML(XmlDocument document, bool includeValues, bool includeTypes, bool includeDescriptions)
        {
            XmlElement properties = document.CreateElement("Properties");
            properties.SetAttribute("Name", Name);
            foreach (PropertyString property in this)
            {
                XmlElement element = (XmlElement)properties.AppendChild(document.CreateElement("Property"));
                element.SetAttribute("Name", property.Name);
                element.SetAttribute("Value", property.StringValue ?? string.Empty);
                element.SetAttribute("Hidden", property.Hidden.ToString());
                element.SetAttribute("ReadOnly", property.ReadOnly.ToString());
                element.SetAttribute("IsAsset", property.IsAsset.ToString());
            }
            return properties;
        }
    }
}

namespace Core.AssessmentObjects.CombinedObjects
{
    /// <summary>A questionnaire's properties, read from the Property elements of its XML.</summary>
    public class AssessmentModule
    {
        public Dictionary<string, PropertyString> Properties { get; private set; }

        public AssessmentModule()
        {
            Properties = new Dictionary<string, PropertyString>();
        }

        public void LoadQuestionnaireString(string questionnaireXml)
        {
            var document = new XmlDocument { XmlResolver = null };
            document.LoadXml(questionnaireXml);
            foreach (XmlElement element in document.GetElementsByTagName("Property"))
                Properties[element.GetAttribute("Name")] = new PropertyString(element.GetAttribute("Name")) { StringValue = element.GetAttribute("Value") };
        }
    }
}
