/*
 * Holds one script entry, a file path and a connection string, read from a <SQLScript> element's
 * Script and ConnectionString attributes through XmlUtil. Only reading is supported: GetSchema and
 * WriteXml throw, so instances can be deserialized but not written back out.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using CSI.Core;

namespace AM.Content.Activities
{
    [XmlRoot(ElementName = "SQLScript")]
    public class SQLScriptXML : IXmlSerializable
    {
        private string _sqlScript;
        public string SQLScript
        {
            get { return _sqlScript; }
            set { _sqlScript = value; }
        }

        private string _connectionstring;
        public string ConnectionString
        {
            get { return _connectionstring; }
            set { _connectionstring = value; }
        }

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void ReadXml(XmlReader reader)
        {
            // Rejects any other root element; XmlSerializer passes the exception on, and
            // InitializeSQLScriptXML turns it into a null entry.
            if(!XmlUtil.IsStartElement(reader, "SQLScript"))
            {
                throw new InvalidOperationException(String.Format("Unable to deserialize object from Xml: current element is not <{0}>. The current element is <{1}>", "SQLScript", reader.Name));
            }

            _sqlScript = XmlUtil.GetXmlPropertyAttributeValue(reader, "Script");
            _connectionstring = XmlUtil.GetXmlPropertyAttributeValue(reader, "ConnectionString");
        }

        public void WriteXml(XmlWriter writer)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion
    }
}
