/*
 * Wraps one invitation record as an editable CSLA business object. Each value is a registered
 * managed property that lives in the CSLA field manager. The factory methods go through DataPortal
 * to the matching DataPortal_* or Child_* method, which calls a RAM stored procedure and loads or
 * sends every property. Static helpers run single RAM procedures and turn the procedure's RETURN
 * value into an int, bool or enum. Inserts and updates follow a fixed order: authorize by
 * AssessmentId, save any cached users object through SaveProperties, then send the invitation row.
 * The _user and _assetList fields cache lazily built related objects.
 */
using System;
using System.Net;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using Csla;
using Csla.Data;
using Alvovio.Logging;
using RAMServices.Client;
using System.Xml.Serialization;

using RAMServices.Definitions;
using RAMServices;
using System.IO;
using Alvovio.AM.Util;
using System.Data.Common;

namespace Alvovio.AM.Business
{
    [Serializable]
    public partial class invitations : BusinessBase<invitations>
    {

        #region Business Methods

        #region Invitation GUID property
        public static readonly PropertyInfo<System.Guid> InvitationGUIDProperty = RegisterProperty<System.Guid>(p => p.InvitationGUID, "Invitation GUID");

        public System.Guid InvitationGUID
        {
            get { return GetProperty<System.Guid>(InvitationGUIDProperty); }
            set { SetProperty<System.Guid>(InvitationGUIDProperty, value); }
        }
        #endregion

        #region Questionnaire GUID property
        /// <summary>
        /// Fetch loads a NULL QuestionnaireGUID column as Guid.Empty, and Insert_Impl and
        /// Update_Impl send Guid.Empty back as DBNull, so both stand for the same stored value.
        /// </summary>
        public static readonly PropertyInfo<System.Guid> QuestionnaireGUIDProperty = RegisterProperty<System.Guid>(p => p.QuestionnaireGUID, "Questionnaire GUID");

        public System.Guid QuestionnaireGUID
        {
            get { return GetProperty<System.Guid>(QuestionnaireGUIDProperty); }
            set { SetProperty<System.Guid>(QuestionnaireGUIDProperty, value); }
        }
        #endregion

        #region Invitation Group GUID property
        /// <summary>
        /// On save, both null and Guid.Empty are sent as DBNull. The Equals(Guid.Empty) test is
        /// true only when a value is present and equals Empty, and HasValue covers the null case
        /// separately.
        /// </summary>
        public static readonly PropertyInfo<Guid?> InvitationGroupGUIDProperty = RegisterProperty<Guid?>(p => p.InvitationGroupGUID, "Invitation Group GUID");

        public Guid? InvitationGroupGUID
        {
            get { return GetProperty<Guid?>(InvitationGroupGUIDProperty); }
            set { SetProperty<Guid?>(InvitationGroupGUIDProperty, value); }
        }
        #endregion

        #region Invitation Template GUID property
        /// <summary>
        /// No column in Fetch loads this value and Create_Impl does not set it, so it stays null
        /// unless a caller assigns it. A null or Guid.Empty value is saved as DBNull.
        /// </summary>
        public static readonly PropertyInfo<Guid?> InvitationTemplateGUIDProperty = RegisterProperty<Guid?>(p => p.InvitationTemplateGUID, "Invitation Template GUID");

        public Guid? InvitationTemplateGUID
        {
            get { return GetProperty<Guid?>(InvitationTemplateGUIDProperty); }
            set { SetProperty<Guid?>(InvitationTemplateGUIDProperty, value); }
        }
        #endregion

        #region User GUID property
        /// <summary>
        /// Recipient key. The User getter fetches a users object by it, and Insert_Impl overwrites
        /// it with the cached user's UserGUID after that user has been saved.
        /// </summary>
        public static readonly PropertyInfo<System.Guid> UserGUIDProperty = RegisterProperty<System.Guid>(p => p.UserGUID, "User GUID");

        public System.Guid UserGUID
        {
            get { return GetProperty<System.Guid>(UserGUIDProperty); }
            set { SetProperty<System.Guid>(UserGUIDProperty, value); }
        }
        #endregion

        #region Is Group property
        public static readonly PropertyInfo<bool> IsGroupProperty = RegisterProperty<bool>(p => p.IsGroup, "Is Group");

        public bool IsGroup
        {
            get { return GetProperty<bool>(IsGroupProperty); }
            set { SetProperty<bool>(IsGroupProperty, value); }
        }
        #endregion

        #region Is Submitted property
        /// <summary>
        /// Three states. Fetch loads it through a nullable cast, and a null value is sent as DBNull
        /// on insert and update.
        /// </summary>
        public static readonly PropertyInfo<bool?> IsSubmittedProperty = RegisterProperty<bool?>(p => p.IsSubmitted, "Is Submitted");

        public bool? IsSubmitted
        {
            get { return GetProperty<bool?>(IsSubmittedProperty); }
            set { SetProperty<bool?>(IsSubmittedProperty, value); }
        }
        #endregion

        #region Invitation Name property
        public static readonly PropertyInfo<string> InvitationNameProperty = RegisterProperty<string>(p => p.InvitationName, "Invitation Name");

        public string InvitationName
        {
            get { return GetProperty<string>(InvitationNameProperty); }
            set { SetProperty<string>(InvitationNameProperty, value); }
        }
        #endregion

        #region Comments property
        public static readonly PropertyInfo<string> CommentsProperty = RegisterProperty<string>(p => p.Comments, "Comments");

        public string Comments
        {
            get { return GetProperty<string>(CommentsProperty); }
            set { SetProperty<string>(CommentsProperty, value); }
        }
        #endregion

        #region Invitation Comments property
        public static readonly PropertyInfo<string> InvitationCommentsProperty = RegisterProperty<string>(p => p.InvitationComments, "Invitation Comments");

        public string InvitationComments
        {
            get { return GetProperty<string>(InvitationCommentsProperty); }
            set { SetProperty<string>(InvitationCommentsProperty, value); }
        }
        #endregion

        #region Answered Count property
        /// <summary>
        /// Loaded from the row and sent back on every save. UpdateInvitationAnswerCount changes the
        /// stored count without touching any loaded object, so an object fetched earlier keeps its
        /// old value until it is fetched again.
        /// </summary>
        public static readonly PropertyInfo<int> AnsweredCountProperty = RegisterProperty<int>(p => p.AnsweredCount, "Answered Count");

        public int AnsweredCount
        {
            get { return GetProperty<int>(AnsweredCountProperty); }
            set { SetProperty<int>(AnsweredCountProperty, value); }
        }
        #endregion

        #region IPAddress property
        public static readonly PropertyInfo<string> IPAddressProperty = RegisterProperty<string>(p => p.IPAddress, "IPAddress");

        public string IPAddress
        {
            get { return GetProperty<string>(IPAddressProperty); }
            set { SetProperty<string>(IPAddressProperty, value); }
        }
        #endregion

        #region Created Date property
        /// <summary>
        /// Create_Impl sets it from DateTime.UtcNow, and Update_Impl sends the loaded value
        /// unchanged, so it keeps the creation time across updates.
        /// </summary>
        public static readonly PropertyInfo<System.DateTime> CreatedDateProperty = RegisterProperty<System.DateTime>(p => p.CreatedDate, "Created Date");

        public System.DateTime CreatedDate
        {
            get { return GetProperty<System.DateTime>(CreatedDateProperty); }
            set { SetProperty<System.DateTime>(CreatedDateProperty, value); }
        }
        #endregion

        #region Created By property
        public static readonly PropertyInfo<string> CreatedByProperty = RegisterProperty<string>(p => p.CreatedBy, "Created By");

        public string CreatedBy
        {
            get { return GetProperty<string>(CreatedByProperty); }
            set { SetProperty<string>(CreatedByProperty, value); }
        }
        #endregion

        #region Modified Date property
        /// <summary>
        /// Starts at UtcNow in Create_Impl. UpdateTimeStamp resets it through the public setter
        /// just before each update writes it.
        /// </summary>
        public static readonly PropertyInfo<DateTime?> ModifiedDateProperty = RegisterProperty<DateTime?>(p => p.ModifiedDate, "Modified Date");

        public DateTime? ModifiedDate
        {
            get { return GetProperty<DateTime?>(ModifiedDateProperty); }
            set { SetProperty<DateTime?>(ModifiedDateProperty, value); }
        }
        #endregion

        #region Modified By property
        public static readonly PropertyInfo<string> ModifiedByProperty = RegisterProperty<string>(p => p.ModifiedBy, "Modified By");

        public string ModifiedBy
        {
            get { return GetProperty<string>(ModifiedByProperty); }
            set { SetProperty<string>(ModifiedByProperty, value); }
        }
        #endregion

        #region Expiration Date property
        public static readonly PropertyInfo<DateTime?> ExpirationDateProperty = RegisterProperty<DateTime?>(p => p.ExpirationDate, "Expiration Date");

        public DateTime? ExpirationDate
        {
            get { return GetProperty<DateTime?>(ExpirationDateProperty); }
            set { SetProperty<DateTime?>(ExpirationDateProperty, value); }
        }
        #endregion

        #region User Score property
        /// <summary>
        /// Fetch unboxes the column straight to double?, so the column must hold a double or NULL.
        /// A NULL score is sent back as DBNull.
        /// </summary>
        public static readonly PropertyInfo<double?> UserScoreProperty = RegisterProperty<double?>(p => p.UserScore, "User Score");

        public double? UserScore
        {
            get { return GetProperty<double?>(UserScoreProperty); }
            set { SetProperty<double?>(UserScoreProperty, value); }
        }
        #endregion

        #region Num Of Chances property
        /// <summary>
        /// Fetch unboxes it as int?, and a null value is saved as DBNull.
        /// </summary>
        public static readonly PropertyInfo<int?> NumOfChancesProperty = RegisterProperty<int?>(p => p.NumOfChances, "Num Of Chances");

        public int? NumOfChances
        {
            get { return GetProperty<int?>(NumOfChancesProperty); }
            set { SetProperty<int?>(NumOfChancesProperty, value); }
        }
        #endregion

        #region Start Date property
        public static readonly PropertyInfo<DateTime?> StartDateProperty = RegisterProperty<DateTime?>(p => p.StartDate, "Start Date");

        public DateTime? StartDate
        {
            get { return GetProperty<DateTime?>(StartDateProperty); }
            set { SetProperty<DateTime?>(StartDateProperty, value); }
        }
        #endregion

        #region Last Accessed Date property
        public static readonly PropertyInfo<DateTime?> LastAccessedDateProperty = RegisterProperty<DateTime?>(p => p.LastAccessedDate, "Last Accessed Date");

        public DateTime? LastAccessedDate
        {
            get { return GetProperty<DateTime?>(LastAccessedDateProperty); }
            set { SetProperty<DateTime?>(LastAccessedDateProperty, value); }
        }
        #endregion

        #region Status property
        /// <summary>
        /// Plain int copied from the Status column and written back unchanged. GetInvitationStatus
        /// reads a status from its own procedure instead of from this property.
        /// </summary>
        public static readonly PropertyInfo<int> StatusProperty = RegisterProperty<int>(p => p.Status, "Status");

        public int Status
        {
            get { return GetProperty<int>(StatusProperty); }
            set { SetProperty<int>(StatusProperty, value); }
        }

        #endregion

        #region Allow to delegate
        /// <summary>
        /// Fetch turns a NULL column into false, so the property never carries a missing value.
        /// </summary>
        public static readonly PropertyInfo<bool> CanDelegateProperty = RegisterProperty<bool>(p => p.CanDelegate, "Allow To Delegate");

        public bool CanDelegate
        {
            get { return GetProperty<bool>(CanDelegateProperty); }
            set { SetProperty<bool>(CanDelegateProperty, value); }
        }
        #endregion

        #region Assessment Id
        /// <summary>
        /// Passed to ValidateHelper.AuthorizeAssessmentUsers before every insert and update. A
        /// Guid.Empty value is sent as DBNull.
        /// </summary>
        public static readonly PropertyInfo<Guid> AssessmentIdProperty = RegisterProperty<Guid>(p => p.AssessmentId, "Assessment Id");

        public Guid AssessmentId
        {
            get { return GetProperty<Guid>(AssessmentIdProperty); }
            set { SetProperty<Guid>(AssessmentIdProperty, value); }
        }
        #endregion

        #region Workflow Details Id
        /// <summary>
        /// On save, both null and Guid.Empty become DBNull.
        /// </summary>
        public static readonly PropertyInfo<Guid?> WorkflowDetailIdProperty = RegisterProperty<Guid?>(p => p.WorkflowDetailId, "Workflow Detail Id");

        public Guid? WorkflowDetailId
        {
            get { return GetProperty<Guid?>(WorkflowDetailIdProperty); }
            set { SetProperty<Guid?>(WorkflowDetailIdProperty, value); }
        }
        #endregion
        #region User Object

        /// <summary>
        /// Registered without a property lambda. Its field only records that the User getter has
        /// already created or fetched a users object; the object itself is held in _user.
        /// </summary>
        public static readonly PropertyInfo<users> UserProperty =
            RegisterProperty<users>(typeof(invitations), new PropertyInfo<users>("User Object"));
        /// <summary>
        /// Cached recipient object. SaveProperties saves it and keeps the instance that Save
        /// returns, and Insert_Impl copies its UserGUID into this invitation.
        /// </summary>
        private users _user;

        public users User
        {
            get
            {
                // A cached object, set earlier by this getter or by the setter, is returned before
                // any lookup.
                if (_user != null)
                    return _user;

                // A new invitation without a recipient gets a new users object; otherwise the
                // user named by UserGUID is fetched.
                if (!FieldManager.FieldExists(UserProperty))
                {
                    if (this.IsNew && ReadProperty(UserGUIDProperty) == Guid.Empty)
                        _user = users.Newusers();
                    else
                        _user = users.Getusers(ReadProperty(UserGUIDProperty));

                    // Loading the field marks the lookup as done, so the create or fetch above
                    // runs at most once per invitation instance.
                    LoadProperty(UserProperty, _user);
                }
                return _user;
            }
            set
            {
                // Replaces only the cached object and leaves UserGUID alone. The key is taken from
                // this object only when Insert_Impl runs.
                _user = value;
            }
        }
        #endregion

        #region AssetList Object

        /// <summary>
        /// Like UserProperty, the field only records that the AssetList getter has already built
        /// its list.
        /// </summary>
        public static readonly PropertyInfo<AssetList> AssetListProperty =
            RegisterProperty<AssetList>(typeof(invitations), new PropertyInfo<AssetList>("AssetList Object"));
        private AssetList _assetList;

        public AssetList AssetList
        {
            get
            {
                // The first read builds a list through AssetList.NewAssetList and records the
                // field. None of the fetch, insert or update methods below reads or writes this
                // list.
                if (!FieldManager.FieldExists(AssetListProperty))
                {
                    if (this.IsNew)
                        _assetList = Alvovio.AM.Business.AssetList.NewAssetList();
                    else
                        _assetList = Alvovio.AM.Business.AssetList.NewAssetList();

                    LoadProperty(AssetListProperty, _assetList);
                }
                return _assetList;
            }
            set
            {
                // Replaces only the cached list; the field manager entry is left as it is.
                _assetList = value;
            }
        }
        #endregion

        #region Delegated Question Count property
        /// <summary>
        /// Loaded with GetInt32 from AssignedQuestionCount and sent back on save.
        /// </summary>
        public static readonly PropertyInfo<int> AssignedQuestionCountProperty = RegisterProperty<int>(p => p.AssignedQuestionCount, "Delegated Question Count");

        public int AssignedQuestionCount
        {
            get { return GetProperty<int>(AssignedQuestionCountProperty); }
            set { SetProperty<int>(AssignedQuestionCountProperty, value); }
        }
        #endregion

        #region Passing Percent

        /// <summary>
        /// Read-only. Fetch is its only writer: it unboxes the column as decimal? and then converts
        /// to double?, so the column must be decimal or NULL. Neither insert nor update sends it.
        /// </summary>
        public static readonly PropertyInfo<double?> PassingPercentProperty = RegisterProperty<double?>(p => p.PassingPercent, "Passing Percent");
        public double? PassingPercent
        {
            get
            {
                return GetProperty<double?>(PassingPercentProperty);
            }
        }
        #endregion

        #region Total Allowed Chances
        /// <summary>
        /// Read-only and loaded with SafeDataReader.GetInt32, which returns 0 for a NULL column. It
        /// is never sent back to the database.
        /// </summary>
        public static readonly PropertyInfo<int> TotalAllowedChancesProperty = RegisterProperty<int>(p => p.TotalAllowedChances, "Total Allowed Chances");
        public int TotalAllowedChances
        {
            get
            {
                return GetProperty<int>(TotalAllowedChancesProperty);
            }
        }
        #endregion

        #region Ocil Id property
        /// <summary>
        /// Read-only. Fetch loads a NULL column as Guid.Empty, and no save sends it.
        /// </summary>
        public static readonly PropertyInfo<System.Guid> OcilIdProperty = RegisterProperty<System.Guid>(p => p.OcilId, "Ocil Id");

        public System.Guid OcilId
        {
            get { return GetProperty<System.Guid>(OcilIdProperty); }
        }
        #endregion

        #region Reminder Days Before Due Date

        /// <summary>
        /// On save, a null value is sent as DBNull, so "no reminder" stays separate from 0 days.
        /// </summary>
        public static readonly PropertyInfo<int?> ReminderDaysBeforeDueDateProperty =
            RegisterProperty<int?>(p => p.ReminderDaysBeforeDueDate, "ReminderDaysBeforeDueDate");
        public int? ReminderDaysBeforeDueDate
        {
            get { return GetProperty<int?>(ReminderDaysBeforeDueDateProperty); }
            set { SetProperty<int?>(ReminderDaysBeforeDueDateProperty, value); }
        }

        #endregion
        #region Is Delegated
        /// <summary>
        /// Starts false in Create_Impl, and Fetch also turns a NULL column into false.
        /// </summary>
        public static readonly PropertyInfo<bool> IsDelegatedProperty =
           RegisterProperty<bool>(p => p.IsDelegated, "Is Delegated");
        public bool IsDelegated
        {
            get { return GetProperty<bool>(IsDelegatedProperty); }
            set { SetProperty<bool>(IsDelegatedProperty, value); }
        }
        #endregion

        #region Email Template Name
        /// <summary>
        /// On save, both null and the empty string are sent as DBNull.
        /// </summary>
        public static readonly PropertyInfo<string> EmailTemplateNameProperty =
           RegisterProperty<string>(p => p.EmailTemplateName, "Email Template Name");
        public string EmailTemplateName
        {
            get { return GetProperty<string>(EmailTemplateNameProperty); }
            set { SetProperty<string>(EmailTemplateNameProperty, value); }
        }
        #endregion

        #region Sent By
        /// <summary>
        /// On save, null and Guid.Empty are both sent as DBNull.
        /// </summary>
        public static readonly PropertyInfo<Guid?> SentByProperty =
           RegisterProperty<Guid?>(p => p.SentBy, "Sent By");
        public Guid? SentBy
        {
            get { return GetProperty<Guid?>(SentByProperty); }
            set { SetProperty<Guid?>(SentByProperty, value); }
        }

        #endregion

        #region Assigned Questionnaire Count
        /// <summary>
        /// Create_Impl starts it at 0, and Fetch reads it with GetInt32.
        /// </summary>
        public static readonly PropertyInfo<int> AssignedQuestionnaireCountProperty = RegisterProperty<int>(p => p.AssignedQuestionnaireCount, "Assigned Questionnaire Count");

        public int AssignedQuestionnaireCount
        {
            get { return GetProperty<int>(AssignedQuestionnaireCountProperty); }
            set { SetProperty<int>(AssignedQuestionnaireCountProperty, value); }
        }
        #endregion

        #region Is Entire Questionnaire Assigned
        /// <summary>
        /// Create_Impl defaults it to true, while Fetch turns a NULL column into false. A new
        /// object and one loaded from a NULL row therefore start from different values.
        /// </summary>
        public static readonly PropertyInfo<bool> IsEntireQuestionnaireAssignedProperty =
           RegisterProperty<bool>(p => p.IsEntireQuestionnaireAssigned, "Is Entire Questionnaire Assigned");
        public bool IsEntireQuestionnaireAssigned
        {
            get { return GetProperty<bool>(IsEntireQuestionnaireAssignedProperty); }
            set { SetProperty<bool>(IsEntireQuestionnaireAssignedProperty, value); }
        }
        #endregion

        #endregion

        #region Factory Methods

        // For creating the invitation
        public static invitations Newinvitations()
        {
            // Root creation. DataPortal.Create runs the RunLocal DataPortal_Create, which applies
            // the defaults in Create_Impl.
            return DataPortal.Create<invitations>();
        }

        /// <summary>
        /// Child creation. DataPortal.CreateChild runs Child_Create, so the object is saved later
        /// through Child_Insert and Child_Update rather than the root methods.
        /// </summary>
        internal static invitations NewChildinvitations()
        {
            return DataPortal.CreateChild<invitations>();
        }

        // For fetching invitation details
        public static invitations Getinvitations(Guid invitationGUID)
        {
            // Routes to DataPortal_Fetch(Guid), which reads one row from RAM.Getinvitations.
            return DataPortal.Fetch<invitations>(invitationGUID);
        }

        // For deleting invitation
        public static void Deleteinvitations(Guid invitationGUID)
        {
            // Routes to DataPortal_Delete(Guid) without loading the object first.
            DataPortal.Delete<invitations>(invitationGUID);
        }

        // For mapping db record to invitation object
        internal static invitations Getinvitations(SafeDataReader dr)
        {
            // Builds a child object from a reader already positioned on a row. The caller owns the
            // reader and its position.
            invitations res = new invitations();
            // Marking the object as a child first means a later save goes through Child_Insert,
            // Child_Update and Child_DeleteSelf.
            res.MarkAsChild();
            res.Fetch(dr);
            // MarkOld makes the object count as existing and unchanged. Without it, the
            // reader-loaded object would still be new, and saving it would run Insert_Impl instead
            // of Update_Impl.
            res.MarkOld();
            // LoadProperty does not run business rules, so the rules are checked once here over
            // the loaded values.
            res.BusinessRules.CheckRules();

            return res;
        }

        // Criteria
        [Serializable]
        public class AnswerCountUpdateCriteria
        {
            #region Private / Public members

            /// <summary>
            /// Set only by the constructor, so the criteria cannot change after it is built. The
            /// class is Serializable so it can travel through the data portal.
            /// </summary>
            public Guid InivitationID { get; private set; }

            #endregion

            #region Constructors

            public AnswerCountUpdateCriteria(Guid invitationID)
            {
                InivitationID = invitationID;
            }
            #endregion // Constructors
        }


        #endregion

        /// <summary>
        /// Private, so instances come only from the factory methods and the data portal.
        /// </summary>
        private invitations()
        {
            /* Require use of factory methods */
        }
        #region Methods

        // invitation info - fetch using invitation and user ids
        // For fetching invitation details
        public static invitations Getinvitations(InvitationInfoCriteria criteria)
        {
            // Rejects a null criteria before any database work. The error is logged and then
            // thrown as a plain Exception.
            if (criteria == null)
            {
                string msg = "Null criteria received to get invitation";
                Logger.Instance.Error(msg);
                throw new Exception(msg);
            }

            // Both ids are required. For example, a valid InivitationID with an empty UserID is
            // logged and throws here, and RAM.GetinvitationsForUser is never called.
            if (criteria.InivitationID == Guid.Empty || criteria.UserID == Guid.Empty)
            {
                string msg = "Parameters received to get invitation are invalid";
                Logger.Instance.Error(msg);
                throw new Exception(msg);
            }

            // The criteria type selects DataPortal_Fetch(InvitationInfoCriteria), which reads the
            // row only for the given invitation and user pair.
            return DataPortal.Fetch<invitations>(criteria);
        }

        // For updating the invitation answer count
        public static void UpdateInvitationAnswerCount(AnswerCountUpdateCriteria answerCountUpdateCriteria)
        {
            if (answerCountUpdateCriteria == null)
            {
                string msg = "Null criteria received to update invitation answer count";
                Logger.Instance.Error(msg);
                throw new Exception(msg);
            }

            if (answerCountUpdateCriteria.InivitationID == Guid.Empty)
            {
                string msg = "Invitation Id is empty";
                Logger.Instance.Error(msg);
                throw new Exception(msg);
            }
            // The update rides on a fetch. The criteria type selects
            // DataPortal_Fetch(AnswerCountUpdateCriteria), which runs
            // RAM.UpdateInvitationAnswerCount, and the object it returns is thrown away.
            DataPortal.Fetch<invitations>(answerCountUpdateCriteria);
        }

        // For updating the invitation last accessed date
        public static void UpdateInvitationLastAccessedDate(InvitationLastAccessedDateUpdateCriteria criteria)
        {
            if (criteria == null)
            {
                string msg = "Null criteria received to update last access date";
                Logger.Instance.Error(msg);
                throw new Exception(msg);
            }

            if (criteria.InivitationId == Guid.Empty)
            {
                string msg = "Invitation Id is empty";
                Logger.Instance.Error(msg);
                throw new Exception(msg);
            }
            // Same pattern as the answer count: the fetch lands in
            // DataPortal_Fetch(InvitationLastAccessedDateUpdateCriteria), which only runs the
            // update procedure.
            DataPortal.Fetch<invitations>(criteria);
        }

        // For deleting invitation
        public static void Deleteinvitations(InvitationInfoCriteria criteria)
        {
            // Routes to DataPortal_Delete(InvitationInfoCriteria), which sends both the invitation
            // id and the user id to RAM.DeleteinvitationsForUser.
            DataPortal.Delete<invitations>(criteria);
        }


        /// <summary>
        /// Returns the raw RETURN code of RAM.ValidateInvitationSubmission without mapping it to
        /// bool, so callers must interpret the numbers themselves. Any failure is logged and
        /// rethrown unchanged.
        /// </summary>
        public static int ValidateSubmission(Guid invitationId, string userId)
        {
            try
            {
                using (SqlConnectionManager cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
                {
                    using (SqlCommand cmd = SQLHelper.GetCommand("RAM.ValidateInvitationSubmission", cm.Connection))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add(new SqlParameter("@invitationId", invitationId));
                        cmd.Parameters.Add(new SqlParameter("@userId", userId));

                        // A stored procedure's RETURN value is readable only through a parameter
                        // whose Direction is ReturnValue, and only after the command has run.
                        SqlParameter returnpm = new SqlParameter("@Return_Value", DbType.Int32);
                        returnpm.Direction = ParameterDirection.ReturnValue;
                        cmd.Parameters.Add(returnpm);
                        cmd.ExecuteNonQuery();
                        // The value is parsed from its string form. A procedure that ends without
                        // an explicit RETURN reports 0.
                        int success = int.Parse(cmd.Parameters["@Return_Value"].Value.ToString());
                        return success;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Only a positive RETURN counts as pending. For example, 3 gives true, while 0 or -1 gives
        /// false.
        /// </summary>
        public static bool IsAnyDelegatedAssessmentPending(Guid invitationId)
        {
            try
            {
                // The false argument tells CSLA that the first argument is a connection string,
                // not the name of a configured connection.
                using (var cm = ConnectionManager<SqlConnection>.GetManager(SQLHelper.GetConnectionString(), false))
                {
                    using (SqlCommand cmd = SQLHelper.GetCommand("RAM.IsAnyDelegatedAssessmentPending", cm.Connection))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add(new SqlParameter("@parentInvitationGuid", invitationId));
                        SqlParameter returnpm = new SqlParameter("@Return_Value", DbType.Int32);
                        returnpm.Direction = ParameterDirection.ReturnValue;
                        cmd.Parameters.Add(returnpm);
                        cmd.ExecuteNonQuery();
                        int success = int.Parse(cmd.Parameters["@Return_Value"].Value.ToString());
                        return (success > 0);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                throw;
            }
        }
        /// <summary>
        /// Runs RAM.TriggerEvidenceGeneration and reports success only for a positive RETURN, so 0
        /// and negative codes both give false.
        /// </summary>
        public static bool GenerateEvidence(Guid invitationId)
        {
            try
            {                
                using (SqlConnectionManager cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
                {
                    using (SqlCommand cmd = SQLHelper.GetCommand("RAM.TriggerEvidenceGeneration ", cm.Connection))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@invitationId", invitationId);
                        SqlParameter returnpm = new SqlParameter("@Return_Value", DbType.Int32);
                        returnpm.Direction = ParameterDirection.ReturnValue;
                        cmd.Parameters.Add(returnpm);
                        cmd.ExecuteNonQuery();
                        int success = int.Parse(cmd.Parameters["@Return_Value"].Value.ToString());
                        return (success > 0);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Any non-zero RETURN maps to true. A RETURN of -1 therefore yields true here, unlike the
        /// &gt; 0 test in IsAnyDelegatedAssessmentPending.
        /// </summary>
        public static bool ValidateInvitationForUser(Guid invitationId, string userId)
        {
            try
            {
                using (var cm = ConnectionManager<SqlConnection>.GetManager(SQLHelper.GetConnectionString(), false))
                {
                    using (SqlCommand cmd = SQLHelper.GetCommand("RAM.ValidateInvitationForUser", cm.Connection))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add(new SqlParameter("@invitationId", invitationId));
                        cmd.Parameters.Add(new SqlParameter("@userId", userId));

                        SqlParameter returnpm = new SqlParameter("@Return_Value", DbType.Int32);
                        returnpm.Direction = ParameterDirection.ReturnValue;
                        cmd.Parameters.Add(returnpm);
                        cmd.ExecuteNonQuery();
                        int success = int.Parse(cmd.Parameters["@Return_Value"].Value.ToString());
                        return success == 0 ? false : true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Same pattern as ValidateInvitationForUser with RAM.ValidateAttesterAndDelegator: 0 gives
        /// false and any other code gives true.
        /// </summary>
        public static bool ValidateAttesterAndDelegator(Guid invitationId, string userId)
        {
            try
            {
                using (var cm = ConnectionManager<SqlConnection>.GetManager(SQLHelper.GetConnectionString(), false))
                {
                    using (SqlCommand cmd = SQLHelper.GetCommand("RAM.ValidateAttesterAndDelegator", cm.Connection))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add(new SqlParameter("@invitationId", invitationId));
                        cmd.Parameters.Add(new SqlParameter("@userId", userId));

                        SqlParameter returnpm = new SqlParameter("@Return_Value", DbType.Int32);
                        returnpm.Direction = ParameterDirection.ReturnValue;
                        cmd.Parameters.Add(returnpm);
                        cmd.ExecuteNonQuery();
                        int success = int.Parse(cmd.Parameters["@Return_Value"].Value.ToString());
                        return success == 0 ? false : true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Same pattern with RAM.ValidateInvitationRecipient: only a RETURN of 0 gives false.
        /// </summary>
        public static bool ValidateInvitationRecipient(Guid invitationId, string userId)
        {
            try
            {
                using (var cm = ConnectionManager<SqlConnection>.GetManager(SQLHelper.GetConnectionString(), false))
                {
                    using (SqlCommand cmd = SQLHelper.GetCommand("RAM.ValidateInvitationRecipient", cm.Connection))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add(new SqlParameter("@invitationId", invitationId));
                        cmd.Parameters.Add(new SqlParameter("@userId", userId));

                        SqlParameter returnpm = new SqlParameter("@Return_Value", DbType.Int32);
                        returnpm.Direction = ParameterDirection.ReturnValue;
                        cmd.Parameters.Add(returnpm);
                        cmd.ExecuteNonQuery();
                        int success = int.Parse(cmd.Parameters["@Return_Value"].Value.ToString());
                        return success == 0 ? false : true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Takes only the invitation id. A non-zero RETURN from RAM.IsInvitationSentByAdmin gives
        /// true.
        /// </summary>
        public static bool IsInvitationSentByAdmin(Guid invitationId)
        {
            try
            {
                using (var cm = ConnectionManager<SqlConnection>.GetManager(SQLHelper.GetConnectionString(), false))
                {
                    using (SqlCommand cmd = SQLHelper.GetCommand("RAM.IsInvitationSentByAdmin", cm.Connection))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add(new SqlParameter("@invitationId", invitationId));

                        SqlParameter returnpm = new SqlParameter("@Return_Value", DbType.Int32);
                        returnpm.Direction = ParameterDirection.ReturnValue;
                        cmd.Parameters.Add(returnpm);
                        cmd.ExecuteNonQuery();
                        int success = int.Parse(cmd.Parameters["@Return_Value"].Value.ToString());
                        return success == 0 ? false : true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Casts the RETURN code straight to QuestionnaireStatus. An enum cast does not check that
        /// the number is a defined member, so a code such as 42 comes back as
        /// (QuestionnaireStatus)42 if no member has that value.
        /// </summary>
        public static QuestionnaireStatus GetInvitationStatus(Guid invitationId)
        {
            try
            {
                using (var cm = ConnectionManager<SqlConnection>.GetManager(SQLHelper.GetConnectionString(), false))
                {
                    using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetInvitationStatus", cm.Connection))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add(new SqlParameter("@invitationId", invitationId));

                        SqlParameter returnpm = new SqlParameter("@Return_Value", DbType.Int32);
                        returnpm.Direction = ParameterDirection.ReturnValue;
                        cmd.Parameters.Add(returnpm);
                        cmd.ExecuteNonQuery();
                        int status = int.Parse(cmd.Parameters["@Return_Value"].Value.ToString());
                        return (QuestionnaireStatus)status;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Calls the scalar function RAM.GetAssessmentTypeOfInvitation through a text command, with
        /// the invitation id passed as a typed parameter rather than pasted into the SQL.
        /// </summary>
        public static AssessmentType GetAssessmentTypeForInvitation(Guid invitationId)
        {
            try
            {
                using (var cm = ConnectionManager<SqlConnection>.GetManager(SQLHelper.GetConnectionString(), false))
                {
                    // ideally this should have been written as stored procedure.
                    using (SqlCommand cmd = SQLHelper.GetCommand("select [RAM].[GetAssessmentTypeOfInvitation](@invitationId)", cm.Connection))
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.AddWithValue("@invitationId", invitationId).DbType = DbType.Guid;
                        // Unboxing needs the scalar to be exactly a byte, which SQL tinyint maps
                        // to. A NULL result arrives as DBNull, so the cast throws
                        // InvalidCastException, which is logged and rethrown.
                        byte type = (byte)cmd.ExecuteScalar();
                        AssessmentType assessmentType = (AssessmentType)type;
                        return assessmentType;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                throw;
            }
        }

        #endregion

        #region Data Access

        /// <summary>
        /// Loads the invitation only when RAM.GetinvitationsForUser returns a row for the given
        /// invitation and user pair. If no row comes back, the object keeps unset values.
        /// </summary>
        protected void DataPortal_Fetch(InvitationInfoCriteria criteria)
        {
            using (SqlConnectionManager cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetinvitationsForUser", cm.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@InvitationGUID", criteria.InivitationID).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@UserGUID", criteria.UserID).DbType = DbType.Guid;

                    // The hook args carry the command and the invitation id, so OnFetchPre sees
                    // the command before it runs and OnFetchPost sees it after the row has loaded.
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd, criteria.InivitationID);
                    OnFetchPre(args);
                    Fetch(cmd);
                    OnFetchPost(args);
                }
            }
            // Rules run after the connection block has closed, over whatever Fetch loaded.
            BusinessRules.CheckRules();
        }

        /// <summary>
        /// Loads no row: RAM.UpdateInvitationAnswerCount runs through ExecuteNonQuery, so the
        /// returned object holds only unset values.
        /// </summary>
        protected void DataPortal_Fetch(AnswerCountUpdateCriteria criteria)
        {
            using (SqlConnectionManager cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.UpdateInvitationAnswerCount", cm.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@InvitationGUID", criteria.InivitationID).DbType = DbType.Guid;

                    DataPortalHookArgs args = new DataPortalHookArgs(cmd, criteria.InivitationID);
                    OnFetchPre(args);
                    cmd.ExecuteNonQuery();
                    OnFetchPost(args);
                }
            }
            // Checks rules over that unloaded object; UpdateInvitationAnswerCount never uses the
            // result.
            BusinessRules.CheckRules();
        }
        // Called to delete the invitation
        protected void DataPortal_Delete(InvitationInfoCriteria criteria)
        {
            // Runs RAM.DeleteinvitationsForUser with both ids from the criteria, with the delete
            // hooks before and after the call.
            using (SqlConnectionManager cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.DeleteinvitationsForUser", cm.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@InvitationGUID", criteria.InivitationID).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@UserGUID", criteria.UserID).DbType = DbType.Guid;
                    
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd, criteria.InivitationID);
                    OnDeletePre(args);
                    cmd.ExecuteNonQuery();
                    OnDeletePost(args);
                }
            }
        }

        /// <summary>
        /// RunLocal keeps creation on the calling side. MarkAsChild runs before Create_Impl, so the
        /// object is already a child while the defaults and OnCreate run.
        /// </summary>
        [RunLocal]
        protected override void Child_Create()
        {
            MarkAsChild();
            Create_Impl();
            base.Child_Create();
        }

        // Called when a new object is created
        [RunLocal]
        protected override void DataPortal_Create()
        {
            // Applies the shared defaults before CSLA's base create runs.
            Create_Impl();
            base.DataPortal_Create();
        }

        // Set default values for the invitation
        protected virtual void Create_Impl()
        {
            // A new Guid gives the key before the first insert; Insert_Impl sends it unchanged.
            LoadProperty<System.Guid>(InvitationGUIDProperty, System.Guid.NewGuid());
            LoadProperty<string>(CommentsProperty, null);
            LoadProperty<string>(InvitationCommentsProperty, null);
            LoadProperty<string>(IPAddressProperty, null);
            // CreatedDate and ModifiedDate each take their own DateTime.UtcNow reading, both in
            // UTC.
            LoadProperty<DateTime>(CreatedDateProperty, DateTime.UtcNow);
            LoadProperty<DateTime?>(ModifiedDateProperty, DateTime.UtcNow);
            LoadProperty<string>(ModifiedByProperty, null);            
            LoadProperty<DateTime?>(ExpirationDateProperty, null);
            LoadProperty<DateTime?>(StartDateProperty, null);
            LoadProperty<DateTime?>(LastAccessedDateProperty, null);
            LoadProperty(IsDelegatedProperty, false);
            LoadProperty(EmailTemplateNameProperty, null);
            LoadProperty<Guid?>(SentByProperty, null);
            LoadProperty<int>(AssignedQuestionnaireCountProperty, 0);
            // A new invitation starts with the entire questionnaire assigned, while a fetched row
            // with a NULL column reads as false.
            LoadProperty<bool>(IsEntireQuestionnaireAssignedProperty, true);

            // set invitation default property values here
            DataPortalHookArgs args = new DataPortalHookArgs();
            // OnCreate runs last, so any value it loads overrides the defaults above.
            OnCreate(args);
        }

        // Retrieves details about a certain invitation
        protected void DataPortal_Fetch(System.Guid invitationGUID)
        {
            // Reads the invitation by its key through RAM.Getinvitations, with the fetch hooks
            // around the row load and rules checked after the connection closes.
            using (SqlConnectionManager cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.Getinvitations", cm.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@InvitationGUID", invitationGUID).DbType = DbType.Guid;

                    
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd, invitationGUID);
                    OnFetchPre(args);
                    //Fetch properties from the db record
                    Fetch(cmd);
                    OnFetchPost(args);
                }
            }
            BusinessRules.CheckRules();
        }

        /// <summary>
        /// Reads only the first row of the result. With no row, nothing is loaded and OnFetchRead
        /// is not raised, but the caller still gets the object.
        /// </summary>
        private void Fetch(SqlCommand cmd)
        {
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                if (dr.Read())
                {
                    Fetch(dr);
                }
            }
        }

        /// <summary>
        /// Maps one reader row onto every property that the row carries. Each named column must
        /// exist in the result set, and LoadProperty sets the values without running rules or
        /// marking the object dirty.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            LoadProperty<System.Guid>(InvitationGUIDProperty, dr.GetGuid("InvitationGUID"));
            // A NULL column becomes Guid.Empty, which Insert_Impl and Update_Impl turn back into
            // DBNull.
            LoadProperty<System.Guid>(QuestionnaireGUIDProperty, !dr.IsDBNull("QuestionnaireGUID") ? dr.GetGuid("QuestionnaireGUID") : Guid.Empty);
            LoadProperty<Guid?>(InvitationGroupGUIDProperty, (Guid?)(dr.GetValue("InvitationGroupGUID")));
            LoadProperty<System.Guid>(UserGUIDProperty, dr.GetGuid("UserGUID"));
            LoadProperty<bool>(IsGroupProperty, dr.GetBoolean("IsGroup"));
            LoadProperty<bool?>(IsSubmittedProperty, (bool?)dr.GetValue("IsSubmitted"));
            LoadProperty<string>(InvitationNameProperty, dr.GetString("InvitationName"));
            // The IsDBNull checks keep a NULL string as null, because the reader's GetString would
            // return an empty string instead.
            LoadProperty<string>(CommentsProperty, !dr.IsDBNull("Comments") ? dr.GetString("Comments") : null);
            LoadProperty<string>(InvitationCommentsProperty, !dr.IsDBNull("InvitationComments") ? dr.GetString("InvitationComments") : null);
            LoadProperty<int>(AssignedQuestionCountProperty, dr.GetInt32("AssignedQuestionCount"));
            LoadProperty<int>(AnsweredCountProperty, dr.GetInt32("AnsweredCount"));
            LoadProperty<string>(IPAddressProperty, !dr.IsDBNull("IPAddress") ? dr.GetString("IPAddress") : null);
            LoadProperty<DateTime>(CreatedDateProperty, dr.GetDateTime("CreatedDate"));
            LoadProperty<string>(CreatedByProperty, dr.GetString("CreatedBy"));
            LoadProperty<DateTime?>(ModifiedDateProperty, (DateTime?)(dr.GetValue("ModifiedDate")));
            LoadProperty<string>(ModifiedByProperty, !dr.IsDBNull("ModifiedBy") ? dr.GetString("ModifiedBy") : null);      
            LoadProperty<DateTime?>(ExpirationDateProperty, (DateTime?)(dr.GetValue("ExpirationDate")));
            // The value is unboxed as decimal? first and then converted to double?. Unboxing
            // straight to double? would fail on a decimal column.
            LoadProperty<double?>(PassingPercentProperty, (double?)(decimal?)(dr.GetValue("PassingPercent")));
            LoadProperty<double?>(UserScoreProperty, (double?)dr.GetValue("UserScore"));
            LoadProperty<int?>(NumOfChancesProperty, (int?)dr.GetValue("NumOfChances"));
            // GetInt32 returns 0 for a NULL column, so this int property never sees a missing
            // value.
            LoadProperty<int>(TotalAllowedChancesProperty, dr.GetInt32("TotalAllowedChances"));

            LoadProperty<DateTime?>(StartDateProperty, (DateTime?)(dr.GetValue("StartDate")));
            LoadProperty<DateTime?>(LastAccessedDateProperty, (DateTime?)(dr.GetValue("LastAccessedDate")));
            // Status is loaded with GetInt32, so a NULL column reads as 0.
            LoadProperty<int>(StatusProperty, dr.GetInt32("Status"));

            LoadProperty<System.Guid>(OcilIdProperty, !dr.IsDBNull("OcilId") ? dr.GetGuid("OcilId") : Guid.Empty);

            LoadProperty<bool>(CanDelegateProperty, !dr.IsDBNull("CanDelegate") ? dr.GetBoolean("CanDelegate") : false);
            LoadProperty(AssessmentIdProperty, (Guid?)dr.GetValue("AssessmentId"));
            LoadProperty<Guid?>(WorkflowDetailIdProperty, (Guid?)(dr.GetValue("WorkflowDetailId")));
            // A NULL column loads as null, so ReminderDaysBeforeDueDate keeps "no reminder"
            // distinct from zero days.
            LoadProperty<int?>(ReminderDaysBeforeDueDateProperty, !dr.IsDBNull("ReminderDaysBeforeDueDate") ? dr.GetInt32("ReminderDaysBeforeDueDate") : (int?)null);
            LoadProperty<bool>(IsDelegatedProperty, !dr.IsDBNull("IsDelegated") ? dr.GetBoolean("IsDelegated") : false);
            LoadProperty<string>(EmailTemplateNameProperty, !dr.IsDBNull("EmailTemplateName") ? dr.GetString("EmailTemplateName") : null);
            LoadProperty<Guid?>(SentByProperty, (Guid?)dr.GetValue("SentBy"));
            LoadProperty<int>(AssignedQuestionnaireCountProperty, dr.GetInt32("AssignedQuestionnaireCount"));
            LoadProperty<bool>(IsEntireQuestionnaireAssignedProperty, !dr.IsDBNull("IsEntireQuestionnaireAssigned") ? dr.GetBoolean("IsEntireQuestionnaireAssigned") : false);


            // The hook gets the reader still positioned on this row, after every column above has
            // been loaded.
            DataPortalHookArgs args = new DataPortalHookArgs(dr);
            OnFetchRead(args);
        }

        /// <summary>
        /// Private child save that CSLA calls when a parent saves a new child. It shares
        /// Insert_Impl with the root path.
        /// </summary>
        private void Child_Insert()
        {
            Insert_Impl();
        }

        // Create a new invitation
        protected override void DataPortal_Insert()
        {
            // Root insert for a new object. It uses the same Insert_Impl as the child path.
            Insert_Impl();
        }


        /// <summary>
        /// Sets ModifiedDate through the public setter, not LoadProperty, so the change goes
        /// through CSLA's normal property handling. Only Update_Impl calls it.
        /// </summary>
        protected void UpdateTimeStamp()
        {
            // The UTC time passes through a SmartDate and is then converted back to DateTime?.
            ModifiedDate = (DateTime?)new SmartDate(DateTime.UtcNow);
        }

        /// <summary>
        /// Writes the invitation through RAM.Addinvitations. The steps run in a fixed order:
        /// authorize, save the related user, sync UserGUID, then send every property as a
        /// parameter.
        /// </summary>
        protected void Insert_Impl()
        {
            // Runs before any save or connection, so the related user is not written before the
            // AssessmentId check has been made.
            ValidateHelper.AuthorizeAssessmentUsers(ReadProperty<Guid>(AssessmentIdProperty));

            // The user is saved before its UserGUID is copied, so the key written with the
            // invitation comes from the saved instance that Save returned.
            SaveProperties();

            // If no users object was ever created or assigned, UserGUID keeps whatever value was
            // set on the invitation.
            if (_user != null)
                this.UserGUID = this._user.UserGUID;
            using (SqlConnectionManager cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.Addinvitations", cm.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@InvitationGUID", ReadProperty<System.Guid>(InvitationGUIDProperty)).DbType = DbType.Guid;
                    // Guid.Empty is sent as DBNull, matching the Fetch mapping of NULL to
                    // Guid.Empty.
                    cmd.Parameters.AddWithValue("@QuestionnaireGUID", ReadProperty<System.Guid>(QuestionnaireGUIDProperty).Equals(Guid.Empty) ? DBNull.Value :(object) ReadProperty<System.Guid>(QuestionnaireGUIDProperty)).DbType = DbType.Guid;
                    // Sends DBNull when there is no value or the value is Guid.Empty. For example,
                    // null gives DBNull, Guid.Empty gives DBNull, and any other Guid is sent as it
                    // is.
                    cmd.Parameters.AddWithValue("@InvitationGroupGUID", ((!ReadProperty<Guid?>(InvitationGroupGUIDProperty).Equals(Guid.Empty)) && (ReadProperty<Guid?>(InvitationGroupGUIDProperty).HasValue)) ? (object)ReadProperty<Guid?>(InvitationGroupGUIDProperty) : DBNull.Value).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@InvitationTemplateGUID", (!ReadProperty<Guid?>(InvitationTemplateGUIDProperty).Equals(Guid.Empty)  && (ReadProperty<Guid?>(InvitationTemplateGUIDProperty).HasValue)) ? (object)ReadProperty<Guid?>(InvitationTemplateGUIDProperty) : DBNull.Value).DbType = DbType.Guid;                    
                    cmd.Parameters.AddWithValue("@UserGUID", ReadProperty<System.Guid>(UserGUIDProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@IsGroup", ReadProperty<bool>(IsGroupProperty)).DbType = DbType.Boolean;
                    // The nullable is unwrapped with .Value only after HasValue is checked, so
                    // null maps to DBNull.
                    cmd.Parameters.AddWithValue("@IsSubmitted", !ReadProperty<bool?>(IsSubmittedProperty).HasValue ? DBNull.Value : (object)((bool?)(ReadProperty<bool?>(IsSubmittedProperty))).Value).DbType = DbType.Boolean;
                    cmd.Parameters.AddWithValue("@InvitationName", ReadProperty<string>(InvitationNameProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Comments", ((ReadProperty<string>(CommentsProperty) != null) ? ReadProperty<string>(CommentsProperty) : (object)DBNull.Value)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@InvitationComments", ((ReadProperty<string>(InvitationCommentsProperty) != null) ? ReadProperty<string>(InvitationCommentsProperty) : (object)DBNull.Value)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@AnsweredCount", ReadProperty<int>(AnsweredCountProperty)).DbType = DbType.Int32;
                    cmd.Parameters.AddWithValue("@IPAddress", ((ReadProperty<string>(IPAddressProperty) != null) ? ReadProperty<string>(IPAddressProperty) : (object)DBNull.Value)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@CreatedDate", ReadProperty<System.DateTime>(CreatedDateProperty)).DbType = DbType.DateTime;
                    // CreatedBy is sent as read. Create_Impl does not set it, so a new invitation
                    // sends whatever the caller assigned.
                    cmd.Parameters.AddWithValue("@CreatedBy", ReadProperty<string>(CreatedByProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@ModifiedDate", !ReadProperty<DateTime?>(ModifiedDateProperty).HasValue ? DBNull.Value : (object)((DateTime?)(ReadProperty<DateTime?>(ModifiedDateProperty))).Value).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@ModifiedBy", ((ReadProperty<string>(ModifiedByProperty) != null) ? ReadProperty<string>(ModifiedByProperty) : (object)DBNull.Value)).DbType = DbType.String;                    
                    cmd.Parameters.AddWithValue("@ExpirationDate", !ReadProperty<DateTime?>(ExpirationDateProperty).HasValue ? DBNull.Value : (object)((DateTime?)(ReadProperty<DateTime?>(ExpirationDateProperty))).Value).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@UserScore", !ReadProperty<double?>(UserScoreProperty).HasValue ? DBNull.Value : (object)((double?)(ReadProperty<double?>(UserScoreProperty))).Value).DbType = DbType.Double;
                    cmd.Parameters.AddWithValue("@NumOfChances", !ReadProperty<int?>(NumOfChancesProperty).HasValue ? DBNull.Value : (object)((int?)(ReadProperty<int?>(NumOfChancesProperty))).Value).DbType = DbType.Int32;
                    cmd.Parameters.AddWithValue("@StartDate", !ReadProperty<DateTime?>(StartDateProperty).HasValue ? DBNull.Value : (object)((DateTime?)(ReadProperty<DateTime?>(StartDateProperty))).Value).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@LastAccessedDate", !ReadProperty<DateTime?>(LastAccessedDateProperty).HasValue ? DBNull.Value : (object)((DateTime?)(ReadProperty<DateTime?>(LastAccessedDateProperty))).Value).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@Status", ReadProperty<int>(StatusProperty)).DbType = DbType.Int32;
                    cmd.Parameters.AddWithValue("@CanDelegate", ReadProperty<bool>(CanDelegateProperty)).DbType = DbType.Boolean;
                    cmd.Parameters.AddWithValue("@AssessmentId", ReadProperty<Guid>(AssessmentIdProperty).Equals(Guid.Empty) ? DBNull.Value :(object)ReadProperty<Guid>(AssessmentIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@WorkflowDetailId", ((ReadProperty<Guid?>(WorkflowDetailIdProperty).HasValue) && (!ReadProperty<Guid?>(WorkflowDetailIdProperty).Equals(Guid.Empty))) ? (object)ReadProperty<Guid?>(WorkflowDetailIdProperty) : DBNull.Value).DbType = DbType.Guid;
                    // Sends the nullable int itself once HasValue is true, and DBNull otherwise.
                    cmd.Parameters.AddWithValue("@ReminderDaysBeforeDueDate", !ReadProperty<int?>(ReminderDaysBeforeDueDateProperty).HasValue ? DBNull.Value : (object)((int?)(ReadProperty<int?>(ReminderDaysBeforeDueDateProperty)))).DbType = DbType.Int32;
                    cmd.Parameters.AddWithValue("@IsDelegated", ReadProperty<bool>(IsDelegatedProperty)).DbType = DbType.Boolean;
                    // An empty name is treated like null and stored as DBNull.
                    cmd.Parameters.AddWithValue("@EmailTemplateName", !string.IsNullOrEmpty(ReadProperty<string>(EmailTemplateNameProperty)) ? ReadProperty<string>(EmailTemplateNameProperty) : (object)DBNull.Value).DbType = DbType.String;                                                         
                    cmd.Parameters.AddWithValue("@SentBy", ((ReadProperty<Guid?>(SentByProperty).HasValue) && (!ReadProperty<Guid?>(SentByProperty).Equals(Guid.Empty))) ? (object)ReadProperty<Guid?>(SentByProperty) : DBNull.Value).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@AssignedQuestionCount", ReadProperty<int>(AssignedQuestionCountProperty)).DbType = DbType.Int32;
                    cmd.Parameters.AddWithValue("@AssignedQuestionnaireCount", ReadProperty<int>(AssignedQuestionnaireCountProperty)).DbType = DbType.Int32;
                    cmd.Parameters.AddWithValue("@IsEntireQuestionnaireAssigned", ReadProperty<bool>(IsEntireQuestionnaireAssignedProperty)).DbType = DbType.Boolean;

                    // The insert hooks receive the fully built command, before and after
                    // ExecuteNonQuery.
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    OnInsertPre(args);
                    cmd.ExecuteNonQuery();
                    OnInsertPost(args);
                }
            }
        }

        /// <summary>
        /// Private child save that CSLA calls for a changed child. It shares Update_Impl with the
        /// root path.
        /// </summary>
        private void Child_Update()
        {
            Update_Impl();
        }

        // Update an existing invitation
        protected override void DataPortal_Update()
        {
            // Root update for an existing object. It uses the same Update_Impl as the child path.
            Update_Impl();
        }

        /// <summary>
        /// Writes through RAM.Updateinvitations in a fixed order: authorize, save the related user,
        /// refresh ModifiedDate, then send the properties. Unlike Insert_Impl, it does not copy
        /// UserGUID from the cached user.
        /// </summary>
        protected void Update_Impl()
        {
            ValidateHelper.AuthorizeAssessmentUsers(ReadProperty<Guid>(AssessmentIdProperty));

            SaveProperties();

            // Runs after SaveProperties and before the parameters are read, so @ModifiedDate
            // carries this update's time.
            UpdateTimeStamp();

            using (SqlConnectionManager cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.Updateinvitations", cm.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Each parameter uses the same null, Guid.Empty and DBNull mapping as
                    // Insert_Impl. Both parameter lists must stay in step with their procedures.
                    cmd.Parameters.AddWithValue("@InvitationGUID", ReadProperty<System.Guid>(InvitationGUIDProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@QuestionnaireGUID", ReadProperty<System.Guid>(QuestionnaireGUIDProperty).Equals(Guid.Empty) ? DBNull.Value : (object)ReadProperty<System.Guid>(QuestionnaireGUIDProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@InvitationGroupGUID", ((!ReadProperty<Guid?>(InvitationGroupGUIDProperty).Equals(Guid.Empty)) && (ReadProperty<Guid?>(InvitationGroupGUIDProperty).HasValue)) ? (object)ReadProperty<Guid?>(InvitationGroupGUIDProperty) : DBNull.Value).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@InvitationTemplateGUID", (!ReadProperty<Guid?>(InvitationTemplateGUIDProperty).Equals(Guid.Empty) && (ReadProperty<Guid?>(InvitationTemplateGUIDProperty).HasValue)) ? (object)ReadProperty<Guid?>(InvitationTemplateGUIDProperty) : DBNull.Value).DbType = DbType.Guid;                    
                    cmd.Parameters.AddWithValue("@UserGUID", ReadProperty<System.Guid>(UserGUIDProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@IsGroup", ReadProperty<bool>(IsGroupProperty)).DbType = DbType.Boolean;
                    cmd.Parameters.AddWithValue("@IsSubmitted", !ReadProperty<bool?>(IsSubmittedProperty).HasValue ? DBNull.Value : (object)((bool?)(ReadProperty<bool?>(IsSubmittedProperty))).Value).DbType = DbType.Boolean;
                    cmd.Parameters.AddWithValue("@InvitationName", ReadProperty<string>(InvitationNameProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Comments", ((ReadProperty<string>(CommentsProperty) != null) ? ReadProperty<string>(CommentsProperty) : (object)DBNull.Value)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@InvitationComments", ((ReadProperty<string>(InvitationCommentsProperty) != null) ? ReadProperty<string>(InvitationCommentsProperty) : (object)DBNull.Value)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@AnsweredCount", ReadProperty<int>(AnsweredCountProperty)).DbType = DbType.Int32;
                    cmd.Parameters.AddWithValue("@IPAddress", ((ReadProperty<string>(IPAddressProperty) != null) ? ReadProperty<string>(IPAddressProperty) : (object)DBNull.Value)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@CreatedDate", ReadProperty<System.DateTime>(CreatedDateProperty)).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@CreatedBy", ReadProperty<string>(CreatedByProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@ModifiedDate", !ReadProperty<DateTime?>(ModifiedDateProperty).HasValue ? DBNull.Value : (object)((DateTime?)(ReadProperty<DateTime?>(ModifiedDateProperty))).Value).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@ModifiedBy", ((ReadProperty<string>(ModifiedByProperty) != null) ? ReadProperty<string>(ModifiedByProperty) : (object)DBNull.Value)).DbType = DbType.String;                    
                    cmd.Parameters.AddWithValue("@ExpirationDate", !ReadProperty<DateTime?>(ExpirationDateProperty).HasValue ? DBNull.Value : (object)((DateTime?)(ReadProperty<DateTime?>(ExpirationDateProperty))).Value).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@UserScore", !ReadProperty<double?>(UserScoreProperty).HasValue ? DBNull.Value : (object)((double?)(ReadProperty<double?>(UserScoreProperty))).Value).DbType = DbType.Double;
                    cmd.Parameters.AddWithValue("@NumOfChances", !ReadProperty<int?>(NumOfChancesProperty).HasValue ? DBNull.Value : (object)((int?)(ReadProperty<int?>(NumOfChancesProperty))).Value).DbType = DbType.Int32;
                    cmd.Parameters.AddWithValue("@StartDate", !ReadProperty<DateTime?>(StartDateProperty).HasValue ? DBNull.Value : (object)((DateTime?)(ReadProperty<DateTime?>(StartDateProperty))).Value).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@LastAccessedDate", !ReadProperty<DateTime?>(LastAccessedDateProperty).HasValue ? DBNull.Value : (object)((DateTime?)(ReadProperty<DateTime?>(LastAccessedDateProperty))).Value).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@Status", ReadProperty<int>(StatusProperty)).DbType = DbType.Int32;
                    cmd.Parameters.AddWithValue("@CanDelegate", ReadProperty<bool>(CanDelegateProperty)).DbType = DbType.Boolean;
                    cmd.Parameters.AddWithValue("@AssessmentId", ReadProperty<Guid>(AssessmentIdProperty).Equals(Guid.Empty) ? DBNull.Value : (object)ReadProperty<Guid>(AssessmentIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@WorkflowDetailId", ((ReadProperty<Guid?>(WorkflowDetailIdProperty).HasValue) && (!ReadProperty<Guid?>(WorkflowDetailIdProperty).Equals(Guid.Empty))) ? (object)ReadProperty<Guid?>(WorkflowDetailIdProperty) : DBNull.Value).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@ReminderDaysBeforeDueDate", !ReadProperty<int?>(ReminderDaysBeforeDueDateProperty).HasValue ? DBNull.Value : (object)((int?)(ReadProperty<int?>(ReminderDaysBeforeDueDateProperty)))).DbType = DbType.Int32;
                    cmd.Parameters.AddWithValue("@IsDelegated", ReadProperty<bool>(IsDelegatedProperty)).DbType = DbType.Boolean;
                    cmd.Parameters.AddWithValue("@EmailTemplateName", !string.IsNullOrEmpty(ReadProperty<string>(EmailTemplateNameProperty)) ? ReadProperty<string>(EmailTemplateNameProperty) : (object)DBNull.Value).DbType = DbType.String;                                                         
                    cmd.Parameters.AddWithValue("@SentBy", ((ReadProperty<Guid?>(SentByProperty).HasValue) && (!ReadProperty<Guid?>(SentByProperty).Equals(Guid.Empty))) ? (object)ReadProperty<Guid?>(SentByProperty) : DBNull.Value).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@AssignedQuestionCount", ReadProperty<int>(AssignedQuestionCountProperty)).DbType = DbType.Int32;
                    cmd.Parameters.AddWithValue("@AssignedQuestionnaireCount", ReadProperty<int>(AssignedQuestionnaireCountProperty)).DbType = DbType.Int32;
                    cmd.Parameters.AddWithValue("@IsEntireQuestionnaireAssigned", ReadProperty<bool>(IsEntireQuestionnaireAssignedProperty)).DbType = DbType.Boolean;

                    // The update hooks receive the full command, before and after it runs.
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    OnUpdatePre(args);
                    cmd.ExecuteNonQuery();
                    OnUpdatePost(args);
                }
            }
        }

        /// <summary>
        /// Runs only RAM.UpdateLastAccessedDateForInvitation. Unlike the other fetch overloads it
        /// raises no hooks and checks no rules, and the returned object stays unloaded.
        /// </summary>
        protected void DataPortal_Fetch(InvitationLastAccessedDateUpdateCriteria criteria)
        {
            using (var cm = ConnectionManager<SqlConnection>.GetManager(SQLHelper.GetConnectionString(), false))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.UpdateLastAccessedDateForInvitation", cm.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@InvitationId", criteria.InivitationId).DbType = DbType.Guid;

                    cmd.ExecuteNonQuery();
                }
            }
        }

        // Called when a invitation is deleted
        protected override void DataPortal_DeleteSelf()
        {
            // Deletes by the object's own key through the same path as the static
            // Deleteinvitations(Guid).
            DataPortal_Delete(InvitationGUID);
        }

        /// <summary>
        /// Runs RAM.Deleteinvitations for the given key, with the delete hooks around the call.
        /// </summary>
        protected void DataPortal_Delete(System.Guid invitationGUID)
        {
            using (SqlConnectionManager cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.Deleteinvitations", cm.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@InvitationGUID", invitationGUID).DbType = DbType.Guid;

                    DataPortalHookArgs args = new DataPortalHookArgs(cmd, invitationGUID);
                    OnDeletePre(args);
                    cmd.ExecuteNonQuery();
                    OnDeletePost(args);
                }
            }
        }

        /// <summary>
        /// Child delete. It requires ValidateHelper.AuthorizeAdminOrPowerUsers before opening a
        /// connection, then runs the same procedure as the root delete.
        /// </summary>
        private void Child_DeleteSelf()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (SqlConnectionManager cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.Deleteinvitations", cm.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // A Guid.Empty key is sent as DBNull rather than as a Guid value.
                    cmd.Parameters.AddWithValue("@InvitationGUID", ReadProperty<System.Guid>(InvitationGUIDProperty).Equals(Guid.Empty) ? DBNull.Value : (object)ReadProperty<System.Guid>(InvitationGUIDProperty)).DbType = DbType.Guid;

                    // Unlike the root delete, these hook args carry only the command and not the
                    // key.
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    OnDeletePre(args);
                    cmd.ExecuteNonQuery();
                    OnDeletePost(args);
                }
            }
        }

        /// <summary>
        /// Virtual, so a derived class can save further related objects. Insert_Impl and
        /// Update_Impl both call it after authorization and before writing the invitation.
        /// </summary>
        protected virtual void SaveProperties()
        {

            if (_user != null)
            {

                // Save returns the saved instance, so the cache is replaced with it. Insert_Impl
                // then reads its UserGUID from that saved copy.
                _user = _user.Save();
            }
        }
        #endregion

        #region DataPortal Hooks

        /// <summary>
        /// These are partial method declarations: a call to one with no implementing body does
        /// nothing, and any body receives the args built at its call site.
        /// </summary>
        partial void OnCreate(DataPortalHookArgs args);

        partial void OnFetchPost(DataPortalHookArgs args);
        partial void OnFetchPre(DataPortalHookArgs args);
        partial void OnFetchRead(DataPortalHookArgs args);

        partial void OnInsertPost(DataPortalHookArgs args);
        partial void OnInsertPre(DataPortalHookArgs args);

        partial void OnUpdatePost(DataPortalHookArgs args);
        partial void OnUpdatePre(DataPortalHookArgs args);

        partial void OnDeletePost(DataPortalHookArgs args);
        partial void OnDeletePre(DataPortalHookArgs args);
        #endregion
    }
}
