/*
 * Serializable set of three Guids tying a questionnaire to a schedule and to one run of that
 * schedule. The only constructor takes all three, so code cannot create an instance without them.
 */
using System;
using System.ServiceModel;

namespace RAMServices.Definitions
{
    [Serializable()]
    public class QuestionnaireRunData
    {
        public Guid QuestionnaireID;
        public Guid QuestionnaireScheduleID;
        public Guid QuestionnaireScheduleRunID;

        /// <summary>
        /// Arguments are assigned in the order questionnaire, schedule, run. The schedule parameter
        /// has the same name as its field, so the field must be reached through this.
        /// </summary>
        public QuestionnaireRunData(Guid QuestionanireGUID, Guid QuestionnaireScheduleID, Guid QuestoinnaireScheduleRunID)
        {
            this.QuestionnaireID = QuestionanireGUID;
            this.QuestionnaireScheduleID = QuestionnaireScheduleID;
            this.QuestionnaireScheduleRunID = QuestoinnaireScheduleRunID;
        }
    }
}
