/*
 * Serializable data holders: one links a questionnaire's test action and question to a parent
 * questionnaire with a name, a flag and a reference id, the other is an id and name pair.
 */
using System;

namespace Alvovio.AM.Business
{
    [Serializable]
    public class QuestionnaireTestActionGroupMap
    {
        public String ParentQuestionnaireId { get; set; }
        public String TestActionId { get; set; }
        public String QuestionId { get; set; }
        public String QuestionnaireName { get; set; }
        public bool IsQuestionnaire { get; set; }
        public string QnrReferenceId { get; set; }
    }

    [Serializable]
    class RecQuestionnaireInfo
    {
        public String Id { get; set; }
        public String Name { get; set; }
    }
}
