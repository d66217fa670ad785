using System;
using System.Xml;

namespace updateconfig
{
    /// <summary>
    /// Wraps one XML configuration file loaded once at construction. Every public edit saves the
    /// whole document back to the same path straight away, so a sequence of calls gives a sequence
    /// of writes to that file.
    /// </summary>
    class ConfigFileManager
    {
        private XmlDocument configFileDoc;
        private string configFileName = string.Empty;

        /// <summary>
        /// This function will construct an object for this class and loads the configuration file
        /// </summary>
        /// <param name="fileName">Full Path for a valid .NET .config file</param>
        public ConfigFileManager(string fileName)
        {
            // The path is kept so each edit saves back to the file it was loaded from.
            configFileName = fileName;

            //Create a new XmlDocument object.
            configFileDoc = new XmlDocument();

            //Load the Xml file
            configFileDoc.Load(fileName);
        }

        /// <summary>
        /// The comment is appended as the last child of the node, after anything already inside it.
        /// </summary>
        public void AddComment(string xPath, string comment)
        {
            //Get the node specified by xpath
            XmlNode node = GetNode(xPath);

            //Create the comment
            XmlComment newNode = configFileDoc.CreateComment(comment);

            //Appen the comment to the Node
            node.AppendChild(newNode);

            //Save
            configFileDoc.Save(configFileName);
        }

        /// <summary>
        /// This function will add a new element with the name "elementName" provided.
        /// The new element will be added in the node found from the 'xPath' function parameter.
        /// 
        /// </summary>
        /// <example>
        /// configIni.AddElement("configuration/appSettings", "add");
        /// 
        /// This will create the element:
        /// <add />
        /// </example>
        /// <param name="xPath">Path to the parent node</param>
        /// <param name="elementName">Name of the element to add</param>
        public void AddElement(string xPath, string elementName)
        {
            //Get the node specified by xpath
            XmlNode node = GetNode(xPath);

            //Create the new element
            XmlNode newElement = configFileDoc.CreateNode(XmlNodeType.Element, elementName, "");

            //Appen the new Element to the node
            node.AppendChild(newElement);

            //Save the new file
            configFileDoc.Save(configFileName);
        }

        /// <summary>
        ///  This function will add a new element with the name "elementName" provided.
        ///  The new element will be added in the node found from the 'xPath' function parameter.
        ///  
        /// </summary>
        /// <example>
        /// configIni.AddElement("configuration/appSettings", "add", "key", "MyKey");
        /// 
        /// This will create the element:
        /// <add key="MyKey"/>
        /// </example>
        /// <param name="xPath">Path to the parent node</param>
        /// <param name="elementName">Name of the element to add</param>
        public void AddElement(string xPath, string elementName, string attributeName, string attributeValue)
        {
            //Get the node specified by xpath
            XmlNode node = GetNode(xPath);

            //Create the new element
            XmlNode newElement = configFileDoc.CreateNode(XmlNodeType.Element, elementName, "");

            //Create the new attribute
            XmlAttribute a = configFileDoc.CreateAttribute(attributeName);
            // Only one attribute is set; the element is created with no namespace, so it stays in
            // the empty namespace even when the file declares a default one.
            a.Value = attributeValue;

            //Append the attribute to the new element
            newElement.Attributes.Append(a);

            //Appen the new Element to the node
            node.AppendChild(newElement);

            //Save the new file
            configFileDoc.Save(configFileName);

        }

        /// <summary>
        /// An existing attribute with the same name keeps its value; this only adds, and the file
        /// is saved even when nothing changed.
        /// </summary>
        public void AddAttribute(string xpath, string attributeName, string attributeValue)
        {
            //Get the node specified by xpath
            XmlNode node = GetNode(xpath);

            //If the node already does not contain the attribute being added - add it
            if (node.Attributes[attributeName] == null)
            {
                XmlAttribute a = configFileDoc.CreateAttribute(attributeName);
                a.Value = attributeValue;
                node.Attributes.Append(a);
            }

            configFileDoc.Save(configFileName);
        }

        /// <summary>
        /// A missing attribute is not created, so a key absent from the file is left absent. The
        /// file is saved either way.
        /// </summary>
        public void UpdateAttribute(string xpath, string attributeName, string attributeValue)
        {
            //Get the node specified by xpath
            XmlNode node = GetNode(xpath);

            //If the node already contains the attribute - update it
            if (node.Attributes[attributeName] != null)
            {
                node.Attributes[attributeName].Value = attributeValue;
            }

            configFileDoc.Save(configFileName);
        }

        /// <summary>
        /// Builds the new value from the given one followed by the old one. Example: new "C:\App\"
        /// with old "Bridge.dll" gives "C:\App\Bridge.dll". Nothing changes when the old value
        /// already contains the match text, which keeps a second run from prefixing again.
        /// </summary>
        public void UpdateAttributeMerge(string xpath, string attributeName, string attributeValue, string exisitngValueToMatch)
        {
            //Get the node specified by xpath
            XmlNode node = GetNode(xpath);

            //If the node contains the attribute and its value lacks the match - prepend the new value
            if (node.Attributes[attributeName] != null)
            {
                if (!node.Attributes[attributeName].Value.Contains(exisitngValueToMatch))
                {
                    // An empty old value leaves only the new value, with nothing after it.
                    if (!String.IsNullOrEmpty(node.Attributes[attributeName].Value))
                    {
                        attributeValue += node.Attributes[attributeName].Value;
                    }

                    node.Attributes[attributeName].Value = attributeValue;
                }
            }

            configFileDoc.Save(configFileName);
        }

        public void DeleteAttribute(string xpath, string attributeName)
        {
            //Get the node specified by xpath
            XmlNode node = GetNode(xpath);

            //If the node already contains the attribute being removed - remove it
            if (node.Attributes[attributeName] != null)
            {
                node.Attributes.Remove(node.Attributes[attributeName]);
            }

            configFileDoc.Save(configFileName);
        }

        /// <summary>
        /// Returns null when the path matches nothing, and every caller dereferences the result, so
        /// a missing node ends in a NullReferenceException. The paths carry no namespace prefix, so
        /// they only match files whose elements have no default namespace.
        /// </summary>
        private XmlNode GetNode(string path)
        {
            //Select the specified node
            XmlNode node = configFileDoc.SelectSingleNode(path);

            return node;
        }
    }
}
