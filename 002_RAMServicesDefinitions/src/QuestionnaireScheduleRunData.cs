/*
 * Serializable record of one questionnaire schedule run: run and schedule Guids, five dates, an
 * int state, a cancel flag, a data string and a template Guid. Every date property stores its
 * value in UTC and returns it in local time. DateTime.MinValue means no date and is kept
 * unconverted in both directions. The type uses [Serializable] and not data contract attributes,
 * so serializers that honor it write the private backing fields: the UTC values, not the local
 * ones, travel between service and client. The schedule contract creates, reads, updates and lists
 * these records.
 */
using System;
using Microsoft.VisualBasic;

namespace RAMServices.Definitions
{
    [Serializable()]
    public class QuestionnaireScheduleRunData
    {
        private System.Guid _ID;
        public System.Guid ID
        {
            get { return this._ID; }
            set { this._ID = value; }
        }

        private System.Guid _QuestionnaireScheduleID;
        public System.Guid QuestionnaireScheduleID
        {
            get { return this._QuestionnaireScheduleID; }
            set { this._QuestionnaireScheduleID = value; }
        }

        /// <summary>
        /// Holds UTC, or new DateTime() for no date, which equals DateTime.MinValue.
        /// </summary>
        private System.DateTime _ReviewStartDate;
        public System.DateTime ReviewStartDate
        {
            // DateTime.Equals compares ticks and ignores Kind, so a MinValue of any kind counts as
            // no date. ToLocalTime treats both Utc and Unspecified kinds as UTC, so a value that
            // lost its kind after serialization still reads correctly. Example: at UTC+2 a stored
            // 08:00 returns 10:00.
            get
            {
                if (Information.IsNothing(_ReviewStartDate))
                    return DateTime.MinValue;
                else
                {
                    if (_ReviewStartDate.Equals(DateTime.MinValue))
                        return DateTime.MinValue;
                    else
                        return _ReviewStartDate.ToLocalTime();
                }
            }
            // MinValue is stored unconverted because converting it would move the marker: at
            // UTC-5, local MinValue would become five hours past MinValue and no longer compare
            // equal. Other values go through ToUniversalTime, which converts Local and Unspecified
            // kinds from local time and leaves Utc unchanged. Example: at UTC+2, setting 10:00
            // stores 08:00.
            set
            {
                if ((Information.IsNothing(value)) || value.Equals(DateTime.MinValue))
                    _ReviewStartDate = new DateTime();
                else
                    _ReviewStartDate = value.ToUniversalTime();
            }
        }

        private System.DateTime _ReviewEndDate;
        /// <summary>
        /// Uses the same UTC storage and MinValue rule as ReviewStartDate.
        /// </summary>
        public System.DateTime ReviewEndDate
        {
            get
            {
                if (Information.IsNothing(_ReviewEndDate))
                    return DateTime.MinValue;
                else
                {
                    if (_ReviewEndDate.Equals(DateTime.MinValue))
                        return DateTime.MinValue;
                    else
                        return _ReviewEndDate.ToLocalTime();
                }
            }
            set
            {
                if ((Information.IsNothing(value)) || value.Equals(DateTime.MinValue))
                    _ReviewEndDate = new DateTime();
                else
                    _ReviewEndDate = value.ToUniversalTime();
            }
        }

        private System.DateTime _ResponseStartDate;
        /// <summary>
        /// Uses the same UTC storage and MinValue rule as ReviewStartDate.
        /// </summary>
        public System.DateTime ResponseStartDate
        {
            get {
                if (Information.IsNothing(_ResponseStartDate))
                    return DateTime.MinValue;
                else
                {
                    if (_ResponseStartDate.Equals(DateTime.MinValue))
                        return DateTime.MinValue;
                    else
                        return _ResponseStartDate.ToLocalTime();
                }
            }
            set
            {
                if ((Information.IsNothing(value)) || value.Equals(DateTime.MinValue))
                    _ResponseStartDate = new DateTime();
                else
                    _ResponseStartDate = value.ToUniversalTime();
            }
        }

        private System.DateTime _ResponseEndDate;
        /// <summary>
        /// Uses the same UTC storage and MinValue rule as ReviewStartDate.
        /// </summary>
        public System.DateTime ResponseEndDate
        {
            get
            {
                if (Information.IsNothing(_ResponseEndDate))
                    return DateTime.MinValue;
                else
                {
                    if (_ResponseEndDate.Equals(DateTime.MinValue))
                        return DateTime.MinValue;
                    else
                        return _ResponseEndDate.ToLocalTime();
                }
            }
            set
            {
                if ((Information.IsNothing(value)) || value.Equals(DateTime.MinValue))
                    _ResponseEndDate = new DateTime();
                else
                    _ResponseEndDate = value.ToUniversalTime();
            }        
        }

        private System.DateTime _ReminderDate;
        /// <summary>
        /// Uses the same UTC storage and MinValue rule as ReviewStartDate.
        /// </summary>
        public System.DateTime ReminderDate
        {
            get {
                if (Information.IsNothing(_ReminderDate))
                    return DateTime.MinValue;
                else
                {
                    if (_ReminderDate.Equals(DateTime.MinValue))
                        return DateTime.MinValue;
                    else
                        return _ReminderDate.ToLocalTime();
                }
            }
            set
            {
                if ((Information.IsNothing(value)) || value.Equals(DateTime.MinValue))
                    _ReminderDate = new DateTime();
                else
                    _ReminderDate = value.ToUniversalTime();
            }  
        }

        private System.Int32 _State;
        /// <summary>
        /// A plain int, the same type that ListQuestionnaireScheduleRunByState takes.
        /// </summary>
        public System.Int32 State
        {
            get { return this._State; }
            set { this._State = value; }
        }

        private System.Boolean _IsCancelled;
        public System.Boolean IsCancelled
        {
            get { return this._IsCancelled; }
            set { this._IsCancelled = value; }
        }

        private System.String _Data;
        public System.String Data
        {
            get { return this._Data; }
            set { this._Data = value; }
        }

        private System.Guid _TemplateId;
        public System.Guid TemplateId
        {
            get { return this._TemplateId; }
            set { this._TemplateId = value; }
        }

    }
}
