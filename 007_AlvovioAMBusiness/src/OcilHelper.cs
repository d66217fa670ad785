/*
 * Static helpers for OCIL identifiers of the form "ocil:<id>:<type>:<sequence>", plus attribute
 * reading and tilde escaping. Validation builds a regex from the type word that GetOcilTypeString
 * maps from a PatternType. The builders assemble the same four colon-separated segments, and the
 * parsers split on ':' and pick a segment by position, returning null, -1 or 0 instead of
 * throwing. GetSequencedOcilIDFromGUID ties these together, keeping a count per import so that
 * repeated IDs get increasing sequence numbers.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Alvovio.AM.Util;
using System.Text.RegularExpressions;

namespace Alvovio.AM.Business
{
    public class OcilHelper
    {
        /// <summary>
        /// Same contract as OCILXMLDocument.GetAttributeValue: logs an error for a missing
        /// attribute, then throws if the attribute is mandatory and returns null otherwise.
        /// </summary>
        public static string GetAttributeValue(XElement xmlElement, XName attributeName, bool isMandatoryAttribute = false)
        {
            XAttribute attribute = xmlElement.Attribute(attributeName);
            if (attribute == null)
            {
                Logger.Instance.Error("Unable to get the attribute '{0}' for element '{1}'", attributeName, xmlElement.Name.LocalName);
                if (isMandatoryAttribute)
                {
                    throw new Exception("Required attribute '" + attributeName + "' not found for element '" + xmlElement.Name.LocalName + "'");
                }
                return null;
            }
            return attribute.Value;
        }

        /// <summary>
        /// Accepts either a test action ID or a questionnaire ID. A valid questionnaire ID still
        /// logs one warning, from the test-action check that runs first and fails.
        /// </summary>
        public static bool IsValidTestActionRefValuePattern(string value)
        {
            if (OcilHelper.IsValidOcilPattern(PatternType.TestActionId, value) || OcilHelper.IsValidOcilPattern(PatternType.QuestionnaireId, value))
            {
                return true;
            }

            return false;
        }

         public static bool IsValidQuestionnaireValuePattern(string value)
        {
            if (OcilHelper.IsValidOcilPattern(PatternType.QuestionnaireId, value))
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Accepts either a system ID or a user ID.
        /// </summary>
        public static bool IsValidProviderValuePattern(string value)
        {
            if (OcilHelper.IsValidOcilPattern(PatternType.SystemId, value) || OcilHelper.IsValidOcilPattern(PatternType.UserId, value))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Null or empty input returns false without logging or throwing, even when throwIfInvalid
        /// is set.
        /// </summary>
        public static bool IsValidOcilPattern(PatternType type, string value, bool throwIfInvalid = false)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            string ocilType = GetOcilTypeString(type);

            // The sequence must start with 1-9, so "ocil:x:question:0" fails while
            // "ocil:x:question:10" passes. The pattern is not anchored, so a match anywhere inside
            // value counts.
            string customRegex = @"ocil:[A-Za-z0-9_\-\.]+:" + ocilType + @":[1-9][0-9]*";

            if (Regex.IsMatch(value, customRegex, RegexOptions.CultureInvariant))
            {
                return true;
            }
            else
            {
                Logger.Instance.Warning("Value '" + value + "' is not a valid " + ocilType + " ID pattern");
                if (throwIfInvalid)
                {
                    throw new Exception("Value '" + value + "' is not a valid " + ocilType + " ID pattern");
                }

                return false;
            }
        }

        /// <summary>
        /// An enum value with no case here yields an empty string.
        /// </summary>
        public static string GetOcilTypeString(PatternType type)
        {
            string resultType = String.Empty;
            switch (type)
            {
                case PatternType.ArtifactId:
                    resultType = "artifact";
                    break;
                case PatternType.ChoiceGroupId:
                    resultType = "choicegroup";
                    break;
                case PatternType.ChoiceId:
                    resultType = "choice";
                    break;
                case PatternType.QuestionId:
                    resultType = "question";
                    break;
                case PatternType.QuestionnaireId:
                    resultType = "questionnaire";
                    break;
                case PatternType.TestActionId:
                    resultType = "testaction";
                    break;
                case PatternType.SystemId:
                    resultType = "system";
                    break;
                case PatternType.UserId:
                    resultType = "user";
                    break;
                case PatternType.VariableId:
                    resultType = "variable";
                    break;
            }
            return resultType;
        }
        public static string ReplaceSqlChars(string stringToReplace)
        {
            if (string.IsNullOrEmpty(stringToReplace))
            {
                return string.Empty;
            }
            // Tildes are doubled first so that the tildes added for the other characters are not
            // escaped a second time: "a_b~" becomes "a~_b~~".
            string x1 = stringToReplace.Replace("~", "~~").Replace(",", "~,").Replace("[", "~[").Replace("]", "~]").Replace("_", "~_").Replace("^", "~^").Replace("%", "~%");
            return x1;
        }
     
        public static string GetOcilIDFromID(string strID, PatternType type)
        {
            // Always uses sequence 1; "abc" with QuestionId gives "ocil:abc:question:1".
            string strOcilID = "ocil:" + strID + ":" + OcilHelper.GetOcilTypeString(type) + ":1";
            return strOcilID;
        }

        /// <summary>
        /// Returns the second colon-separated segment, so "ocil:abc:question:3" gives "abc". Null
        /// input, or a string without ':', ends in the catch and yields null.
        /// </summary>
        public static string GetIDFromOcilID(string strOcilID)
        {
            try
            {
                string[] strArray = strOcilID.Split(':');
                return strArray[1];
            }
            catch (Exception e)
            {
                return null;
            }
        }

        public static string GetOcilIDFromIDNSeqNo(string strID, int seqNo, PatternType type)
        {
            string strOcilID = "ocil:" + strID + ":" + OcilHelper.GetOcilTypeString(type) + ":" + seqNo;
            return strOcilID;
        }

        /// <summary>
        /// ":choicegroup:" and ":questionnaire:" don't contain ":choice:" or ":question:", because
        /// each type word must end at a colon. Anything else, including null, gives the enum value
        /// 0.
        /// </summary>
        public static PatternType GetTypeFromOcilId(string strOcilId)
        {
            try
            {
                if (strOcilId.Contains(":choice:"))
                    return PatternType.ChoiceId;
                if (strOcilId.Contains(":testaction:"))
                    return PatternType.TestActionId;
                if (strOcilId.Contains(":question:"))
                    return PatternType.QuestionId;
                if (strOcilId.Contains(":questionnaire:"))
                    return PatternType.QuestionnaireId;

                return 0;
            }
            catch (Exception e)
            {
                return 0;
            }
        }
        
        /// <summary>
        /// Parses the fourth segment, so "ocil:abc:choice:7" gives 7; a missing or non-numeric
        /// segment gives -1.
        /// </summary>
        public static int GetSequenceNoFromOcilID(string strOcilID)
        {
            try
            {
                string[] strArray = strOcilID.Split(':');
                return Int32.Parse(strArray[3]);
            }
            catch (Exception e)
            {
                return -1;
            }
        }
        /// <summary>
        /// Rebuilds the ID from the first three segments plus seqNo, so "ocil:abc:choice:2" with 5
        /// becomes "ocil:abc:choice:5". Any segments after the fourth are dropped, and a failure
        /// gives null.
        /// </summary>
        public static string UpdateSequenceNoInOcilID(string strOcilID, int seqNo)
        {
            try
            {

                string[] strArray = strOcilID.Split(':');
                String strSeqNo = Convert.ToString(seqNo);
                return (strArray[0] + ":" + strArray[1] + ":" + strArray[2] + ":" + strSeqNo);
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// importData.DupOcilIdsNCount holds one entry per GUID and type. The entry's Id keeps
        /// sequence 1, and its Count tracks how many IDs have been issued.
        /// </summary>
        public static string GetSequencedOcilIDFromGUID(ImportParameter importData, string strEltGUID, PatternType type)
        {
            string strOcilID = null;
            int seqNo = -1;

            // Matches on the type read back by GetTypeFromOcilId and on a case-insensitive compare
            // of the id segment. The first match has its Count increased and supplies the new
            // sequence number.
            foreach (var ocilID in importData.DupOcilIdsNCount)
            {
                string strTmp = OcilHelper.GetIDFromOcilID(ocilID.Id);
                PatternType pType = OcilHelper.GetTypeFromOcilId(ocilID.Id);
                if( (pType == type) && (string.Compare( strEltGUID, strTmp, true ) == 0) )
                {
                    seqNo = ocilID.Count + 1;
                    ocilID.Count = ocilID.Count + 1;
                    break;
                }
            }
            // First sighting: the ID gets sequence 1 and a new entry is added with Count 1, so a
            // second call for the same GUID and type yields sequence 2.
            if (seqNo == -1)
            {
                strOcilID = OcilHelper.GetOcilIDFromIDNSeqNo(strEltGUID, 1, type);
                DBOCILId dbOcilIdNCnt = (DBOCILId)importData.DupOcilIdsNCount.AddNew();
                dbOcilIdNCnt.Id = strOcilID;
                dbOcilIdNCnt.Count = 1;
            }
            else
            {
                strOcilID = OcilHelper.GetOcilIDFromIDNSeqNo(strEltGUID, seqNo, type);
            }
            return strOcilID;
        }
    }
}
