/*
 * Checks questionnaire search inputs: a name, a questionnaire GUID held as a string that must
 * exist, and a property name and value.
 */
using System;

namespace RAM.IntegrationServices.Interfaces.Interfaces
{
    public interface IQuestionnaireValidater
    {
        void ValidateQuestionnaire(String questionnaireName);
        void ValidateQuestionnaireExists(String questionnaireGUID);
        void ValidatePropertyName(String propertyName);
        void ValidatePropertyValue(String propertyValue);
    }
}
