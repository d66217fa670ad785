/*
 * Exposes two questionnaire searches to WCF callers: one by name and one by a single property's
 * name and value. Every outcome becomes either a result array or a typed fault. Each public method
 * runs the same sequence: log the caller, reject anyone who is neither admin nor power user,
 * create a RAMStorageQuestionnaireBizObject, validate the input through a validator built on that
 * object, run the search, log the matched names, and dispose the object in a finally block. Each
 * stage has its own catch blocks, so the fault type the client receives depends on which stage
 * failed. No state is kept between calls, and every request gets its own business object.
 */
using System;
using RAM.IntegrationServices.Interfaces;
using RAM.IntegrationServices.Interfaces.Exceptions;
using RAM.IntegrationServices.Interfaces.FaultContracts;
using RAMServices;
using RAMServices.Definitions;
using RAM.IntegrationServices.Common;
using System.ServiceModel;
using System.Text;
using RAM.IntegrationServices.Interfaces.DataContracts;
using RAM.IntegrationServices.Interfaces.Interfaces;

namespace RAM.IntegrationServices.Buisness
{
    internal class QuestionnaireServiceManager : IQuestionnaireServiceManager, IRAMQuestionnaireService
    {
        /// <summary>
        /// Finds Questionnaires by name.
        /// </summary>
        /// <param name="questionnaireName">The questionnaire name</param>
        /// <returns>The Questionnaire information matching the name</returns>
        public QuestionnaireInfo[] FindQuestionnairesByName(string questionnaireName)
        {
            Logger.Instance.WriteLoggedInUserIdentity();
            Logger.Instance.Verbose(string.Format("QuestionnaireServiceManager - FindQuestionnairesByName: questionnaireName: {0}", questionnaireName));

            // Roles are checked against the Windows identity of the current WCF security context.
            // The check runs before any business object is built, so a rejected caller never
            // triggers a storage token request.
            var authorizer = new Authorizer(ServiceSecurityContext.Current.WindowsIdentity);

            if (!authorizer.IsAdminUser() && !authorizer.IsPowerUser())
            {
                Logger.Instance.Verbose(string.Format("QuestionnaireServiceManager - FindQuestionnairesByName: Access is denied"));
                // This AccessDenied fault has no message set in its detail, unlike the one raised
                // after validation, which also puts the resource text into the detail's Message.
                throw new FaultException<AccessDenied>(new AccessDenied(), Resource.AccessDenied);
            }

            // Declared outside the try so the finally block can reach it; it stays null when
            // construction fails, which the null check there relies on.
            RAMStorageQuestionnaireBizObject bizObject = null;
            try
            {
                try
                {
                    bizObject = new RAMStorageQuestionnaireBizObject();
                }
                catch (Exception ex)
                {
                    // Construction requests a storage token, so a refused token
                    // (AccessDeniedException) also lands here and reaches the client as an
                    // UnhandledException fault rather than AccessDenied.
                    Logger.Instance.Error(string.Format("QuestionnaireServiceManager - FindQuestionnairesByName: Exception in creating Business object - {0}", ex.Message));
                    throw new FaultException<UnhandledException>(new UnhandledException { ExceptionMessage = ex.Message, StackTrace = ex.StackTrace });
                }

                try
                {
                    // The validator is built from the business object, so validation can only run
                    // after construction has succeeded.
                    IQuestionnaireValidater questionnaireValidater = RAMObjectFactory.GetQuestionnaireValidater(bizObject);
                    questionnaireValidater.ValidateQuestionnaire(questionnaireName);
                }
                catch (ArgumentNullException ae)
                {
                    // An ArgumentNullException becomes an InvalidArgument fault that names the
                    // parameter taken from ParamName. These specific catches must stay above the
                    // general Exception catch, because C# rejects a more specific catch placed
                    // after a general one.
                    Logger.Instance.Error(string.Format("QuestionnaireServiceManager - FindQuestionnairesByName: ArgumentNullException Exception - {0}", ae.Message));
                    throw new FaultException<InvalidArgument>(new InvalidArgument { ArgumentName = ae.ParamName, Message = ae.Message }, ae.Message);
                }
                catch (AccessDeniedException ade)
                {
                    Logger.Instance.Error(string.Format("QuestionnaireServiceManager - FindQuestionnairesByName: AccessDeniedException Exception - {0}", ade.Message));
                    throw new FaultException<AccessDenied>(new AccessDenied { Message = Resource.AccessDenied }, Resource.AccessDenied);
                }
                catch (Exception exception)
                {
                    // Any other validation failure is sent back as an UnhandledException fault
                    // carrying the message and the stack trace.
                    Logger.Instance.Error(string.Format("QuestionnaireServiceManager - FindQuestionnairesByName: Exception - {0}", exception.Message));
                    throw new FaultException<UnhandledException>(new UnhandledException { ExceptionMessage = exception.Message, StackTrace = exception.StackTrace });
                }

                try
                {
                    // Runs only after validation passed; the result is logged and returned, and
                    // the finally block still disposes the business object after the return value
                    // is fixed.
                    var questionnaireCollection = bizObject.FindQuestionnairesByName(questionnaireName);

                    LogQuestionnaires(questionnaireCollection);
                    return questionnaireCollection;
                }
                catch (Exception ex)
                {
                    // Unlike the earlier handlers, this logs the whole exception text (type,
                    // message and stack) rather than only its message.
                    Logger.Instance.Error(string.Format("QuestionnaireServiceManager - FindQuestionnairesByName: Exception - {0}", ex));
                    throw new FaultException<UnhandledException>(new UnhandledException { ExceptionMessage = ex.Message, StackTrace = ex.StackTrace });
                }
            }            
            finally 
            {
                // Runs on success and on every fault path; the business object's Dispose logs and
                // swallows its own errors, so disposal does not replace the result or the fault.
                if (bizObject != null)
                    bizObject.Dispose();
            }
        }       

        /// <summary>
        /// Finds Questionnaires by Property Name and Value.
        /// </summary>
        /// <param name="propertyName">The property name</param>
        /// <param name="propertyValue">The property value</param>
        /// <returns>The Questionnaire information matching the Property</returns>
        public QuestionnaireInfo[] FindQuestionnairesByProperty(string propertyName, string propertyValue)
        {
            Logger.Instance.WriteLoggedInUserIdentity();
            Logger.Instance.Verbose(string.Format("QuestionnaireServiceManager - FindQuestionnairesByProperty: propertyName: {0}, value: {1}", propertyName, propertyValue));

            var authorizer = new Authorizer(ServiceSecurityContext.Current.WindowsIdentity);

            if (!authorizer.IsAdminUser() && !authorizer.IsPowerUser())
            {
                Logger.Instance.Verbose(string.Format("QuestionnaireServiceManager - FindQuestionnairesByProperty: Access is denied"));
                throw new FaultException<AccessDenied>(new AccessDenied(), Resource.AccessDenied);
            }

            RAMStorageQuestionnaireBizObject bizObject = null;
            try
            {
                try
                {
                    bizObject = new RAMStorageQuestionnaireBizObject();
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(string.Format("QuestionnaireServiceManager - FindQuestionnairesByProperty: Exception in creating Business object - {0}", ex.Message));
                    throw new FaultException<UnhandledException>(new UnhandledException { ExceptionMessage = ex.Message, StackTrace = ex.StackTrace });
                }

                try
                {
                    // The name is validated before the value; if the name check throws, the value
                    // check is skipped and the first exception decides the fault.
                    IQuestionnaireValidater questionnaireValidater = RAMObjectFactory.GetQuestionnaireValidater(bizObject);
                    questionnaireValidater.ValidatePropertyName(propertyName);
                    questionnaireValidater.ValidatePropertyValue(propertyValue);
                }
                catch (ArgumentNullException ae)
                {
                    Logger.Instance.Error(string.Format("QuestionnaireServiceManager - FindQuestionnairesByProperty: ArgumentNullException Exception - {0}", ae.Message));
                    throw new FaultException<InvalidArgument>(new InvalidArgument { ArgumentName = ae.ParamName, Message = ae.Message }, ae.Message);
                }
                catch (AccessDeniedException ade)
                {
                    Logger.Instance.Error(string.Format("QuestionnaireServiceManager - FindQuestionnairesByProperty: AccessDeniedException Exception - {0}", ade.Message));
                    throw new FaultException<AccessDenied>(new AccessDenied { Message = Resource.AccessDenied }, Resource.AccessDenied);
                }
                catch (Exception exception)
                {
                    Logger.Instance.Error(string.Format("QuestionnaireServiceManager - FindQuestionnairesByProperty: Exception - {0}", exception.Message));
                    throw new FaultException<UnhandledException>(new UnhandledException { ExceptionMessage = exception.Message, StackTrace = exception.StackTrace });
                }

                try
                {
                    // The property search fetches and parses every stored questionnaire's XML, so
                    // this call costs one storage fetch per questionnaire.
                    var questionnaireCollection = bizObject.FindQuestionnairesByProperty(propertyName, propertyValue);

                    LogQuestionnaires(questionnaireCollection);
                    return questionnaireCollection;
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(string.Format("QuestionnaireServiceManager - FindQuestionnairesByProperty: Exception - {0}", ex));
                    throw new FaultException<UnhandledException>(new UnhandledException { ExceptionMessage = ex.Message, StackTrace = ex.StackTrace });
                }
            }
            
            finally 
            {
                if (bizObject != null)
                    bizObject.Dispose();
            }
        }

        /// <summary>
        /// Logs the questionnaires.
        /// </summary>
        /// <param name="questionnaires">The list of the questionnaires.</param>
        private void LogQuestionnaires(QuestionnaireInfo[] questionnaires)
        {
            // Any error here, including a null array, is logged and swallowed, so a logging
            // problem does not turn an already found result into a fault.
            try
            {
                var listOfQuestionnaires = new StringBuilder();
                foreach(QuestionnaireInfo questionnaire in questionnaires)
                {
                    // Names are appended with no separator, so matches named "Alpha" and "Beta"
                    // are logged as "AlphaBeta".
                    listOfQuestionnaires.Append(questionnaire.Name);
                }

                Logger.Instance.Verbose(string.Format("QuestionnaireServiceManager - LogQuestionnaires: The matching Questionnaires are:: {0}", listOfQuestionnaires));
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(string.Format("QuestionnaireServiceManager - LogQuestionnaires: Exception - {0}", ex));
            }
        } 
    }
}
