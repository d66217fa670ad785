/*
 * Deserializes one Content XML element into a file value and a connection string through the
 * IXmlSerializable hook that XmlSerializer calls. ReadXml first checks that the reader is on a
 * Content element and then reads the File and ConnectionString values into the fields behind
 * XmlFile and ConnectionString.
 */
using System;
using CSI.Core;
using CSI.Core.Activities;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using AM.Utilities;

namespace AM.Activities
{
    [XmlRoot(ElementName = AMConstants.Elem_Content)]
    public class ImportContentXML : IXmlSerializable
    {
        private string _xmlfile;
        private string _connectionstring;

        public string XmlFile
        {
            get { return _xmlfile; }
            set { _xmlfile = value; }
        }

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
            // A reader on any other element throws, naming the expected and the actual element,
            // before either field is changed, so earlier values stay in place.
            if (!XmlUtil.IsStartElement(reader, AMConstants.Elem_Content))
            {
                throw new InvalidOperationException(
                    string.Format("Unable to deserialize object from Xml: current element is not <{0}>. " +
                                  "The current element is <{1}>", AMConstants.Elem_Content, reader.Name));
            }

            _xmlfile = XmlUtil.GetXmlPropertyAttributeValue(reader, AMConstants.Elem_Xml);

            _connectionstring = XmlUtil.GetXmlPropertyAttributeValue(reader, AMConstants.Elem_ContentConnectionString);

        }

        public void WriteXml(XmlWriter writer)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion
    }
}
