/*
 * Static utilities that match GUID text, build a flat list of ID elements wrapped in an IDs
 * element, round-trip objects through XmlSerializer as strings, and read the first XPath match
 * from an XML string. The only shared state is the compiled regex.
 */
namespace Alvovio.AM.Business.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.IO;
    using System.Text.RegularExpressions;
    using System.Xml;
    using System.Xml.Serialization;

    public class Helper
    {
        /// <summary>
        /// Accepts hyphen-separated hex groups of 8-4-4-4-12 digits in either case, with optional
        /// surrounding braces.
        /// </summary>
        private static readonly Regex isGuid =
           new Regex(@"^(\{){0,1}[0-9a-fA-F]{8}\-[0-9a-fA-F]{4}\-[0-9a-fA-F]{4}\-[0-9a-fA-F]{4}\-[0-9a-fA-F]{12}(\}){0,1}$", RegexOptions.Compiled);

        public static Regex IsGuid
        {
            get { return Helper.isGuid; }
        }

        /// <summary>
        /// An empty list returns an empty string rather than an empty IDs element. The ids are
        /// concatenated as given.
        /// </summary>
        public static string GenerateXMLOfIDList(List<string> Idlist)
        {
            string ids = string.Empty;

            foreach (string id in Idlist)
            {
                ids += "<ID>" + id + "</ID>";
            }

            if (!string.IsNullOrEmpty(ids))
            {
                ids = "<IDs>" + ids + "</IDs>";
            }

            return ids;
        }

        public static string GenerateXMLOfIDList(List<Guid> Idlist)
        {
            string ids = string.Empty;

            foreach (Guid id in Idlist)
            {
                // Guid.ToString() gives the hyphenated form without braces.
                ids += "<ID>" + id.ToString() + "</ID>";
            }

            if (!string.IsNullOrEmpty(ids))
            {
                ids = "<IDs>" + ids + "</IDs>";
            }

            return ids;
        }
        /// <summary>
        /// Serializes a given object into an XML
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public static string SerializeToXML<T>(T info)
        {
                string xmlgenerated = "";
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                // StringWriter reports UTF-16 encoding, so the XML declaration written here names
                // utf-16.
                using (StringWriter writer = new StringWriter())
                {
                    serializer.Serialize(writer, info);
                    xmlgenerated = writer.ToString();
                }

            return xmlgenerated;
        }

        /// <summary>
        /// Throws ArgumentNullException on a null xml string; the text is read as characters
        /// when it is deserialized.
        /// </summary>
        public static T DeserializeFromXML<T>(string xml)
        {
            T info;
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringReader stream = new StringReader(xml))
            {
                info = (T)serializer.Deserialize(stream);
            }

            return info;
        }

        public static string GetValueOfNodeFromXMLForXPATH(string xml, string xpath)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while loading.
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            // Only the first match's InnerText is returned, and no match gives an empty string.
            // Malformed XML or an invalid XPath expression throws.
            XmlNodeList nodes = doc.SelectNodes(xpath);
            if (nodes.Count > 0)
            {
                return nodes[0].InnerText;
            }
            return string.Empty;
        }
    }
}
