/*
 * Argument checks for questionnaire operations. Three methods reject null or empty strings by
 * logging an error and throwing ArgumentNullException. One method asks the storage questionnaire
 * object whether an ID exists and throws QuestionnaireNotFoundException if it does not.
 */
using System;
using RAM.IntegrationServices.Interfaces.Interfaces;
using RAM.IntegrationServices.Buisness;
using RAM.IntegrationServices.Interfaces.Exceptions;

namespace RAM.IntegrationServices.Common
{
    internal class QuestionnaireValidater : IQuestionnaireValidater
    {
        private RAMStorageQuestionnaireBizObject _storageQBizObject;

        public QuestionnaireValidater(RAMStorageQuestionnaireBizObject storageObj)
        {
            _storageQBizObject = storageObj;
        }

        /// <summary>
        /// Checks only for null or empty; existence is a separate call, made after this one as
        /// InvitationRequestValidater does.
        /// </summary>
        public void ValidateQuestionnaire(string questionnaireName)
        {
            if (string.IsNullOrEmpty(questionnaireName))
            {
                Logger.Instance.Error(string.Format("QuestionnaireValidater - ValidateQuestionnaire: Error - {0}", Resource.InvalidQuestionnaireName));
                throw new ArgumentNullException(Resource.QuestionnaireNameArgument, Resource.InvalidQuestionnaireName);
            }
        }

        public void ValidatePropertyName(string propertyName)
        {
            if (String.IsNullOrEmpty(propertyName))
            {
                Logger.Instance.Error(string.Format("QuestionnaireValidater - ValidatePropertyName: Error - {0}", Resource.InvalidQuestionnaireName));
                throw new ArgumentNullException(Resource.QuestionnairePropertyNameArgument, Resource.InvalidQuestionnairePropertyName);
            }
        }

        public void ValidatePropertyValue(string propertyValue)
        {
            if (String.IsNullOrEmpty(propertyValue))
            {
                Logger.Instance.Error(string.Format("QuestionnaireValidater - ValidatePropertyValue: Error - {0}", Resource.InvalidQuestionnaireName));
                throw new ArgumentNullException(Resource.QuestionnairePropertyValueArgument, Resource.InvalidQuestionnairePropertyValue);
            }
        }

        /// <summary>
        /// Does no empty check of its own, so run ValidateQuestionnaire first to reject blank IDs
        /// with ArgumentNullException.
        /// </summary>
        public void ValidateQuestionnaireExists(string questionnaireGUID)
        {
            if (!_storageQBizObject.IsQuestionnaireExists(questionnaireGUID))
            {
                throw new QuestionnaireNotFoundException(Resource.QuestionnaireNotExists, Resource.QuestionnaireNameArgument);
            }
        }
    }
}
