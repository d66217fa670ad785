/*
 * Holds one backup instruction: the path of a file to copy and the folder to copy it into, read
 * from a BackupFile XML element. XmlSerializer builds the object through the IXmlSerializable
 * hook, so ReadXml alone fills both fields. BackupFiles then reads the two properties to do the
 * copy.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using CSI.Core;

namespace AM.Activities
{
    [XmlRoot(ElementName="BackupFile")]
    public class BackupFileXML  : IXmlSerializable
    {
        private string _filePath;
        private string _backupFolder;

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
       

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void ReadXml(XmlReader reader)
        {
            // Any element other than BackupFile throws InvalidOperationException. That exception
            // reaches InitializeBackupFileXML through Deserialize, which turns it into a null
            // result.
            if (!XmlUtil.IsStartElement(reader, "BackupFile"))
            {
                throw new InvalidOperationException(string.Format("Unable to deserialize object from Xml: current element is not <{0}>. The current element is <{1}>", "BackupFile", reader.Name));
            }

           
            // Each value is looked up by XmlUtil under the name FilePath or BackupFolder and
            // stored as-is. BackupFiles passes them unchecked to File.Exists, Directory and
            // Path.Combine.
            _filePath = XmlUtil.GetXmlPropertyAttributeValue(reader, "FilePath");
            _backupFolder = XmlUtil.GetXmlPropertyAttributeValue(reader, "BackupFolder");
            
        }

        public void WriteXml(XmlWriter writer)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion
    }
}
