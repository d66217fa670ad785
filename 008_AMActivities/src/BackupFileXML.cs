/*
 * Reads a BackupFile XML element into two string properties, FilePath and BackupFolder, through
 * the IXmlSerializable hooks that XmlSerializer calls; both values come from attributes of that
 * one element, while GetSchema and WriteXml throw instead of producing anything.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using CSI.Core;
using AM.Utilities;

namespace AM.Activities
{
    #region To handle serialization of backup file XML
    [XmlRoot(ElementName = "BackupFile")]
    public class BackupFileXML : IXmlSerializable
    {
        /// <summary>
        /// Backing fields filled either by the property setters or by ReadXml.
        /// </summary>
        private string _filePath;
        private string _backupFolder;

        #region Property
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

        public string BackupFolder
        {
            get
            {
                return _backupFolder;
            }
            set
            {
                _backupFolder = value;
            }
        }
        #endregion

        //The following three methods are additional functions that
        //are required to work with XmlSerializer.
        //must be public even though we don't actually use them

        #region IXmlSerialization Members

        public XmlSchema GetSchema()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Rejects input unless the reader is on a BackupFile start element, and puts the name of
        /// the element it actually found into the error; only after that check are the two
        /// attribute values read into the backing fields.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (!XmlUtil.IsStartElement(reader, "BackupFile"))
            {
                throw new InvalidOperationException(string.Format("Unable to deserialize object from Xml: current element is not <{0}>. The current element is <{1}>",
                "BackupFile", reader.Name));
            }
            _filePath = (string)XmlUtil.GetXmlPropertyAttributeValue(reader, "FilePath");
            _backupFolder = (string)XmlUtil.GetXmlPropertyAttributeValue(reader, "BackupFolder");
        }

        public void WriteXml(XmlWriter writer)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion
    }
    #endregion
}
