/*
 * Reads the start time, end time and title of one OCIL result element into a new
 * UserQuestionnaireResultData: a caller gets a parser from NewResultParser with the element and
 * the OCIL namespace, then calls Parse, which fills only the fields whose source is present and
 * not empty.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using Alvovio.AM.Business;

namespace Alvovio.AM.Business.OcilDocumentImporter
{
    public class ResultParser
    {
        private XElement m_resultElement;
        private XNamespace m_oclil2NameSpace;
        private ResultParser(XElement resultElement, XNamespace oclil2NameSpace)
        {
            m_resultElement = resultElement;
            m_oclil2NameSpace = oclil2NameSpace;
        }

        public static ResultParser NewResultParser(XElement resultElement, XNamespace oclil2NameSpace)
        {
            ResultParser resultParser = new ResultParser(resultElement, oclil2NameSpace);
            return resultParser;
        }

        public void Parse(out UserQuestionnaireResultData resultData)
        {
            resultData = new UserQuestionnaireResultData();
            string result = string.Empty;
            result = OcilHelper.GetAttributeValue(m_resultElement, OcilAttributeConsts.START_TIME);
            if (!string.IsNullOrEmpty(result))
            {
                // DateTime.Parse throws FormatException on text it cannot read, so a malformed
                // start_time or end_time stops the whole parse.
                resultData.StartTime = DateTime.Parse(result);
            }
            result = OcilHelper.GetAttributeValue(m_resultElement, OcilAttributeConsts.END_TIME);
            if (!string.IsNullOrEmpty(result))
            {
                resultData.EndTime = DateTime.Parse(result);
            }
            // The title is looked up only in the namespace given at construction; a title element
            // in any other namespace is not found and leaves Title and TitleLang unset.
            XElement sTitle = m_resultElement.Element(m_oclil2NameSpace + OcilElementConsts.TITLE);
            if (sTitle != null)
            {
                string titleValue = sTitle.Value;
                if (!string.IsNullOrEmpty(titleValue))
                {
                    resultData.Title = titleValue;
                }
                // xml:lang lives in the reserved XML namespace, not the OCIL one, hence
                // XNamespace.Xml here rather than m_oclil2NameSpace.
                string titleLang = OcilHelper.GetAttributeValue(sTitle, XNamespace.Xml + "lang");
                if (!string.IsNullOrEmpty(titleLang))
                {
                    resultData.TitleLang = titleLang;
                }
            }
        }
    }
}
