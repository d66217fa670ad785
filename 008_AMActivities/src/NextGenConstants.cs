/*
 * Defines string constants for element and attribute names, plus a type that reads a MapMSIToCAB
 * element into an activity name and a cache directory. XMLMapMSIToCAB uses the element and
 * attribute constants in ReadXml, so changing a constant's value changes the XML it accepts.
 */
using System;
using CSI.Core;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace AM.Activities
{
    /// <summary>
    /// The first three constants are the element and attribute names read by XMLMapMSIToCAB below.
    /// The three feature names are not referenced in this file.
    /// </summary>
    public class NextGenConstants
    {
        public const string Elem_MapMSIToCAB = "MapMSIToCAB";
        public const string Attr_MSIActivityName = "MSIActivityName";
        public const string Attr_CacheDir = "CacheDir";

        public const string ESMPlatformContentFeature = "ESMPlatformContentFeature";
        public const string ESMPlatformContentFeatureForUnix = "ESMPlatformContentFeatureForUnix";
        public const string ESMPlatformContentFeatureForWindows = "ESMPlatformContentFeatureForWindows";
    }

    [XmlRoot(ElementName = "MapMSIToCAB")]
    public class XMLMapMSIToCAB : IXmlSerializable
    {
        private string _MSIActivityName;
        private string _CacheDir;

        public string MSIActivityName
        {
            get
            {
                return _MSIActivityName;
            }
            set
            {
                _MSIActivityName = value;
            }
        }

        public string CacheDir
        {
            get
            {
                return _CacheDir;
            }
            set
            {
                _CacheDir = value;
            }
        }

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        public void ReadXml(XmlReader reader)
        {
            // Throws InvalidOperationException unless the reader is on a MapMSIToCAB element, so
            // XmlSerializer.Deserialize fails for any other root.
            if (!XmlUtil.IsStartElement(reader, NextGenConstants.Elem_MapMSIToCAB))
            {
                throw new InvalidOperationException(string.Format("Unable to deserialize object from Xml: current element is not <{0}>. The current element is <{1}>", "Group", reader.Name));
            }


            // Both values are stored exactly as XmlUtil returns them, with no further checks.
            _MSIActivityName = XmlUtil.GetXmlPropertyAttributeValue(reader, NextGenConstants.Attr_MSIActivityName);
            _CacheDir = XmlUtil.GetXmlPropertyAttributeValue(reader, NextGenConstants.Attr_CacheDir);
        }

        /// <summary>
        /// Writes no content, so serializing this type produces an empty MapMSIToCAB element.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
           
        }

        #endregion
    }
}
