/*
 * Serializable message for a schedule run: the run's Guid, an int state starting at zero, and the
 * text.
 */
using System;

namespace RAMServices.Definitions
{
    [Serializable()]
    public class QuestionnaireScheduleRunMessageData
    {
        public Guid QuestionnaireScheduleRunID = new Guid();
        public int State = 0;
        public string Message;
    }
}
