/*
 * Pairs a questionnaire section id with its parent hierarchy, both kept as strings and serialized
 * as data members.
 */
using System;

namespace Alvovio.AM.Business
{
    [Serializable]
    [System.Runtime.Serialization.DataContract()]
    public class QuestionnaireSectionInfo
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public String QuestionnaireSectionId { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public String QuestionnaireParentHierarchy { get; set; }
    }
}
