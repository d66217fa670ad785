/*
 * Defines serializable data carriers for questions, answers, responses, evidence and schedules.
 * The first six types expose plain public fields with no logic. The three schedule types wrap
 * their fields in properties: ScheduleData and QuestionnaireScheduleData keep their dates in UTC
 * and read them back in local time, and several optional dates treat DateTime.MinValue as unset
 * and pass it through unchanged.
 */
using System;
using System.Collections.Generic;

namespace RAMServices.Definitions
{
    /// <summary>
    /// Choice and Weight are both kept as strings; nothing here parses or checks the weight.
    /// </summary>
    [Serializable()]
    public class WebAnswer
    {
        public string Choice;
        public string Weight;
    }

    /// <summary>
    /// Identifies a question by its question and module GUIDs, held as strings rather than Guid
    /// values.
    /// </summary>
    [Serializable()]
    public class WebQuestionIndentity
    {
        public string QuestionGuid;
        public string ModuleGuid;
    }

    /// <summary>
    /// Question details with its module, creator and answer list; ListOfAnswers stays null and
    /// CreatedDate DateTime.MinValue until assigned.
    /// </summary>
    [Serializable()]
    public class WebQuestionData
    {
        public string QuestionGuid;
        public string QuestionText;
        public string ModuleGuid;
        public string ModuleName;
        public string Description;
        public string Weight;
        public string ParentGroup;
        public DateTime CreatedDate;
        public string CreatedBy;
        public List<WebAnswer> ListOfAnswers;
    }

    /// <summary>
    /// Describes one response session; all identifiers are strings, and Target, Attesters and
    /// Properties are single strings whose format this type does not define.
    /// </summary>
    [Serializable()]
    public class WebResponseData
    {
        public bool IsGroup;
        public string OrgGUID;
        public string InvitationGroupGUID;
        public string SessionGuid;
        public string ModuleGuid;
        public string UserName;
        public int AnswerCount;
        public string Target;
        public string Attesters;
        public string Properties;
    }

    /// <summary>
    /// Question metadata including module, properties and importance, all strings apart from the
    /// creation date.
    /// </summary>
    [Serializable()]
    public class QuestionProperties
    {
        public string ModuleGuid;
        public string ModuleName;
        public string QuestionGuid;
        public string QuestionText;
        public string Properties;
        public string Importance;
        public DateTime CreatedDate;
        public string CreatedBy;
    }

    /// <summary>
    /// One evidence record: who answered, the question's metadata, the answer and severity;
    /// QuestionData is null until assigned.
    /// </summary>
    [Serializable()]
    public class WebEvidenceData
    {
        public string UserName;
        public QuestionProperties QuestionData;
        public string Answer;
        public string Severity;
        /// <summary>
        /// TimeStamp is stored exactly as given, with none of the UTC conversion the schedule types
        /// below apply.
        /// </summary>
        public DateTime TimeStamp;
        public string Target;
        public string Attesters;
    }

    /// <summary>
    /// Schedule definition whose dates are kept in UTC internally and exposed in local time; the
    /// timing values are plain integers stored without checks.
    /// </summary>
    [Serializable()]
    public class ScheduleData
    {
        public Guid ID
        {
            get
            {
                return _ID;
            }
            set
            {
                _ID = value;
            }
        }

        public DateTime CreationDate
        {
            get
            {
                // Reads the stored UTC value as local time: 07:00 UTC reads as 09:00 in a UTC+2
                // zone. An unset field has Kind Unspecified, which ToLocalTime treats as UTC, so
                // in that zone it reads as two hours past DateTime.MinValue.
                return _CreatedDate.ToLocalTime();
            }
            set
            {
                // ToUniversalTime leaves a Utc-kind value unchanged and treats Local or
                // Unspecified as local time, so 09:00 set in UTC+2 is stored as 07:00.
                _CreatedDate = value.ToUniversalTime();
            }
        }

        public DateTime ModificationDate
        {
            get
            {
                // Same UTC-to-local conversion as CreationDate.
                return _ModifiedDate.ToLocalTime();
            }
            set
            {
                _ModifiedDate = value.ToUniversalTime();
            }
        }

        public string CreatedBy
        {
            get
            {
                return _CreatedBy;
            }
            set
            {
                _CreatedBy = value;
            }
        }

        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
            }
        }

        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                _Description = value;
            }
        }

        /// <summary>
        /// ReviewPeriod and ReviewPeriodUnit are raw integers; this type attaches no meaning or
        /// range to the unit value.
        /// </summary>
        public int ReviewPeriod
        {
            get
            {
                return _ReviewPeriod;
            }
            set
            {
                _ReviewPeriod = value;
            }
        }

        public int ReviewPeriodUnit
        {
            get
            {
                return _ReviewPeriodUnit;
            }
            set
            {
                _ReviewPeriodUnit = value;
            }
        }

        /// <summary>
        /// The three day offsets are stored as given; no check ties them to the review period or to
        /// each other.
        /// </summary>
        public int ResponseStartsAfterReviewStartInDays
        {
            get
            {
                return _ResponseStartsAfterReviewStartInDays;
            }
            set
            {
                _ResponseStartsAfterReviewStartInDays = value;
            }
        }

        public int ResponseEndsBeforeReviewEndInDays
        {
            get
            {
                return _ResponseEndsBeforeReviewEndInDays;
            }
            set
            {
                _ResponseEndsBeforeReviewEndInDays = value;
            }
        }

        public int ReminderBeforeResponseEndInDays
        {
            get
            {
                return _ReminderBeforeResponseEndInDays;
            }
            set
            {
                _ReminderBeforeResponseEndInDays = value;
            }
        }

        /// <summary>
        /// Data is a free-form string passed through unchanged.
        /// </summary>
        public string Data
        {
            get
            {
                return _Data;
            }
            set
            {
                _Data = value;
            }
        }

        /// <summary>
        /// With [Serializable], field-based serialization such as binary formatting copies these
        /// private fields, so the dates travel in their stored UTC form.
        /// </summary>
        private Guid _ID;
        private DateTime _CreatedDate;
        private DateTime _ModifiedDate;
        private string _CreatedBy;
        private string _Name;
        private string _Description;
        private int _ReviewPeriod;
        private int _ReviewPeriodUnit;
        private int _ResponseStartsAfterReviewStartInDays;
        private int _ResponseEndsBeforeReviewEndInDays;
        private int _ReminderBeforeResponseEndInDays;
        private string _Data;
    }

    /// <summary>
    /// Tracks reminder settings for one invitation; unlike the other schedule types its dates are
    /// stored and returned without time zone conversion.
    /// </summary>
    [Serializable()]
    public class InvitationReminderData
    {
        public Guid InvitationId
        {
            get
            {
                return _InvitationId;
            }
            set
            {
                _InvitationId = value;
            }
        }

        public int ReminderDaysBeforeDueDate
        {
            get
            {
                return _ReminderDaysBeforeDueDate;
            }
            set
            {
                _ReminderDaysBeforeDueDate = value;
            }
        }

        public DateTime LastReminderSentDate
        {
            get
            {
                // DateTime.Equals compares ticks only, ignoring Kind, so a MinValue of any Kind
                // counts as unset and comes back as DateTime.MinValue.
                if (_LastReminderSentDate.Equals(DateTime.MinValue))
                {
                    return DateTime.MinValue;
                }
                else
                {
                    return _LastReminderSentDate;
                }
            }
            set
            {
                if (value.Equals(DateTime.MinValue))
                {
                    _LastReminderSentDate = default(DateTime);
                }
                else
                {
                    _LastReminderSentDate = value;
                }
            }
        }

        public DateTime ExpirationDate
        {
            get
            {
                // Same MinValue handling as LastReminderSentDate, again with no UTC or local
                // conversion.
                if (_ExpirationDate.Equals(DateTime.MinValue))
                {
                    return DateTime.MinValue;
                }
                else
                {
                    return _ExpirationDate;
                }
            }
            set
            {
                if (value.Equals(DateTime.MinValue))
                {
                    _ExpirationDate = default(DateTime);
                }
                else
                {
                    _ExpirationDate = value;
                }
            }
        }

        /// <summary>
        /// These backing fields are public, so callers and field-based serializers can reach them
        /// directly, bypassing the property logic above.
        /// </summary>
        public Guid _InvitationId;
        public int _ReminderDaysBeforeDueDate;
        public DateTime _ExpirationDate;
        public DateTime _LastReminderSentDate;
    }

    /// <summary>
    /// Links a questionnaire to a schedule with its own dates, flags, free-form data and template
    /// GUID; dates are kept in UTC and shown in local time.
    /// </summary>
    [Serializable()]
    public class QuestionnaireScheduleData
    {
        public Guid ID
        {
            get
            {
                return _ID;
            }
            set
            {
                _ID = value;
            }
        }

        public Guid QuestionnaireID
        {
            get
            {
                return _QuestionnaireID;
            }
            set
            {
                _QuestionnaireID = value;
            }
        }

        public Guid ScheduleID
        {
            get
            {
                return _ScheduleID;
            }
            set
            {
                _ScheduleID = value;
            }
        }

        public DateTime CreationDate
        {
            get
            {
                return _CreatedDate.ToLocalTime();
            }
            set
            {
                _CreatedDate = value.ToUniversalTime();
            }
        }

        public DateTime ModificationDate
        {
            get
            {
                return _ModifiedDate.ToLocalTime();
            }
            set
            {
                _ModifiedDate = value.ToUniversalTime();
            }
        }

        public DateTime ExpirationDate
        {
            get
            {
                // The MinValue check keeps an unset date out of the time zone conversion: without
                // it, a stored default would read back in a UTC+2 zone as two hours past MinValue
                // and no longer equal DateTime.MinValue.
                if (_ExpirationDate.Equals(DateTime.MinValue))
                {
                    return DateTime.MinValue;
                }
                else
                {
                    return _ExpirationDate.ToLocalTime();
                }
            }
            set
            {
                // Setting MinValue stores the zero-tick default; any other value is converted to
                // UTC, so 09:00 in UTC+2 is stored as 07:00 and reads back as 09:00.
                if (value.Equals(DateTime.MinValue))
                {
                    _ExpirationDate = default(DateTime);
                }
                else
                {
                    _ExpirationDate = value.ToUniversalTime();
                }
            }
        }

        public string CreatedBy
        {
            get
            {
                return _CreatedBy;
            }
            set
            {
                _CreatedBy = value;
            }
        }

        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
            }
        }

        public DateTime NextReviewStartDate
        {
            get
            {
                // Same MinValue guard and UTC-to-local round trip as ExpirationDate.
                if (_NextReviewStartDate.Equals(DateTime.MinValue))
                {
                    return DateTime.MinValue;
                }
                else
                {
                    return _NextReviewStartDate.ToLocalTime();
                }
            }
            set
            {
                if (value.Equals(DateTime.MinValue))
                {
                    _NextReviewStartDate = default(DateTime);
                }
                else
                {
                    _NextReviewStartDate = value.ToUniversalTime();
                }
            }
        }

        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                _Description = value;
            }
        }

        /// <summary>
        /// IsRepeat and IsCancelled default to false; nothing in this type acts on them.
        /// </summary>
        public bool IsRepeat
        {
            get
            {
                return _IsRepeat;
            }
            set
            {
                _IsRepeat = value;
            }
        }

        public bool IsCancelled
        {
            get
            {
                return _IsCancelled;
            }
            set
            {
                _IsCancelled = value;
            }
        }

        public string Data
        {
            get
            {
                return _Data;
            }
            set
            {
                _Data = value;
            }
        }

        /// <summary>
        /// TemplateId stays Guid.Empty until assigned.
        /// </summary>
        public Guid TemplateId
        {
            get
            {
                return _TemplateId;
            }
            set
            {
                _TemplateId = value;
            }
        }

        /// <summary>
        /// Private backing fields; the dates here hold either UTC values or the zero-tick default.
        /// </summary>
        private Guid _ID;
        private Guid _QuestionnaireID;
        private Guid _ScheduleID;
        private DateTime _CreatedDate;
        private DateTime _ModifiedDate;
        private DateTime _ExpirationDate;
        private string _CreatedBy;
        private string _Name;
        private DateTime _NextReviewStartDate;
        private string _Description;
        private bool _IsRepeat;
        private bool _IsCancelled;
        private string _Data;
        private Guid _TemplateId;
    }
}
