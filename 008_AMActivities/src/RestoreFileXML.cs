/*
 * Holds one restore instruction: the path of a saved file and the folder it goes back to, read
 * from a RestoreFile element. XmlSerializer fills it through ReadXml, and RestoreFiles reads the
 * two properties to move the file.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using CSI.Core;

namespace AM.Activities
{
    [XmlRoot(ElementName="RestoreFile")]
    public class RestoreFileXML  : IXmlSerializable
    {
        private string _filePath;
        private string _RestoreFolder;

        public string FilePath
        {
            get
            {
                return _filePath;
            }
            set
            {
                _filePath = value;
            }
        }

        public string RestoreFolder
        {
            get
            {
                return _RestoreFolder;
            }
            set
            {
                _RestoreFolder = value;
            }
        }
       

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void ReadXml(XmlReader reader)
        {
            // Any element other than RestoreFile throws InvalidOperationException, which
            // InitializeRestoreFileXML turns into a null result.
            if (!XmlUtil.IsStartElement(reader, "RestoreFile"))
            {
                throw new InvalidOperationException(string.Format("Unable to deserialize object from Xml: current element is not <{0}>. The current element is <{1}>", "RestoreFile", reader.Name));
            }

            // FilePath names the saved copy to restore. RestoreFolder is where a file with the
            // same name is written.
            _filePath = XmlUtil.GetXmlPropertyAttributeValue(reader, "FilePath");
            _RestoreFolder = XmlUtil.GetXmlPropertyAttributeValue(reader, "RestoreFolder");
        }

        public void WriteXml(XmlWriter writer)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion
    }
}
