/*
 * Holds a questionnaire section identifier alongside its parent hierarchy string.
 */
namespace Alvovio.AM.Business.AMModel.QuestionnaireSectionBrowser
{
    public class QuestionnaireSectionData
    {
        public string QuestionnaireSectionId { get; set; }

        public string QuestionnaireParentHierarchy { get; set; }
    }
}
