/*
 * Wraps one authenticated storage service connection and runs questionnaire searches against it.
 * The constructor obtains the connection and Dispose releases it; QuestionnaireServiceManager
 * creates one instance per request and disposes it in a finally block. Name searches filter the
 * storage listing in memory with a case-insensitive substring test. Property searches fetch each
 * listed questionnaire's XML, parse its properties and compare name and value ignoring case. The
 * search methods log any exception and rethrow it unchanged, leaving fault translation to the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RAM.IntegrationServices.Interfaces.Exceptions;
using RAM.IntegrationServices.Interfaces.FaultContracts;
using RAMServices;
using RAMServices.Definitions;
using RAM.IntegrationServices.Common;
using System.ServiceModel;
using Core.AssessmentObjects.CombinedObjects;
using Core.FrameWork.Objects.Properties;
using System.ServiceModel.Security;
using System.Security.Principal;
using RAM.IntegrationServices.Interfaces.DataContracts;

namespace RAM.IntegrationServices.Buisness
{
    /// <summary>
    /// Has a Dispose method but does not declare IDisposable, so it cannot be used in a using
    /// statement and must be disposed explicitly.
    /// </summary>
    internal class RAMStorageQuestionnaireBizObject
    {
        /// <summary>
        /// Storage connection shared by every search on this instance; it is set once in the
        /// constructor and never reassigned.
        /// </summary>
        private IStorageService _storageQObj;
               
        public RAMStorageQuestionnaireBizObject()
        {
            // A failed token request throws out of the constructor, so no instance is created
            // without an authorized connection.
            _storageQObj = GetStorageService();
        }   

        public IStorageService GetStorageService()
        {           
            try
            {
                var storageService = new storage();
                // The token is requested through the proxy's BaseService base, and the connection
                // is returned only when the token reports success.
                SecureRAMServiceToken secureBaseServicetoken = (storageService as BaseService).RequestToken(string.Empty);
                if (!secureBaseServicetoken.IsSuccessful)
                {
                    Logger.Instance.Verbose(string.Format("RAMStorageQuestionnaireBizObject - GetStorageService: Access is denied because: {0}", secureBaseServicetoken.ErrorMessage));
                    throw new AccessDeniedException();
                }
                
                return storageService;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(string.Format("RAMStorageQuestionnaireBizObject - GetStorageService: Exception - {0}", ex));
                // A bare throw rethrows the same exception with its original stack trace after
                // logging, so an AccessDeniedException keeps its type for the caller.
                throw;
            }
        }

        /// <summary>
        /// Disposes the storage question object
        /// </summary>        
        public void Dispose()
        {
            try
            {
                // The cast assumes the storage service implements IDisposable. If it does not, the
                // InvalidCastException is only logged, like any disposal error, so Dispose does
                // not throw.
                if (_storageQObj != null)
                    ((IDisposable)_storageQObj).Dispose();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(string.Format("RAMStorageQuestionnaireBizObject - Dispose: Exception - {0}", ex));
            }
        }

        /// <summary>
        /// Gets the collection of all questionnaires.
        /// </summary>
        /// <returns>Array of Questionnaires</returns>
        public XMLQType[] GetAllQuestionnaires()
        {
            XMLQType[] allQuestionnaires = null;

            try
            {
                // The full listing comes back in one call, and both search paths start from it.
                allQuestionnaires = _storageQObj.ListXMLQs();
                return allQuestionnaires;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(string.Format("RAMStorageQuestionnaireBizObject - GetAllQuestionnaires: Exception - {0}", ex));
                throw;
            }
        }

        /// <summary>
        /// Gets the Questionnaires where names contins the given name.
        /// </summary>
        /// <param name="allQuestionnaires">All the questionnaires</param>
        /// <param name="questionnaireName">The name of the Questionnaire</param>
        /// <returns>The collection of Questionnaires</returns>
        public QuestionnaireInfo[] GetQuestionnairesWhereNameContains(XMLQType[] allQuestionnaires, string questionnaireName)
        {
            IList<QuestionnaireInfo> questionnaires = new List<QuestionnaireInfo>();
            try
            {
                foreach (XMLQType item in allQuestionnaires)
                {
                    // Both sides are upper-cased to make the substring test case-insensitive. For
                    // example, searching "abc" matches "Project ABC Review" because "PROJECT ABC
                    // REVIEW" contains "ABC".
                    if (item.QuestionnaireName.ToUpper().Contains(questionnaireName.ToUpper()))
                    {
                        QuestionnaireInfo questionnaire = TypeConverter.GetQuestionnaireInfoFromXMLQType(item);
                        questionnaires.Add(questionnaire);
                    }
                }

                return questionnaires.ToArray();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(string.Format("RAMStorageQuestionnaireBizObject - GetQuestionnairesWhereNameContains: Exception - {0}", ex));
                throw;
            }
        }
        
        /// <summary>
        /// Finds Questionnaires by name.
        /// </summary>
        /// <param name="questionnaireName">The questionnaire name.</param>
        /// <returns>The collection of Questionnaires</returns>
        public QuestionnaireInfo[] FindQuestionnairesByName(string questionnaireName)
        {
            try
            {
                // Filtering happens in memory after listing every questionnaire, so the cost grows
                // with the total number stored, not with the number of matches.
                XMLQType[] allQuestionnaires = GetAllQuestionnaires();
                var matchingQ = GetQuestionnairesWhereNameContains(allQuestionnaires, questionnaireName);
                return matchingQ;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(string.Format("RAMStorageQuestionnaireBizObject - FindQuestionnairesByName: Exception - {0}", ex));
                throw;
            }
        }

        /// <summary>
        /// Gets the collection of the matching Questionnaires for the Given Property name and value.
        /// </summary>
        /// <param name="allQuestionnaires">All the Questionnaires</param>
        /// <param name="propertyName">The property name.</param>
        /// <param name="propertyValue">The property value.</param>
        /// <returns>The collection of the matching Questionnaires</returns>
        public QuestionnaireInfo[] GetQuestionnairesByPropertyValue(XMLQType[] allQuestionnaires, string propertyName, string propertyValue)
        {
            IList<QuestionnaireInfo> matchingQuestionnaires = new List<QuestionnaireInfo>();

            try
            {
                foreach (XMLQType Q in allQuestionnaires)
                {
                    // One storage round trip per listed questionnaire, because the properties are
                    // read from each questionnaire's own XML rather than from the listing.
                    string qstr = _storageQObj.GetXMLQ(Q.QuestionnaireGUID);
                    var aModule = new AssessmentModule(); //this contains the Properties hashtable      
                    aModule.LoadQuestionnaireString(qstr); //load the properties from the Questionnaire Xml

                    foreach (var entry in aModule.Properties)
                    {
                        // Key and value are both compared under the invariant culture, ignoring
                        // case. The questionnaire is added once for each property entry that
                        // matches.
                        if ((entry.Key.Equals(propertyName, StringComparison.InvariantCultureIgnoreCase)) &&
                            (entry.Value.StringValue.Equals(propertyValue, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            // The returned info is built from the listing item, not from the
                            // parsed module, so it carries the same fields as a name search
                            // result.
                            QuestionnaireInfo questionnaire = TypeConverter.GetQuestionnaireInfoFromXMLQType(Q);
                            matchingQuestionnaires.Add(questionnaire);
                        }
                    }
                }

                return matchingQuestionnaires.ToArray();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(string.Format("RAMStorageQuestionnaireBizObject - GetQuestionnairesByPropertyValue: Exception - {0}", ex));
                throw;
            }
        }

        /// <summary>
        /// Determines whether the specified questionnaire GUID exists.
        /// </summary>
        /// <param name="questionnaireGUID">The questionnaire GUID.</param>
        /// <returns>
        /// 	<c>true</c> if [is questionnaire exists] [the specified questionnaire GUID]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsQuestionnaireExists(string questionnaireGUID)
        {
            bool isQuestionnaireExists = false;            
            // The Guid constructor throws FormatException for a malformed string and
            // ArgumentNullException for null. Unlike the other methods, nothing here catches or
            // logs them.
            Guid xmlQGuid = new Guid(questionnaireGUID);
            isQuestionnaireExists = _storageQObj.XMLQExists(xmlQGuid);
            Logger.Instance.Verbose(string.Format("RAMStorageQuestionnaireBizObject - IsQuestionnaireExists: isQuestionnaireExists - {0}", isQuestionnaireExists));          

            return isQuestionnaireExists;
        }

        /// <summary>
        /// Finds Questionnaires by Property name and value.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        /// <param name="propertyValue">The property value.</param>
        /// <returns>The collection of the matching Questionnaires</returns>
        public QuestionnaireInfo[] FindQuestionnairesByProperty(string propertyName, string propertyValue)
        {
            try
            {
                XMLQType[] allQuestionnaires = GetAllQuestionnaires();
                // Every questionnaire is fetched and parsed even after earlier ones have matched;
                // the loop has no early exit.
                var matchingQ = GetQuestionnairesByPropertyValue(allQuestionnaires, propertyName, propertyValue);
                return matchingQ;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(string.Format("RAMStorageQuestionnaireBizObject - FindQuestionnairesByProperty: Exception - {0}", ex));
                throw;
            }            
        }
    }
}
