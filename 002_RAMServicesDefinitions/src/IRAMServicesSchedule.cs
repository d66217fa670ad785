/*
 * Extends the base service contract with create, read, update, delete and list operations for
 * schedules, questionnaire schedules and questionnaire schedule runs. It also lists invitation
 * reminders and updates an invitation's sent date. Create, update and delete return void, so the
 * caller gets no result value and any error can reach it only as a fault. Reads and most deletes
 * key on a Guid.
 */
using System;
using System.ServiceModel;

namespace RAMServices.Definitions
{
    [ServiceContract()]
    public interface IRAMServicesSchedule : IBaseService
    {
        //
        // Schedule methods
        //
        [OperationContract()]
        void CreateSchedule(ScheduleData sd);

        [OperationContract()]
        ScheduleData ReadSchedule(Guid id);

        [OperationContract()]
        void UpdateSchedule(ScheduleData sd);

        [OperationContract()]
        void DeleteSchedule(Guid id);

        [OperationContract()]
        ScheduleData[] ListSchedule();

        //
        // Questionnaire Schedule methods
        //
        [OperationContract()]
        void CreateQuestionnaireSchedule(QuestionnaireScheduleData sd);

        [OperationContract()]
        QuestionnaireScheduleData ReadQuestionnaireSchedule(Guid id);

        [OperationContract()]
        void UpdateQuestionnaireSchedule(QuestionnaireScheduleData sd);

        [OperationContract()]
        void DeleteQuestionnaireSchedule(Guid id);

        [OperationContract()]
        InvitationReminderData[] ListInvitationReminders();

        [OperationContract()]
        QuestionnaireScheduleData[] ListQuestionnaireSchedule();

        /// <summary>
        /// Takes a whole reminder record, as returned by ListInvitationReminders, rather than an id
        /// and a date.
        /// </summary>
        [OperationContract()]
        void UpdateInvitationSentDate(InvitationReminderData ir);

        //
        // Questionnaire Schedule Run methods
        //
        [OperationContract()]
        void CreateQuestionnaireScheduleRun(QuestionnaireScheduleRunData sd);

        [OperationContract()]
        QuestionnaireScheduleRunData ReadQuestionnaireScheduleRun(Guid id);

        [OperationContract()]
        void UpdateQuestionnaireScheduleRun(QuestionnaireScheduleRunData sd);

        /// <summary>
        /// Unlike the other deletes, this one takes the whole run record instead of its Guid.
        /// </summary>
        [OperationContract()]
        void DeleteQuestionnaireScheduleRun(QuestionnaireScheduleRunData sd);

        [OperationContract()]
        QuestionnaireScheduleRunData[] ListQuestionnaireScheduleRun();

        [OperationContract()]
        QuestionnaireScheduleRunData[] ListLastQuestionnaireScheduleRun();
        
        /// <summary>
        /// State is a plain int here, the same type as the State property on
        /// QuestionnaireScheduleRunData, so callers pass raw numbers and no enum.
        /// </summary>
        [OperationContract()]
        QuestionnaireScheduleRunData[] ListQuestionnaireScheduleRunByState(int state);

        /// <summary>
        /// Takes the schedule Guid of the kind that QuestionnaireScheduleRunData keeps in its
        /// QuestionnaireScheduleID.
        /// </summary>
        [OperationContract()]
        QuestionnaireScheduleRunData[] ListQuestionnaireScheduleRunBySchedule(Guid questionnaireScheduleID);
    }
}
