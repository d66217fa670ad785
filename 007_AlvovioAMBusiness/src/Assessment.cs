/*
 * Keeps an assessment as a CSLA business object whose rows are read and written through RAM stored
 * procedures, with ProceduralAssessment standing for the asset compliance type and UserAssessment
 * for every other type. Static entry points fetch or rebuild the right subclass and then call
 * virtual methods such as SendInvitations, UpdateAssessment and GetInvitationInfo, which throw
 * NotSupportedException here and so must be overridden. Insert and update write the assessment row
 * first and then save the lazily created invitation list. Invitation settings travel as XML in an
 * invitation template, and a due date is stored as the last second of its day and turned back on
 * read.
 */
using System;
using System.Linq;
using System.Text;
using Csla;
using Csla.Data;
using System.Data.SqlClient;
using System.Data;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Xml.Xsl;
using Alvovio.Logging;
using System.ServiceModel;
using Alvovio.AM.Business.Utils;
using System.IO;
using RAM.AssetSystemLib;
using System.Security.Cryptography;
using RAMServices.Client;
using RAMServices.Definitions;
using System.Security.Cryptography.X509Certificates;
using Alvovio.AM.Business.AMAssetSystem;
using Alvovio.AM.Business.DTO;
using System.Net.Mail;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// Base class for Assessment entity.
    /// </summary>
    [Serializable]
    public class Assessment : BusinessBase<Assessment>
    {
        #region Constructors

        /// <summary>
        /// Public parameterless constructor; GetAssessmentForAssessmentList and the static
        /// SendInvitations build subclasses with new rather than through the data portal, so those
        /// objects skip Create_Impl and keep type defaults, including an empty AssessmentId, until
        /// their fields are set.
        /// </summary>
        public Assessment()
        {
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Goes through the CSLA data portal, which ends in DataPortal_Create, so the result is a
        /// new root object with a fresh AssessmentId from Create_Impl. It is a plain Assessment,
        /// whose SendInvitations and related methods throw; NewUserAssessment or
        /// NewProceduralAssessment give the subclass types.
        /// </summary>
        public static Assessment NewAssessment()
        {
            return DataPortal.Create<Assessment>();
        }

        /// <summary>
        /// Builds one list item from the current reader row, with the reader already positioned by
        /// the caller. The type byte is read first because it decides the subclass: AssetCompliance
        /// gives a ProceduralAssessment, and every other value gives a UserAssessment.
        /// </summary>
        internal static Assessment GetAssessmentForAssessmentList(SafeDataReader dr)
        {
            AssessmentType type = (AssessmentType)dr.GetByte("AssessmentType");
            Assessment assessment;
            
            if (type == AssessmentType.AssetCompliance)
                assessment = new ProceduralAssessment();
            else
                assessment = new UserAssessment();

            // Set before Fetch, which loads the same column again from the row.
            assessment.AssessmentType = type;
            // Marking as child first lets the parent list own saving, and MarkOld after loading
            // clears the new and dirty flags, including the change made by the type setter above,
            // so a later save runs Child_Update instead of Child_Insert.
            assessment.MarkAsChild();
            assessment.Fetch(dr);
            assessment.MarkOld();
            // LoadProperty in Fetch does not run rules, so they are checked once here to give the
            // item its validity state.
            assessment.BusinessRules.CheckRules();
            return assessment;
        }

        /// <summary>
        /// The data portal routes a Guid criterion to DataPortal_Fetch(Guid). When no row matches,
        /// the object comes back with default values and an empty AssessmentId rather than an
        /// error.
        /// </summary>
        public static Assessment GetAssessment(Guid assessmentId)
        {
            return DataPortal.Fetch<Assessment>(assessmentId);
        }
        
        /// <summary>
        /// Deletes by id without loading the object first; the data portal calls
        /// DataPortal_Delete(Guid).
        /// </summary>
        public static void DeleteAssessment(Guid assessmentId)
        {
            DataPortal.Delete<Assessment>(assessmentId);
        }

        #endregion

        #region Common Methods

        /// <summary>
        /// Child counterpart of NewAssessment; CreateChild runs Child_Create, so the object is
        /// marked as a child and its parent saves it.
        /// </summary>
        internal static Assessment NewChildAssessment()
        {
            return DataPortal.CreateChild<Assessment>();
        }

        /// <summary>
        /// RunLocal keeps creation on the calling machine, since only in-memory defaults are set
        /// and no database access takes place. MarkAsChild follows Create_Impl so the defaults are
        /// loaded before the child flag and the base handling are applied.
        /// </summary>
        [RunLocal]
        protected override void Child_Create()
        {
            this.Create_Impl();
            this.MarkAsChild();
            base.Child_Create();
        }

        /// <summary>
        /// Root creation with the same defaults as Child_Create, without the child flag.
        /// </summary>
        [RunLocal]
        protected override void DataPortal_Create()
        {
            this.Create_Impl();
            base.DataPortal_Create();
        }

        /// <summary>
        /// Virtual so subclasses can add their own defaults; an override calls this to get the new
        /// Guid. Name, type and the two dates are not touched here and stay at their type defaults.
        /// </summary>
        protected virtual void Create_Impl()
        {
            //calling load property to avoid firing rules as business rules is not yet called
            LoadProperty<Guid>(AssessmentIdProperty, Guid.NewGuid());
            LoadProperty<String>(CreatedByProperty, null);
            LoadProperty<String>(ModifiedByProperty, null);
            LoadProperty<String>(VersionProperty, null);
            LoadProperty<Nullable<DateTime>>(DueDateProperty, null);
            LoadProperty<Nullable<int>>(ReminderDaysBeforeDueDateProperty, null);
            LoadProperty<byte>(NumberOfExtraChancesProperty, 0);
            var eArgs = new DataPortalHookArgs();
        }

        /// <summary>
        /// Called by the data portal when a parent collection saves this child after it was marked
        /// deleted. An empty AssessmentId is sent as DBNull rather than as the empty Guid.
        /// </summary>
        private void Child_DeleteSelf()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.DeleteAssessment", mgr.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@AssessmentId", ReadProperty<Guid>(AssessmentIdProperty).Equals(Guid.Empty) ? DBNull.Value
                        : (object)ReadProperty<Guid>(AssessmentIdProperty)).DbType = DbType.Guid;
                    DataPortalHookArgs eArgs = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Checks the caller's role before any database work, then reads the single row the
        /// procedure returns. Rules are checked after the connection is released, because
        /// LoadProperty skips them.
        /// </summary>
        protected void DataPortal_Fetch(Guid assessmentId)
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetAssessment", mgr.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@AssessmentId", assessmentId).DbType = DbType.Guid;
                    var eArgs = new DataPortalHookArgs(cmd, assessmentId);
                    Fetch(cmd);
                }
            }
            BusinessRules.CheckRules();
        }

        /// <summary>
        /// Only the first row is used; with no row the properties keep their type defaults, so
        /// callers test for an empty AssessmentId to spot a missing record.
        /// </summary>
        private void Fetch(SqlCommand cmd)
        {
            using (SafeDataReader dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                if (dr.Read())
                {
                    Fetch(dr);
                }
            }
        }

        /// <summary>
        /// Reuses the by-id delete with this object's current AssessmentId, so the role check and
        /// stored procedure are the same as for DeleteAssessment.
        /// </summary>
        protected override void DataPortal_DeleteSelf()
        {
            this.DataPortal_Delete(AssessmentId);
        }

        /// <summary>
        /// Unlike Child_DeleteSelf, the id is always sent as a Guid, even when it is empty.
        /// </summary>
        protected void DataPortal_Delete(Guid assessmentId)
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.DeleteAssessment", mgr.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@AssessmentId", assessmentId).DbType = DbType.Guid;
                    var eArgs = new DataPortalHookArgs(cmd, assessmentId);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Each registration binds a property to CSLA's field manager; the string is the friendly
        /// name shown in rule and error messages.
        /// </summary>
        public static readonly PropertyInfo<Guid> AssessmentIdProperty = RegisterProperty<Guid>(p => p.AssessmentId, "Assessment Id");
        public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(p => p.Name, "Name");
        public static readonly PropertyInfo<AssessmentType> AssessmentTypeProperty = RegisterProperty<AssessmentType>(p => p.AssessmentType, "Assessment Type");
        public static readonly PropertyInfo<DateTime> CreatedDateProperty = RegisterProperty<DateTime>(p => p.CreatedDate, "Created Date");
        public static readonly PropertyInfo<string> CreatedByProperty = RegisterProperty<string>(p => p.CreatedBy, "Created By");
        public static readonly PropertyInfo<DateTime> ModifiedDateProperty = RegisterProperty<DateTime>(p => p.ModifiedDate, "Modified Date");
        public static readonly PropertyInfo<string> ModifiedByProperty = RegisterProperty<string>(p => p.ModifiedBy, "Modified By");
        public static readonly PropertyInfo<string> VersionProperty = RegisterProperty<string>(p => p.Version, "Version");
        public static readonly PropertyInfo<bool?> EnableDelegationProperty = RegisterProperty<bool?>(p => p.EnableDelegation, "Enable Delegation");
        public static readonly PropertyInfo<byte?> AssetAttesterTypeProperty = RegisterProperty<byte?>(p => p.AssetAttesterType, "Asset Attester Type");
        public static readonly PropertyInfo<decimal?> MinimumPassingPercentageProperty = RegisterProperty<decimal?>(p => p.MinimumPassingPercentage, "Minimum Passing Percentage");
        public static readonly PropertyInfo<byte> NumberOfExtraChancesProperty = RegisterProperty<byte>(p => p.NumberOfExtraChances, "Number Of Extra Chances");
        public static readonly PropertyInfo<DateTime?> DueDateProperty = RegisterProperty<DateTime?>(p => p.DueDate, "Due Date");
        public static readonly PropertyInfo<int?> ReminderDaysBeforeDueDateProperty = RegisterProperty<int?>(p => p.ReminderDaysBeforeDueDate, "ReminderDays Before DueDate ");
        public static readonly PropertyInfo<Guid> DocumentIdProperty = RegisterProperty<Guid>(p => p.DocumentId, "Document Id");
        public static readonly PropertyInfo<int> QuestionCountProperty = RegisterProperty<int>(p => p.QuestionCount, "Question Count");
        public static readonly PropertyInfo<bool> ShowOnlyAfterLastAttemptCheckedProperty = RegisterProperty<bool>(p => p.ShowOnlyAfterLastAttemptChecked, "Show Only After Last Attempt Checked");
        public static readonly PropertyInfo<EmailPriority?> EmailNotificationPriorityProperty = RegisterProperty<EmailPriority?>(p => p.EmailNotificationPriority, "EmailNotification Priority");
        public static readonly PropertyInfo<string> EmailTemplateNameProperty = RegisterProperty<string>(p => p.EmailTemplateName, "EmailTemplate Name");
        public static readonly PropertyInfo<string> WelcomeTextProperty = RegisterProperty<string>(p => p.WelcomeText, "Welcome Text");
        /// <summary>
        /// This field backs AreSectionsAssigned and maps to the AreSectionsAssigned column and
        /// parameter.
        /// </summary>
        public static readonly PropertyInfo<bool> AssignedSectionProperty = RegisterProperty<bool>(p => p.AreSectionsAssigned, "Are Assigned Sections");
        /// <summary>
        /// Registered with a plain PropertyInfo rather than through a lambda; InvitationsList loads
        /// it on first access, and the same list is also kept in _invitationsList, which is what
        /// callers read.
        /// </summary>
        public static readonly PropertyInfo<invitationsList> QuestionListProperty = RegisterProperty<invitationsList>(typeof(Assessment), new PropertyInfo<invitationsList>("invitationsList Object"));

        public Guid AssessmentId
        {
            get { return GetProperty(AssessmentIdProperty); }
            set { SetProperty(AssessmentIdProperty, value); }
        }

        public string Name
        {
            get { return GetProperty(NameProperty); }
            set { SetProperty(NameProperty, value); }
        }

        public AssessmentType AssessmentType
        {
            get { return GetProperty(AssessmentTypeProperty); }
            set { SetProperty(AssessmentTypeProperty, value); }
        }

        public DateTime CreatedDate
        {
            get { return GetProperty(CreatedDateProperty); }
            set { SetProperty(CreatedDateProperty, value); }
        }

        public string CreatedBy
        {
            get { return GetProperty(CreatedByProperty); }
            set { SetProperty(CreatedByProperty, value); }
        }

        public DateTime ModifiedDate
        {
            get { return GetProperty(ModifiedDateProperty); }
            set { SetProperty(ModifiedDateProperty, value); }
        }

        public string ModifiedBy
        {
            get { return GetProperty(ModifiedByProperty); }
            set { SetProperty(ModifiedByProperty, value); }
        }

        public string Version
        {
            get { return GetProperty(VersionProperty); }
            set { SetProperty(VersionProperty, value); }
        }

        public bool? EnableDelegation
        {
            get { return GetProperty(EnableDelegationProperty); }
            set { SetProperty(EnableDelegationProperty, value); }
        }

        public byte? AssetAttesterType
        {
            get { return GetProperty(AssetAttesterTypeProperty); }
            set { SetProperty(AssetAttesterTypeProperty, value); }
        }

        public decimal? MinimumPassingPercentage
        {
            get { return GetProperty(MinimumPassingPercentageProperty); }
            set { SetProperty(MinimumPassingPercentageProperty, value); }
        }

        public byte NumberOfExtraChances
        {
            get { return GetProperty(NumberOfExtraChancesProperty); }
            set { SetProperty(NumberOfExtraChancesProperty, value); }
        }

        public DateTime? DueDate
        {
            get { return GetProperty(DueDateProperty); }
            set { SetProperty(DueDateProperty, value); }
        }

        public int? ReminderDaysBeforeDueDate
        {
            get { return GetProperty(ReminderDaysBeforeDueDateProperty); }
            set { SetProperty(ReminderDaysBeforeDueDateProperty, value); }
        }

        public Guid DocumentId
        {
            get { return GetProperty(DocumentIdProperty); }
            set { SetProperty(DocumentIdProperty, value); }
        }

        public int QuestionCount
        {
            get { return GetProperty(QuestionCountProperty); }
            set { SetProperty(QuestionCountProperty, value); }
        }

        public bool ShowOnlyAfterLastAttemptChecked
        {
            get { return GetProperty(ShowOnlyAfterLastAttemptCheckedProperty); }
            set { SetProperty(ShowOnlyAfterLastAttemptCheckedProperty, value); }
        }

        public EmailPriority? EmailNotificationPriority
        {
            get { return GetProperty(EmailNotificationPriorityProperty); }
            set { SetProperty(EmailNotificationPriorityProperty, value); }
        }

        public string EmailTemplateName
        {
            get { return GetProperty(EmailTemplateNameProperty); }
            set { SetProperty(EmailTemplateNameProperty, value); }
        }

        public string WelcomeText
        {
            get { return GetProperty(WelcomeTextProperty); }
            set { SetProperty(WelcomeTextProperty, value); }
        }

        public bool AreSectionsAssigned
        {
            get { return GetProperty(AssignedSectionProperty); }
            set { SetProperty(AssignedSectionProperty, value); }
        }

        /// <summary>
        /// Gets the field value
        /// </summary>
        public invitationsList InvitationsList
        {
            // Creates an empty list the first time it is read and registers it with the field
            // manager; a fetched assessment also starts with an empty list, so invitations already
            // in the database are not loaded here.
            get
            {
                if (!FieldManager.FieldExists(QuestionListProperty))
                {
                    if (IsNew)
                    {
                        _invitationsList = invitationsList.NewinvitationsList();
                    }
                    else
                    {
                        _invitationsList = invitationsList.NewinvitationsList();
                    }
                    LoadProperty(QuestionListProperty, _invitationsList);
                }
                // Returns the backing field; SaveProperties assigns the saved list to that field,
                // and this getter returns whatever it holds.
                return _invitationsList;
            }
        }
        /// <summary>
        /// Stays null until InvitationsList is first read, which IsInvitationAlreadyAddedToList and
        /// SaveProperties use to tell that no invitation was added.
        /// </summary>
        private invitationsList _invitationsList;


        /// <summary>
        /// Gets and sets Schedule values
        /// </summary>
        public ScheduleInfo ScheduelInfo
        {
            get;
            set;
        }

        /// <summary>
        /// Gets and sets Invitation template id table
        /// </summary>
        public Guid InvitationTemplateID
        {
            get;
            set;
        }

        #endregion

        #region Business Methods

        /// <summary>
        /// Writes only the status through its own procedure, without the role check used by the
        /// data portal methods. The status is typed as Int16, so values must lie between -32768 and
        /// 32767.
        /// </summary>
        protected void UpdateAssessmentStatus(Guid assessmentId, int status)
        {
            using (var mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.UpdateAssessmentStatus", mgr.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@AssessmentId", assessmentId).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@Status", status).DbType = DbType.Int16;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        #endregion

        #region Shared methods used by UserAssessment and ProceduralAssessment

        /// <summary>
        /// Asks the storage service to send notification mails for this assessment and returns at
        /// once when notifications are off. A reply marked unsuccessful is logged and the method
        /// returns without throwing, while an exception from the client is logged and rethrown.
        /// </summary>
        protected void SendInvitationMailNotifications(InvitationInfo invitationInfo)
        {
            if (!(invitationInfo.SendEmailNotifications))
                return;

            Logger.Instance.Verbose("Sending mail notifications for assessment : {0}", this.AssessmentId);

            try
            {
                RAMClient client = new RAMClient();
                ReturnType returnType =
                    client.StorageService.SendEmails(this.AssessmentId, EmailTemplateType.Notification,
                                                     GetEmailPriority(
                                                         invitationInfo.EmailNotificationPriority));
                if (!returnType.IsSuccessful) 
                {
                    Exception ex = new Exception("Mail Notification sending was unsuccessful");
                    Logger.Instance.Error(ex, "An error ocurred while sending invitaion mail notifications");
                    return;
                }
            }
            catch (Exception e)
            {
                // Log
                Logger.Instance.Error(e, "An error ocurred while sending invitation mail notifications");
                throw;
            }
            // Reached only when the service reported success.
            Logger.Instance.Verbose("Completed sending mail notifications for assessment : {0}", this.AssessmentId);
        }

        /// <summary>
        /// Maps the priority to the text passed to the service; Normal and any value not listed
        /// both give "Normal", so (EmailPriority)99 also yields "Normal".
        /// </summary>
        private string GetEmailPriority(EmailPriority emailPriority)
        {
            switch (emailPriority)
            {
                case EmailPriority.Low:
                    return("Low");

                case EmailPriority.High:
                    return("High");

                case EmailPriority.Normal:
                default:
                    return("Normal");
            }
        }

        /// <summary>
        /// Moves every invitation of this assessment to the expiration date in invitationInfo
        /// through a stored procedure and returns true on success. A failure is logged with its
        /// original exception, and the exception then thrown carries only a message with the
        /// assessment id.
        /// </summary>
        protected virtual bool UpdateInvitaions(InvitationInfo invitationInfo)
        {
            string message;
            try
            {
                // update all invitations, expiration date for the assessment
                Business.ExecuteStoredProcedure.UpdateInvitationsExpirationDateForAssessment(
                    new ExecuteStoredProcedure.SPCriteria(
                        ExecuteStoredProcedure.SPCriteriaType.UpdateInvitationsExpirationDateForAssessment)
                    {
                        AssessmentId = this.AssessmentId,
                        DateValue = invitationInfo.ExpirationDate
                    });
                return true;
            }
            catch (Exception e)
            {
                message = string.Format("Failed to update invitations for Assessment Id - {0}", this.AssessmentId);
                Logger.Instance.Error(e);
                throw new Exception(message);
            }
        }

        /// <summary>
        /// Appends a new invitation to InvitationsList, creating the list if needed, and fills it
        /// from this assessment and invitationInfo; nothing is written until the list is saved in
        /// SaveProperties. The creator also stands as modifier, both timestamps are UTC now,
        /// delegation follows EnableDelegation with null meaning false, and an empty template name
        /// becomes "default".
        /// </summary>
        protected virtual invitations AddNewInvitation(InvitationInfo invitationInfo, Guid? invitationGroupGuid, UserInfo userInfo)
        {
            invitations onvitation = this.InvitationsList.AddNew();
            onvitation.AssessmentId = this.AssessmentId;
            onvitation.InvitationName = this.Name;

            // The invitee is found or created from userInfo, and a group invitee is flagged both
            // on that user and on the invitation.
            onvitation.User = GetUserFromUserInfo(userInfo);
            onvitation.CreatedBy = this.CreatedBy;
            onvitation.CreatedDate = DateTime.UtcNow;
            onvitation.ModifiedBy = this.CreatedBy;
            onvitation.ModifiedDate = DateTime.UtcNow;
            onvitation.IsGroup = (userInfo.UserInfoType == UserInfoType.Group);
            onvitation.NumOfChances = (int)invitationInfo.NumOfExtraChances;
            onvitation.ExpirationDate = invitationInfo.ExpirationDate;
            onvitation.CanDelegate = (this.EnableDelegation) ?? false;
            onvitation.AnsweredCount = (int)invitationInfo.AnsweredCount;
            onvitation.ReminderDaysBeforeDueDate = this.ReminderDaysBeforeDueDate;
            onvitation.IsDelegated = false;
            onvitation.EmailTemplateName = (String.IsNullOrEmpty(invitationInfo.EmailTemplateName) ? "default" : invitationInfo.EmailTemplateName);
            onvitation.InvitationTemplateGUID = this.InvitationTemplateID;
            // The sender is looked up by SenderSID on each call, and only its UserGUID is kept on
            // the invitation.
            users user = users.Getusers(invitationInfo.SenderSID);
            onvitation.SentBy = user.UserGUID;
            onvitation.AssignedQuestionCount = invitationInfo.AssignedQuestionCount;
            onvitation.AssignedQuestionnaireCount = invitationInfo.AssignedQuestionnaireCount;
            onvitation.IsEntireQuestionnaireAssigned = invitationInfo.IsEntireQuestionnaireAssigned;
            return onvitation;
        }

        /// <summary>
        /// Creates and saves an empty schedule stamped with the given creator and date, and returns
        /// its new id. Any failure is logged with the exception text inside the message and
        /// rethrown as a new exception with that same message.
        /// </summary>
        private Guid CreateNewSchedule(DateTime createdDate, string createdBy)
        {
            string message;
            try
            {
                Schedule newSchedule = Schedule.NewSchedule();
                newSchedule.CreatedBy = createdBy;
                newSchedule.CreationDate = createdDate;
                newSchedule.ModificationDate = createdDate;
                newSchedule.Save();
                return (newSchedule.ID);
            }
            catch (Exception e)
            {
                message = string.Format("Failed to create schedule, Exception: {0}", e);
                Logger.Instance.Error(message);
                throw new Exception(message);
            }
        }

        /// <summary>
        /// Makes sure this assessment has a questionnaire schedule that runs once at
        /// scheduleDateTime. When the lookup returns an empty id, a schedule is created first, then
        /// a non-repeating questionnaire schedule whose next review start and expiration are both
        /// scheduleDateTime. When one already exists it is saved as fetched, so neither argument is
        /// applied to it.
        /// </summary>
        protected bool CreateAssessmentScheduleRunOnce(Guid invitationTemplateId, DateTime scheduleDateTime)
        {
            string message;
            try
            {
                QuestionnaireSchedule.QuestionnaireScheduleForAssessmentIdCriteria schedulecriteria = new QuestionnaireSchedule.QuestionnaireScheduleForAssessmentIdCriteria(this.AssessmentId);
                QuestionnaireSchedule objQuestionnaireSchedule = QuestionnaireSchedule.GetQuestionnaireSchedule(schedulecriteria);
                if (objQuestionnaireSchedule.ID == Guid.Empty)
                {
                    Guid newScheduleID = CreateNewSchedule(this.CreatedDate, this.CreatedBy);
                    objQuestionnaireSchedule = QuestionnaireSchedule.NewQuestionnaireSchedule();
                    objQuestionnaireSchedule.ScheduleID = newScheduleID;
                    objQuestionnaireSchedule.AssessmentID = this.AssessmentId;
                    // The name embeds CreatedDate formatted with the current culture.
                    objQuestionnaireSchedule.Name = "Assessment Schedule [" + this.CreatedDate.ToString() + "]";
                    objQuestionnaireSchedule.CreatedBy = this.CreatedBy;
                    objQuestionnaireSchedule.CreationDate = this.CreatedDate;
                    objQuestionnaireSchedule.ModificationDate = this.CreatedDate;
                    objQuestionnaireSchedule.IsRepeat = false;
                    objQuestionnaireSchedule.IsCancelled = false;
                    objQuestionnaireSchedule.NextReviewStartDate = scheduleDateTime;
                    objQuestionnaireSchedule.ExpirationDate = scheduleDateTime;
                    objQuestionnaireSchedule.TemplateId = invitationTemplateId;
                }
                objQuestionnaireSchedule.Save();
                return true;
            }
            catch (Exception)
            {
                message = string.Format("Failed to create assessment schedule");
                Logger.Instance.Error(message);
                throw new Exception(message);
            }
        }

        /// <summary>
        /// Overwrites the display name and XML of an existing template and saves it. An empty id
        /// throws, and that exception is caught below and replaced by the generic failure message.
        /// Returns false when no template comes back and true after saving; a null or empty
        /// description keeps the stored one.
        /// </summary>
        protected bool UpdateInvitationTemplate(string displayName, string xmlData,
            Guid invitaionTemplateId, string description = null)
        {
            string message;
            InvitationTemplate invitationTemplate;
            try
            {
                if (invitaionTemplateId == Guid.Empty)
                {
                    throw new Exception("Invitation template cannot be empty");
                }
                invitationTemplate = null;
                if (invitaionTemplateId != Guid.Empty)
                {
                    invitationTemplate = InvitationTemplate.GetInvitationTemplate(invitaionTemplateId);
                }
                if (invitationTemplate == null)
                {
                    return false;
                }
                invitaionTemplateId = invitationTemplate.InvitationTemplateGUID;
                invitationTemplate.DisplayName = displayName;
                if (!string.IsNullOrEmpty(description))
                {
                    invitationTemplate.Description = description;
                }
                invitationTemplate.SerializedList = xmlData;
                invitationTemplate.Save();
                return true;
            }
            catch (Exception e)
            {
                message = string.Format("Failed to create or update invitation Template");
                Logger.Instance.Error(e, message);
                throw new Exception(message);
            }
        }

        /// <summary>
        /// Creates a template and reads its id before Save, so the caller receives the id the new
        /// object was given. A null or empty description is simply not set. Failures are logged and
        /// rethrown under a generic message.
        /// </summary>
        protected Guid CreateInvitationTemplate(string displayName, string xmlData, string description = null)
        {
            Guid invitaionTemplateId = Guid.Empty;
            InvitationTemplate invitationTemplate = null;
            string message;
            try
            {
                invitationTemplate = InvitationTemplate.NewInvitationTemplate();
                invitaionTemplateId = invitationTemplate.InvitationTemplateGUID;
                invitationTemplate.DisplayName = displayName;
                if (!string.IsNullOrEmpty(description))
                {
                    invitationTemplate.Description = description;
                }
                invitationTemplate.SerializedList = xmlData;
                invitationTemplate.Save();
                return invitaionTemplateId;
            }
            catch (Exception)
            {
                message = string.Format("Failed to create or update invitation Template");
                Logger.Instance.Error(message);
                throw new Exception(message);
            }
        }

        /// <summary>
        /// Looks the user up by SID; an empty UserSID on the result is taken to mean no such user,
        /// and a new enabled user at level 3 is created for that SID. New and existing users alike
        /// then get name, display name, email, group flag and modifier refreshed, with a null name
        /// or email stored as an empty string. The object is returned unsaved.
        /// </summary>
        private users GetUserFromUserInfo(UserInfo userInfo)
        {
            users user = users.Getusers(userInfo.SID);

            if (string.IsNullOrWhiteSpace(user.UserSID)) //if the user is new then create new users DO class
            {
                user = users.Newusers();
                user.UserSID = userInfo.SID;
                user.CreatedBy = this.CreatedBy;
                // User dates are strings, so UtcNow is formatted with the current culture.
                user.CreatedDate = DateTime.UtcNow.ToString();
                user.UserLevel = 3;
                user.Comments = userInfo.Comments;
                user.Enabled = true;
            }

            user.UserName = (userInfo.Name == null ? string.Empty : userInfo.Name);
            user.DisplayName = userInfo.DisplayName;
            user.EmailAddress = (userInfo.Email == null ? string.Empty : userInfo.Email);
            user.IsGroup = userInfo.UserInfoType == UserInfoType.Group;
            user.ModifiedDate = DateTime.UtcNow.ToString();
            user.ModifiedBy = this.ModifiedBy;

            //Path is required for enumerating in case of group so save it
            user.DN = userInfo.Path;

            return user;
        }
        
        /// <summary>
        /// Rejects an asset whose owner or owner SID is null, logging and throwing with the asset
        /// id; an empty SID string passes.
        /// </summary>
        protected static void ValidateUserInfo(AssetInfo assetInfo)
        {
            if (assetInfo.Owner == null)
            {
                var message = string.Format("Null owner received in assetinfo {0}", assetInfo.ID);
                Logger.Instance.Error(message);
                throw new Exception(message);
            }
            if (assetInfo.Owner.SID == null)
            {
                var message = string.Format("Null owner SID received in assetinfo {0}", assetInfo.ID);
                Logger.Instance.Error(message);
                throw new Exception(message);
            }
        }

        /// <summary>
        /// Reads the backing field so the check never creates the list, and a null list means
        /// nothing was added. Matching is by exact, case-sensitive SID comparison, which keeps one
        /// user from being invited twice in one pass.
        /// </summary>
        protected bool IsInvitationAlreadyAddedToList(UserInfo userInfo)
        {
            if (_invitationsList == null)
                return false;

            foreach (invitations invitation in _invitationsList)
            {
                if (invitation.User.UserSID == userInfo.SID)
                    return true;
            }
            return false;
        }
        #endregion

        #region static methods
        /// <summary>
        /// Typed factories: the data portal runs each subclass's own create and fetch, so the
        /// result is the subclass rather than a base Assessment.
        /// </summary>
        public static UserAssessment NewUserAssessment()
        {
            return DataPortal.Create<UserAssessment>();
        }

        public static ProceduralAssessment NewProceduralAssessment()
        {
            return DataPortal.Create<ProceduralAssessment>();
        }

        public static UserAssessment GetUserAssessment(Guid assessmentId)
        {
            return DataPortal.Fetch<UserAssessment>(assessmentId);
        }

        public static ProceduralAssessment GetProceduralAssessment(Guid assessmentId)
        {
            return DataPortal.Fetch<ProceduralAssessment>(assessmentId);
        }

        /// <summary>
        /// Reads a column by name for rows that may lack it; a missing column throws
        /// IndexOutOfRangeException, which is logged at verbose level and turned into null. Other
        /// errors propagate.
        /// </summary>
        protected object LoadObject(string name, SafeDataReader dr)
        {
            try
            {
                return dr.GetValue(name);
            }
            catch (IndexOutOfRangeException)
            {
                Logger.Instance.Verbose("Unable to get '{0}', for assetment id '{1}', setting to empty", name, AssessmentId);
                return (null);
            }
        }
        
        /// <summary>
        /// updates the assessment, should be called from update crawled assessment. 
        /// doesn't perform assessment type check as it could be ProceduralAssessment or UserAssessment
        /// </summary>
        /// <param name="assessment"></param>
        /// <param name="invitationInfo"></param>
        /// <param name="docId"></param>
        /// <param name="modifiedBy"></param>
        /// <param name="scheduleInfo"></param>
        public static void UpdateAssessment(Assessment assessment,
            InvitationInfo invitationInfo, Guid docId, string modifiedBy, ScheduleInfo scheduleInfo)
        {
            // Both arguments are checked before anything else, each failure logged and thrown with
            // a fixed message.
            if (assessment == null)
            {
                var message = "Null assessment";
                Logger.Instance.Error(message);
                throw new Exception(message);
            }
            if (invitationInfo == null)
            {
                var message = "Null invitationInfo";
                Logger.Instance.Error(message);
                throw new Exception(message);
            }
            try
            {
                // An empty docId keeps the document already linked to the assessment.
                if (docId == Guid.Empty)
                {
                    docId = assessment.DocumentId;
                }

                // The question count comes in two steps: the OCIL for the document, then the
                // document for that OCIL's id, whose QuestionsCount is stored on the assessment.
                OCIL.DocumentIDCriteria criteria = new OCIL.DocumentIDCriteria(docId);
                OCIL ocil = OCIL.GetOCIL(criteria);

                Document.DocumentForOcilIdCriteria dCriteria = new Document.DocumentForOcilIdCriteria
                                                                   {OcilId = ocil.Id};
                int questionCount = Document.GetDocument(dCriteria).QuestionsCount;

                assessment.AssessmentType = invitationInfo.AssessmentType;
                assessment.Name = invitationInfo.Name;
                DateTime currentTime = DateTime.UtcNow;
                assessment.ModifiedBy = modifiedBy;
                assessment.ModifiedDate = currentTime;
                // The due date is pushed to the last second of its day, so 00:00:00 becomes
                // 23:59:59 on the same day. SetInvitationInfoFields turns this back when reading,
                // and the invitations expire at that same instant.
                DateTime dueDate = invitationInfo.DueDate.AddDays(1).AddSeconds(-1);
                assessment.DueDate = dueDate;
                // Version is reset to "1.0" on every update.
                assessment.Version = "1.0";
                assessment.DocumentId = docId;
                assessment.QuestionCount = questionCount;
                assessment.ReminderDaysBeforeDueDate = invitationInfo.ReminderDaysBeforeDueDate;
                assessment.WelcomeText = invitationInfo.WelcomeText;
                assessment.AreSectionsAssigned = invitationInfo.AreSectionsAssigned;
                

                invitationInfo.SendEmailNotifications = invitationInfo.SendEmailNotifications;
                invitationInfo.EmailNotificationPriority = invitationInfo.EmailNotificationPriority;
                // The invitation info is normalised before the subclass uses it: expiration equals
                // the stored due date, the group flag is cleared and the answered count starts at
                // zero.
                invitationInfo.ExpirationDate = dueDate;
                invitationInfo.IsGroup = false;
                invitationInfo.AnsweredCount = 0;

                // Schedule Information
                if (null == scheduleInfo)
                {
                    // Clear schedule related entries
                    Logger.Instance.Write(LogMessageLevels.Info,
                                          "Deleting scheduling information for Assessment id '{0}' if exists",
                                          assessment.AssessmentId);

                    // Without schedule info, any schedule data tied to the assessment is removed
                    // before the update, so the assessment stops being scheduled.
                    ExecuteStoredProcedure.DeleteScheduleAssessmentRelatedData(
                        new ExecuteStoredProcedure.SPCriteria(
                            ExecuteStoredProcedure.SPCriteriaType.DeleteScheduleAssessmentRelatedData)
                        {
                            AssessmentId = assessment.AssessmentId
                        });
                }

                // Virtual call; the base version throws NotSupportedException, so the assessment
                // has to be an instance of a subclass that overrides it.
                assessment.UpdateAssessment(invitationInfo, scheduleInfo);
            }
            catch (AMAssetSystem.AMBusinessAssetEmptyException)
            {
                // An empty-asset exception is passed on without being logged; every other
                // exception is logged first and then rethrown unchanged.
                throw;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e, "An error ocurred while updating schedule assessment");
                throw;
            }
        }

        /// <summary>
        /// Sends invitations for a scheduled assessment from the settings saved in a template.
        /// Empty ids and a failed role check throw straight to the caller; after that, any
        /// exception is logged and false is returned, so only true tells the caller the sending
        /// went through.
        /// </summary>
        public static bool SendInvitations(Guid questionnaireScheduleID, Guid invitationTemplateID)
        {
            if (Guid.Empty == questionnaireScheduleID)
            {
                throw new Exception("Questionnaire schedule ID cannot be null or empty");
            }
            if (Guid.Empty == invitationTemplateID)
            {
                throw new Exception("Invitation Template ID cannot be null or empty");
            }
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            try
            {
                // first of all get the assessment info
                // which indcludes the documentId
                Assessment.AssessmentForQuestionnaireScheduleIDCriteria assessmentcriteria = new Assessment.AssessmentForQuestionnaireScheduleIDCriteria();
                assessmentcriteria.QuestionnaireScheduleID = questionnaireScheduleID;
                // The criteria type routes the data portal to the DataPortal_Fetch overload that
                // queries by questionnaire schedule id; an unmatched id gives an empty
                // AssessmentId, which is checked next.
                Assessment assessment = DataPortal.Fetch<Assessment>(assessmentcriteria);
                if (assessment.AssessmentId == Guid.Empty)
                {
                    throw new Exception("QuestionnaireScheduleID is not valid");
                }

                // then go for the invitation template 
                // to fetch the info associated with the assessment
                // <AssessmentInfo> SerializedXmlString </AssessmentInfo>
                string serializedXmlString =
                    InvitationTemplate.GetInvitationTemplate(invitationTemplateID).SerializedList;

                // The template holds the XML-serialised invitation info, and an empty string means
                // there is nothing to send from.
                if (string.IsNullOrEmpty(serializedXmlString))
                {
                    throw new Exception(string.Format("Invitation Template is invalid; ID - {0}", invitationTemplateID));
                }

                Assessment objAssessmentType = null;
                InvitationInfo invitInfo = null;
                // The stored type picks both the XML contract and the subclass: AssetCompliance
                // reads AssetComplinaceInvitationInfo into a ProceduralAssessment with delegation
                // on, UserAssessment reads UserAssessmentInvitationInfo into a UserAssessment with
                // delegation off. Any other type throws, which the catch below turns into false.
                if (assessment.AssessmentType == AssessmentType.AssetCompliance)
                {
                    // ser/deserilize on client side
                    invitInfo =
                            Helper.DeserializeFromXML<AssetComplinaceInvitationInfo>(serializedXmlString);
                    objAssessmentType = new ProceduralAssessment();
                    objAssessmentType.EnableDelegation = true;
                }
                else if (assessment.AssessmentType == AssessmentType.UserAssessment)
                {
                    // ser/deserilize on client side
                    invitInfo =
                            Helper.DeserializeFromXML<UserAssessmentInvitationInfo>(serializedXmlString);
                    objAssessmentType = new UserAssessment();
                    objAssessmentType.EnableDelegation = false;
                }
                else
                {
                    throw new Exception("Assessment type not supported");
                }
                // The subclass is built with new rather than fetched, so only the fields copied
                // here carry over from the loaded assessment; DueDate, Version, the email settings
                // and the rest stay at their defaults.
                objAssessmentType.DocumentId = assessment.DocumentId;
                objAssessmentType.AssessmentId = assessment.AssessmentId;
                objAssessmentType.Name = assessment.Name;
                objAssessmentType.CreatedBy = assessment.CreatedBy;
                objAssessmentType.CreatedDate = assessment.CreatedDate;
                objAssessmentType.ReminderDaysBeforeDueDate = assessment.ReminderDaysBeforeDueDate;
                objAssessmentType.InvitationTemplateID = invitationTemplateID;
                objAssessmentType.WelcomeText = assessment.WelcomeText;
                objAssessmentType.AreSectionsAssigned = assessment.AreSectionsAssigned;
                // Hands over to the subclass override together with the schedule id.
                objAssessmentType.SendInvitations(invitInfo, questionnaireScheduleID);
                return true;
            }
            catch (Exception)
            {
                Logger.Instance.Error("Error while sending invitation");
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the invitation info of an already sent assessment from its stored fields.
        /// Argument checks throw before the try; inside it, any failure, including a type mismatch,
        /// is logged at verbose level and replaced by one exception naming the assessment id.
        /// </summary>
        public static InvitationInfo GetSentAssessmentInvitationInfo(Guid assessmentID, AssessmentType type)
        {
            if (assessmentID == Guid.Empty)
            {
                throw new Exception("Assessment Id cannot be empty");
            }

            

            if (type != AssessmentType.AssetCompliance &&
                type != AssessmentType.UserAssessment)
            {
                throw new Exception("Assessment type not supported");
            }

            try
            {
                Assessment assessment = null;
                // Fetching through the subclass gives the matching GetInvitationInfo override, and
                // the type check below rejects an id whose stored type differs from the one asked
                // for.
                if (type == AssessmentType.AssetCompliance)
                {
                    assessment = GetProceduralAssessment(assessmentID);
                }
                else if (type == AssessmentType.UserAssessment)
                {
                    assessment = GetUserAssessment(assessmentID);
                }

                if (assessment.AssessmentType != type)
                {
                    throw new Exception("Invalid Assessment type");
                }

                return assessment.GetInvitationInfo();
            }
            catch (Exception e)
            {
                Logger.Instance.Verbose("Unable to get invitation info, exception: {0}", e);
                throw new Exception(string.Format("Failed to get invitation info for Assessment id: {0}", assessmentID));
            }

        }

        /// <summary>
        /// Reads the invitation info saved for a scheduled assessment from the template found by
        /// assessment id and deserialises it into the contract for the type. There is no try here,
        /// so lookup and XML errors reach the caller unchanged.
        /// </summary>
        public static InvitationInfo GetScheduledAssessmentInvitationInfo(Guid assessmentID, AssessmentType type)
        {
            if (assessmentID == Guid.Empty)
            {
                throw new Exception("Assessment Id cannot be empty");
            }

            if (type != AssessmentType.AssetCompliance &&
                type != AssessmentType.UserAssessment)
            {
                throw new Exception("Assessment type not supported");
            }

            // get the invitation template that contains the scheduled info contract
            InvitationTemplate.FetchInvitationTemplateCriteria fitcCriteria = new InvitationTemplate.FetchInvitationTemplateCriteria
                                                                                  {
                                                                                      ID = assessmentID,
                                                                                      Type =
                                                                                          InvitationTemplate.
                                                                                          FetchInvitationTemplateCriteriaType
                                                                                          .AssessmentID
                                                                                  };

            string serializedXmlString = InvitationTemplate.GetInvitationTemplate(fitcCriteria).SerializedList;

            if (string.IsNullOrEmpty(serializedXmlString))
            {
                throw new Exception(string.Format("Assessment doesn't have Invitation template"));
            }

            InvitationInfo invitInfo = null;
            if (type == AssessmentType.AssetCompliance)
            {
                // ser/deserilize on client side
                invitInfo = Helper.DeserializeFromXML<AssetComplinaceInvitationInfo>(serializedXmlString);
            }
            else if (type == AssessmentType.UserAssessment)
            {
                // ser/deserilize on client side
                invitInfo = Helper.DeserializeFromXML<UserAssessmentInvitationInfo>(serializedXmlString);
            }
            return invitInfo;
        }

        /// <summary>
        /// Replaces the stored XML of this assessment's template and then moves its questionnaire
        /// schedule to the new times. A null schedule info throws before anything is read, and the
        /// template is saved before the schedule is fetched, as two separate calls.
        /// </summary>
        protected void UpdateScheduledAssessmentInfo(string xmlAssessmentInfo, ScheduleInfo scheduleInfo)
        {
            if (null == scheduleInfo)
            {
                throw new ArgumentNullException("Schedule info cannot be null");
            }

            // First Lets update the xml string
            InvitationTemplate.FetchInvitationTemplateCriteria fitcCriteria
                    = new InvitationTemplate.FetchInvitationTemplateCriteria
                          {
                              ID = AssessmentId,
                              Type = InvitationTemplate.FetchInvitationTemplateCriteriaType.AssessmentID
                          };

            InvitationTemplate invitationTemplate = InvitationTemplate.GetInvitationTemplate(fitcCriteria);
            invitationTemplate.SerializedList = xmlAssessmentInfo;

            // the save will update it...
            invitationTemplate.Save();

            // next we need to update the questionnaire schedule
            QuestionnaireSchedule.QuestionnaireScheduleForAssessmentIdCriteria qsCriteria
                    = new QuestionnaireSchedule.QuestionnaireScheduleForAssessmentIdCriteria(this.AssessmentId);
            QuestionnaireSchedule questionnaireSchedule = QuestionnaireSchedule.GetQuestionnaireSchedule(qsCriteria);

            // Only modification, expiration and next review start change; the repeat and cancel
            // flags keep their values.
            questionnaireSchedule.ModificationDate = DateTime.UtcNow;
            questionnaireSchedule.ExpirationDate = scheduleInfo.ExpireTime;
            questionnaireSchedule.NextReviewStartDate = scheduleInfo.ScheduleTime;
            questionnaireSchedule.Save();
        }
        #endregion

        #region Data Access
        #region Fetch
        /// <summary>
        /// Loads a Assessment object from the database, based on given criteria.
        /// </summary>
        /// <param name="criteria">The QuestionnaireScheduleID of the Assessment to be loaded.</param>
        protected void DataPortal_Fetch(AssessmentForQuestionnaireScheduleIDCriteria criteria)
        {
            // Same role check, single-row read and rule check as the by-id fetch; only the
            // procedure and its key differ.
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetAssessmentForQuestionnaireScheduleID", mgr.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@QuestionnaireScheduleID", criteria.QuestionnaireScheduleID).DbType = DbType.Guid;
                    var eArgs = new DataPortalHookArgs(cmd, criteria.QuestionnaireScheduleID);
                    Fetch(cmd);
                }
            }
            BusinessRules.CheckRules();
        }

        /// <summary>
        /// Maps one reader row onto the properties with LoadProperty, so no rules run and nothing
        /// is marked dirty. Nullable text columns become null, a null priority id becomes no
        /// priority, and a null AreSectionsAssigned becomes false. EnableDelegation,
        /// AssetAttesterType, MinimumPassingPercentage, QuestionCount and
        /// ShowOnlyAfterLastAttemptChecked are not read here and are left to
        /// LoadAdditionalProperties.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            LoadProperty<Guid>(AssessmentIdProperty, dr.GetGuid("AssessmentId"));
            LoadProperty<String>(NameProperty, dr.GetString("Name"));
            LoadProperty<AssessmentType>(AssessmentTypeProperty, (AssessmentType)dr.GetByte("AssessmentType"));
            LoadProperty<DateTime>(CreatedDateProperty, dr.GetDateTime("CreatedDate"));
            LoadProperty<string>(CreatedByProperty, (!dr.IsDBNull("CreatedBy") ? dr.GetString("CreatedBy") : null));
            LoadProperty<DateTime>(ModifiedDateProperty, dr.GetDateTime("ModifiedDate"));
            LoadProperty<string>(ModifiedByProperty, (!dr.IsDBNull("ModifiedBy") ? dr.GetString("ModifiedBy") : null));
            LoadProperty<string>(VersionProperty, (!dr.IsDBNull("Version") ? dr.GetString("Version") : null));
            LoadProperty<DateTime?>(DueDateProperty, (DateTime?)dr.GetValue("DueDate"));
            LoadProperty<int?>(ReminderDaysBeforeDueDateProperty, (int?)dr.GetValue("ReminderDaysBeforeDueDate"));
            LoadProperty<Guid>(DocumentIdProperty, dr.GetGuid("DocumentId"));
            LoadProperty<Byte>(NumberOfExtraChancesProperty, (byte)dr.GetValue("NumberOfExtraChances"));
            // The priority byte is cast straight to the enum, so stored ids must match
            // EmailPriority's numeric values.
            LoadProperty<EmailPriority?>(EmailNotificationPriorityProperty, (dr.IsDBNull("EmailNotificationPriorityId") ? default(EmailPriority?) : (EmailPriority)dr.GetByte("EmailNotificationPriorityId")));
            LoadProperty<string>(EmailTemplateNameProperty, (!dr.IsDBNull("EmailTemplateName") ? dr.GetString("EmailTemplateName") : null));
            LoadProperty<string>(WelcomeTextProperty, (!dr.IsDBNull("WelcomeText") ? dr.GetString("WelcomeText") : null));
            LoadProperty(AssignedSectionProperty, (!dr.IsDBNull("AreSectionsAssigned") ? dr.GetBoolean("AreSectionsAssigned") : false));
            // Runs after the shared columns, so an override can read extra columns and may also
            // overwrite any value already loaded.
            LoadAdditionalProperties(dr);
            var eArgs = new DataPortalHookArgs(dr);
        }

        /// <summary>
        /// Empty in the base; a subclass overrides it to load its own columns, and LoadObject is
        /// there for columns that may be absent.
        /// </summary>
        protected virtual void LoadAdditionalProperties(SafeDataReader dr)
        { 
        }

        #endregion

        #region Insert

        /// <summary>
        /// Called by the data portal when a parent saves a new child; it does the same work as a
        /// root insert.
        /// </summary>
        private void Child_Insert()
        {
            Insert_Impl();
        }

        protected override void DataPortal_Insert()
        {
            Insert_Impl();
        }

        /// <summary>
        /// Role check, then the row is added through RAM.AddAssessment, and only after the
        /// connection is released is the invitation list saved, so invitations are written after
        /// the assessment row whose id they carry.
        /// </summary>
        protected virtual void Insert_Impl()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.AddAssessment", mgr.Connection))
                {
                    this.FormCommandAddAndUpdateAssessment(cmd);
                    var eArgs = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
            this.SaveProperties();
        }

        /// <summary>
        /// Fills every parameter of the add procedure. Null strings, null nullable values and a
        /// null priority are sent as DBNull, and WelcomeText is also sent as DBNull when empty.
        /// Update_Impl repeats the same list inline for the update procedure, so a new column has
        /// to be added in both places.
        /// </summary>
        protected virtual void FormCommandAddAndUpdateAssessment(SqlCommand cmd)
        {
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@AssessmentId", ReadProperty<Guid>(AssessmentIdProperty)).DbType = DbType.Guid;
            cmd.Parameters.AddWithValue("@Name", ReadProperty<string>(NameProperty)).DbType = DbType.String;
            cmd.Parameters.AddWithValue("@AssessmentType", ReadProperty<AssessmentType>(AssessmentTypeProperty)).DbType = DbType.Byte;
            cmd.Parameters.AddWithValue("@CreatedDate", ReadProperty<DateTime>(CreatedDateProperty)).DbType = DbType.DateTime;
            cmd.Parameters.AddWithValue("@CreatedBy", (ReadProperty<string>(CreatedByProperty) != null ? (object)ReadProperty<string>(CreatedByProperty) : DBNull.Value)).DbType = DbType.String;
            cmd.Parameters.AddWithValue("@ModifiedDate", ReadProperty<DateTime>(ModifiedDateProperty)).DbType = DbType.DateTime;
            cmd.Parameters.AddWithValue("@ModifiedBy", (ReadProperty<string>(ModifiedByProperty) != null ? (object)ReadProperty<string>(ModifiedByProperty) : DBNull.Value)).DbType = DbType.String;
            cmd.Parameters.AddWithValue("@Version", (ReadProperty<string>(VersionProperty) != null ? (object)ReadProperty<string>(VersionProperty) : DBNull.Value)).DbType = DbType.String;
            cmd.Parameters.AddWithValue("@DueDate", (ReadProperty<DateTime?>(DueDateProperty) == null ? DBNull.Value : (object)ReadProperty<DateTime?>(DueDateProperty).Value)).DbType = DbType.DateTime;
            cmd.Parameters.AddWithValue("@ReminderDaysBeforeDueDate", (ReadProperty<int?>(ReminderDaysBeforeDueDateProperty) == null ? DBNull.Value : (object)ReadProperty<int?>(ReminderDaysBeforeDueDateProperty).Value)).DbType = DbType.Int32;
            cmd.Parameters.AddWithValue("@DocumentId", ReadProperty<Guid>(DocumentIdProperty)).DbType = DbType.Guid;
            cmd.Parameters.AddWithValue("@QuestionCount", ReadProperty<int>(QuestionCountProperty)).DbType = DbType.Int32;
            cmd.Parameters.AddWithValue("@ShowOnlyAfterLastAttemptChecked", ReadProperty<bool>(ShowOnlyAfterLastAttemptCheckedProperty)).DbType = DbType.Boolean;
            // The enum is boxed as itself and typed as Byte, so its numeric value is what gets
            // stored, matching the byte read back in Fetch.
            cmd.Parameters.AddWithValue("@EmailNotificationPriorityId", (ReadProperty<EmailPriority?>(EmailNotificationPriorityProperty) == null ? DBNull.Value
                : (object)ReadProperty<EmailPriority?>(EmailNotificationPriorityProperty))).DbType = DbType.Byte;
            cmd.Parameters.AddWithValue("@EmailTemplateName", (ReadProperty<string>(EmailTemplateNameProperty) != null ? (object)ReadProperty<string>(EmailTemplateNameProperty) : DBNull.Value)).DbType = DbType.String;
            cmd.Parameters.AddWithValue("@WelcomeText", (!(String.IsNullOrEmpty(ReadProperty<string>(WelcomeTextProperty))) ? (object)ReadProperty<string>(WelcomeTextProperty) : DBNull.Value)).DbType = DbType.String;
	        cmd.Parameters.AddWithValue("@AreSectionsAssigned", ReadProperty<bool>(AssignedSectionProperty)).DbType = DbType.Boolean;
            this.AddRemainingParamsAddAndUpdateAssessment(cmd);
        }

        /// <summary>
        /// Adds the four type-specific parameters through separate virtual methods so a subclass
        /// can replace one without rebuilding the others; insert and update both call it.
        /// </summary>
        protected virtual void AddRemainingParamsAddAndUpdateAssessment(SqlCommand cmd)
        {
            this.AddMinimumPassingPercentage(cmd);
            this.AddNumberOfExtraChances(cmd);
            this.AddEnableDelegation(cmd);
            this.AddAssetAttesterType(cmd);
        }

        /// <summary>
        /// Null sends DBNull; otherwise the decimal value is sent.
        /// </summary>
        protected virtual void AddMinimumPassingPercentage(SqlCommand cmd)
        {
            cmd.Parameters.AddWithValue("@MinimumPassingPercentage", (ReadProperty<decimal?>(MinimumPassingPercentageProperty) == null ? DBNull.Value :
                (object)ReadProperty<decimal?>(MinimumPassingPercentageProperty).Value)).DbType = DbType.Decimal;
        }

        protected virtual void AddNumberOfExtraChances(SqlCommand cmd)
        {
            cmd.Parameters.AddWithValue("@NumberOfExtraChances", ReadProperty<Byte>(NumberOfExtraChancesProperty)).DbType = DbType.Byte;
        }

        protected virtual void AddEnableDelegation(SqlCommand cmd)
        {
            cmd.Parameters.AddWithValue("@EnableDelegation", (ReadProperty<bool?>(EnableDelegationProperty) == null ? DBNull.Value : (object)ReadProperty<bool?>(EnableDelegationProperty).Value)).DbType = DbType.Boolean;
        }

        /// <summary>
        /// The base always sends DBNull for the attester type, whatever AssetAttesterType holds; an
        /// override decides otherwise.
        /// </summary>
        protected virtual void AddAssetAttesterType(SqlCommand cmd)
        {
            cmd.Parameters.AddWithValue("@AssetAttesterType", (object)DBNull.Value).DbType = DbType.Int32;
        }

        /// <summary>
        /// The base versions of the type-specific operations throw NotSupportedException; the
        /// static entry points above call them on subclass instances, which supply the real work.
        /// </summary>
        public virtual void SendInvitations(InvitationInfo invitationInfoData, Guid? questionnaireScheduleId = null)
        {
            throw new NotSupportedException();
        }

        public virtual void ScheduleInvitations(InvitationInfo invitationInfoData)
        {
            throw new NotSupportedException();
        }

        public virtual void UpdateAssessment(InvitationInfo invitationInfoData, ScheduleInfo scheduleInfo)
        {
            throw new NotSupportedException();
        }

        public virtual InvitationInfo GetInvitationInfo()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Fills the shared fields of an invitation info from this assessment, the reverse of the
        /// static UpdateAssessment. A stored due date of 23:59:59 gives back 00:00:00 on the same
        /// day (one day back, one second on), while the expiration stays at 23:59:59; with no due
        /// date both become one year from now.
        /// </summary>
        protected void SetInvitationInfoFields(InvitationInfo invitInfo)
        {
            invitInfo.Name = Name;
            invitInfo.AssessmentType = AssessmentType;
            invitInfo.DueDate = (DueDate != null) ? DueDate.Value.AddDays(-1).AddSeconds(1) : DateTime.UtcNow.AddYears(1);
            invitInfo.NumOfExtraChances = (NumberOfExtraChances);
            invitInfo.ExpirationDate = (DueDate != null) ? DueDate.Value : DateTime.UtcNow.AddYears(1);
            invitInfo.SenderSID = string.Empty;
            invitInfo.IsGroup = false;
            invitInfo.SendEmailNotifications = false;
            invitInfo.EmailNotificationPriority = EmailPriority.Normal;
            // Notifications count as enabled exactly when a priority is stored; otherwise they are
            // off with Normal priority.
            if (EmailNotificationPriority != null)
            {
                invitInfo.SendEmailNotifications = true;
                invitInfo.EmailNotificationPriority = (EmailNotificationPriority.Value);
            }
            // A missing reminder setting is reported as 0 days.
            invitInfo.ReminderDaysBeforeDueDate =
                ReminderDaysBeforeDueDate == null ? 0 : ReminderDaysBeforeDueDate.Value;
            invitInfo.AnsweredCount = (0);
            invitInfo.EmailTemplateName = (EmailTemplateName);
            invitInfo.WelcomeText = WelcomeText;
            invitInfo.AreSectionsAssigned = AreSectionsAssigned;
        }
        #endregion

        #region Update
        /// <summary>
        /// Called for a child that is dirty and not new; it does the same work as a root update.
        /// </summary>
        private void Child_Update()
        {
            Update_Impl();
        }

        protected override void DataPortal_Update()
        {
            Update_Impl();
        }

        /// <summary>
        /// Role check, then the row is updated through RAM.UpdateAssessment with the same
        /// parameters as FormCommandAddAndUpdateAssessment, including the virtual remaining ones,
        /// and the invitation list is saved after the connection is released.
        /// </summary>
        protected virtual void Update_Impl()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.UpdateAssessment", mgr.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@AssessmentId", ReadProperty<Guid>(AssessmentIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@Name", ReadProperty<string>(NameProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@AssessmentType", ReadProperty<AssessmentType>(AssessmentTypeProperty)).DbType = DbType.Byte;
                    cmd.Parameters.AddWithValue("@CreatedDate", ReadProperty<DateTime>(CreatedDateProperty)).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@CreatedBy", (ReadProperty<string>(CreatedByProperty) != null ? (object)ReadProperty<string>(CreatedByProperty) : DBNull.Value)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@ModifiedDate", ReadProperty<DateTime>(ModifiedDateProperty)).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@ModifiedBy", (ReadProperty<string>(ModifiedByProperty) != null ? (object)ReadProperty<string>(ModifiedByProperty) : DBNull.Value)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Version", (ReadProperty<string>(VersionProperty) != null ? (object)ReadProperty<string>(VersionProperty) : DBNull.Value)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@DueDate", (ReadProperty<DateTime?>(DueDateProperty) == null ? DBNull.Value : (object)ReadProperty<DateTime?>(DueDateProperty).Value)).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@ReminderDaysBeforeDueDate", (ReadProperty<int?>(ReminderDaysBeforeDueDateProperty) == null ? DBNull.Value : (object)ReadProperty<int?>(ReminderDaysBeforeDueDateProperty).Value)).DbType = DbType.Int32;
                    cmd.Parameters.AddWithValue("@DocumentId", ReadProperty<Guid>(DocumentIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@QuestionCount", ReadProperty<int>(QuestionCountProperty)).DbType = DbType.Int32;
                    cmd.Parameters.AddWithValue("@ShowOnlyAfterLastAttemptChecked", ReadProperty<bool>(ShowOnlyAfterLastAttemptCheckedProperty)).DbType = DbType.Boolean;
                    cmd.Parameters.AddWithValue("@EmailNotificationPriorityId", (ReadProperty<EmailPriority?>(EmailNotificationPriorityProperty) == null ? DBNull.Value
                        : (object)ReadProperty<EmailPriority?>(EmailNotificationPriorityProperty))).DbType = DbType.Byte;
                    cmd.Parameters.AddWithValue("@EmailTemplateName", (ReadProperty<string>(EmailTemplateNameProperty) != null ? (object)ReadProperty<string>(EmailTemplateNameProperty) : DBNull.Value)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@WelcomeText", (!(String.IsNullOrEmpty(ReadProperty<string>(WelcomeTextProperty))) ? (object)ReadProperty<string>(WelcomeTextProperty) : DBNull.Value)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@AreSectionsAssigned", ReadProperty<bool>(AssignedSectionProperty)).DbType = DbType.Boolean;
                    this.AddRemainingParamsAddAndUpdateAssessment(cmd);
                    var eArgs = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
            this.SaveProperties();
        }

        /// <summary>
        /// Saves the invitation list only when it was created in this object; CSLA's Save returns
        /// the saved list, so the field is replaced with it. Virtual so a subclass can save further
        /// child data.
        /// </summary>
        protected virtual void SaveProperties()
        {
            if (_invitationsList != null)
            {
                _invitationsList = _invitationsList.Save();
            }
        }
        #endregion

        #region public methods for common usages
        /// <summary>
        /// Asks RAM.ValidateAssessmentUser whether the user with this SID belongs to the assessment
        /// through the procedure's return value: 0 gives false and any other number true. The
        /// connection comes from CSLA's ConnectionManager with the string used as given rather than
        /// as a config name, and no role check is made. Errors are logged and rethrown.
        /// </summary>
        public static bool ValidateAssessmentUser(Guid assessmentID, string userSID)
        {
            try
            {
                using (var mgr = Csla.Data.ConnectionManager<SqlConnection>.GetManager(Business.SQLHelper.GetConnectionString(), false))
                {
                    using (var cmd = SQLHelper.GetCommand("RAM.ValidateAssessmentUser", mgr.Connection))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;

                        cmd.Parameters.Add(new SqlParameter("@assessmentID", assessmentID));
                        cmd.Parameters.Add(new SqlParameter("@userSID", userSID));

                        // The return value is read after execution and parsed from its string
                        // form.
                        SqlParameter returnValue = new SqlParameter("@Return_Value", DbType.Int32);
                        returnValue.Direction = ParameterDirection.ReturnValue;
                        cmd.Parameters.Add(returnValue);

                        cmd.ExecuteNonQuery();
                        int result = int.Parse(cmd.Parameters["@Return_Value"].Value.ToString());

                        return (result == 0 ? false : true);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex, "Error while validating result for user.");
                throw;
            }
        }

        /// <summary>
        /// Criteria type whose purpose is to select
        /// DataPortal_Fetch(AssessmentForQuestionnaireScheduleIDCriteria) through the data portal's
        /// matching of criteria types to overloads.
        /// </summary>
        public class AssessmentForQuestionnaireScheduleIDCriteria
        {
            public Guid QuestionnaireScheduleID { get; set; }
        }
        #endregion
        #endregion
    }
}
