/*
 * Wraps a stream holding an OCIL XML document. Load first validates it against the OCIL 2 schema,
 * rewinds the stream, parses it into an XDocument and records the root's default namespace. Every
 * element lookup afterwards joins that namespace with the local name it is given, so callers pass
 * bare names such as "results". The lookup helpers log a warning instead of throwing when
 * something is missing and return null or an empty sequence, while GetAttributeValue can throw for
 * mandatory attributes. Load or loadXMLQ must run before any lookup, since only they set the
 * document, the namespace and the parent element.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Alvovio.AM.Util;
using System.IO;

namespace Alvovio.AM.Business
{
    public class OCILXMLDocument 
    {
        /// <summary>
        /// Source stream. Load reads it twice, once in the schema validator and once in the parser,
        /// so it must support Seek.
        /// </summary>
        private Stream        m_ocilDocStream;
        private XDocument     m_ocilXmlDocument;
        /// <summary>
        /// Default namespace of the root element, prefixed onto every element name looked up in
        /// this class.
        /// </summary>
        private XNamespace    m_ocilNamespace;
        /// <summary>
        /// Cache for GetResultsElement, filled on its first call.
        /// </summary>
        private XElement	  m_resultsElement;      
        /// <summary>
        /// Base element for the single-argument GetElement; Load and loadXMLQ set it to the
        /// document root.
        /// </summary>
        private XElement      m_ParentElement;
        
        /// <summary>
        /// Private, so instances come only from NewOcilXMLDocument; nothing is read from the stream
        /// until Load.
        /// </summary>
        private OCILXMLDocument(Stream ocilDocStream)
        {
            m_ocilDocStream = ocilDocStream;
            m_resultsElement = null;
        }

        public static OCILXMLDocument NewOcilXMLDocument(Stream ocilDocStream)
        {
            return new OCILXMLDocument(ocilDocStream);
        }

        /// <summary>
        /// Order matters: validation reads the stream and then rewinds it, so parsing can start at
        /// the beginning, and the parent element can only be set once parsing has produced a root.
        /// </summary>
        public void Load()
        {
            Validate();
            load();
            m_ParentElement = m_ocilXmlDocument.Root;
        }
        public XElement Root
        {
            get
            {
                if (m_ocilXmlDocument == null) return null;
                return m_ocilXmlDocument.Root;
            }
        }
        /// <summary>
        /// Needs a prior Load, because it reads the document root with no null check. It finds only
        /// a direct child of the root.
        /// </summary>
        public XElement GetResultsElement()
        {
            if (m_resultsElement == null)
            {
                m_resultsElement = m_ocilXmlDocument.Root.Element(m_ocilNamespace + "results");
            }
            return m_resultsElement;
        }
        /// <summary>
        /// Searches only the direct children of the parent element that Load set, which is the
        /// root.
        /// </summary>
        public XElement GetElement(string strElementName)
        {
            XElement element = null;

            if (m_ocilXmlDocument != null)
            {
                element = m_ParentElement.Element(m_ocilNamespace + strElementName);
                if (element == null)
                {
                    Logger.Instance.Warning("ocil import warning: '" + strElementName + "' xml element is null for parent element'" + m_ParentElement.Name.ToString() + "'");
                }
            }
            else
            {
                Logger.Instance.Warning("ocil import warning: parent element parameter is null");
            }

            return element;
        }
        public XElement GetElement(XElement parentElement, string strElementName)
        {
            XElement element = null;

            if (parentElement != null)
            {
                element = parentElement.Element(m_ocilNamespace + strElementName);
                if (element == null)
                {
                    Logger.Instance.Warning("ocil import warning: '" + strElementName + "' xml element is null for parent element'" + parentElement.Name.ToString() + "'");

                }
            }
            else
            {
                Logger.Instance.Warning("ocil import warning: parent element parameter is null");
            }

            return element;
        }
        /// <summary>
        /// Returns null when parentElement is null and an empty sequence when no child matches;
        /// Count() enumerates the lazy result once, only to decide whether to warn.
        /// </summary>
        public IEnumerable<XElement> GetElements(XElement parentElement, string strElementName)
        {
            IEnumerable<XElement> element = null;

            if (parentElement != null)
            {
                element = parentElement.Elements(m_ocilNamespace + strElementName);
                if (element.Count() == 0)
                {
                    Logger.Instance.Warning("ocil import warning: '" + strElementName + "' xml elements are 0 for parent element'" + parentElement.Name.ToString() + "'");
                }
            }
            else
            {
                Logger.Instance.Warning("ocil import warning: parent element parameter is null");
            }

            return element;
        }
        /// <summary>
        /// Works like GetElements but matches at any depth below parentElement, not only direct
        /// children.
        /// </summary>
        public IEnumerable<XElement> GetDescendants(XElement parentElement, string strElementName)
        {
            IEnumerable<XElement> element = null;

            if (parentElement != null)
            {
                element = parentElement.Descendants(m_ocilNamespace + strElementName);
                if (element.Count() == 0)
                {
                    Logger.Instance.Warning("ocil import warning: '" + strElementName + "' xml elements are 0 for parent element'" + parentElement.Name.ToString() + "'");
                }
            }
            else
            {
                Logger.Instance.Warning("ocil import warning: parent element parameter is null");
            }

            return element;
        }
        /// <summary>
        /// attributeName is used as given, without the document namespace. A missing attribute is
        /// always logged as an error; the method then throws if the attribute is mandatory and
        /// returns null otherwise.
        /// </summary>
        public string GetAttributeValue(XElement xmlElement, XName attributeName, bool isMandatoryAttribute = false)
        {
            XAttribute attribute = xmlElement.Attribute(attributeName);
            if( attribute == null)
            {
                Logger.Instance.Error("Unable to get the attribute '{0}' for element '{1}'", attributeName, xmlElement.Name.LocalName);
                if (isMandatoryAttribute)
                {
                    throw new System.Exception("Required attribute '" + attributeName + "' not found for element '" + xmlElement.Name.LocalName + "'");
                }
                return null;
            }
            return attribute.Value;
        }

        /// <summary>
        /// Any validation failure comes out as an exception. On success the stream is rewound to
        /// position 0 because the validator has read through it.
        /// </summary>
        private void Validate()
        {
            string validationErrors = string.Empty;
            bool isdocValid = false;

            try
            {
                isdocValid = OCILSchemaValidator.ValidateXMLForOCIL2(m_ocilDocStream, out validationErrors);
                if (!isdocValid)
                {
                    if (validationErrors != null)
                    {
                        Logger.Instance.Error(validationErrors);
                    }
                    throw new System.Exception("The XML that you have selected is invalid.");
                }
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
            m_ocilDocStream.Seek(0, System.IO.SeekOrigin.Begin);
        }

        /// <summary>
        /// Logs any parse failure, then throws a new exception carrying the parser's message.
        /// </summary>
        private void load()
        {
            try
            {
                m_ocilXmlDocument = XDocument.Load(m_ocilDocStream);
                XElement root = m_ocilXmlDocument.Root;
                if (root != null)
                {
                    m_ocilNamespace = root.GetDefaultNamespace();
                }
            }
            catch (System.Exception e)
            {
                Logger.Instance.Error("Unable to load document. " + e.Message);
                throw new System.Exception("Unable to load document. " + e.Message);
            }
        }
        /// <summary>
        /// Works like Load but skips schema validation and parses from the stream's current
        /// position; the parent element is set only when a root exists.
        /// </summary>
        public void loadXMLQ()
        {
            try
            {
                m_ocilXmlDocument = XDocument.Load(m_ocilDocStream);


                XElement root = m_ocilXmlDocument.Root;
                if (root != null)
                {
                    m_ocilNamespace = root.GetDefaultNamespace();
                    m_ParentElement = m_ocilXmlDocument.Root;

                }
            }
            catch (System.Exception e)
            {
                Logger.Instance.Error("Unable to load document. " + e.Message);
                throw new System.Exception("Unable to load document. " + e.Message);
            }
        }
    }
}
