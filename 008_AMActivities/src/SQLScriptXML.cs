/*
 * Holds a SQL script and a connection string, filled from a SQLScript XML element by a custom
 * IXmlSerializable reader.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

using CSI.Core;

namespace AM.Activities
{
	/// <summary>
	/// Script XML
	/// </summary>
    [XmlRoot(ElementName="SQLScript")]
    public class SQLScriptXML : IXmlSerializable
    {
        private string _sqlScript;

        private string _connectionstring;

        public string SQLScript { get { return _sqlScript; } set { _sqlScript = value; } }

        public string ConnectionString { get { return _connectionstring; } set { _connectionstring = value; } }

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void ReadXml(XmlReader reader)
        {
            // Reading fails with InvalidOperationException unless the reader is positioned on a
            // SQLScript element. Both values then come from that element's Script and
            // ConnectionString entries through XmlUtil.
            if (!XmlUtil.IsStartElement(reader, "SQLScript"))
            {
                throw new InvalidOperationException(string.Format("Unable to deserialize object from Xml: current element is not <{0}>. The current element is <{1}>", "SQLScript", reader.Name));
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
