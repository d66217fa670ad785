using System;

namespace RAMServices.Definitions
{
    /// <summary>
    /// The record of one questionnaire (XMLQ is its XML, fetched apart by GetXMLQ).
    /// </summary>
    [Serializable()]
    public struct XMLQType
    {
        public Guid QuestionnaireGUID;
        public string QuestionnaireName;
    }
}
