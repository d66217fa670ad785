/*
 * CSLA editable business object for one workflow record: the object and its type, the action
 * taken, the status it moved from and to, the acting user, a date, comments and an email
 * notification status. Static factories go through the data portal to DataPortal_Create, which
 * assigns a fresh Guid locally, and to fetch and delete handlers that call stored procedures by
 * Id. Saving reaches DataPortal_Insert or DataPortal_Update. Each runs ValidateWorkflow first,
 * then sends every property to a stored procedure, turning null comments, a null notification
 * status and an empty date into database nulls.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Csla;
using Csla.Data;
using Alvovio.AM.Util;
using Alvovio.Logging;

namespace Alvovio.AM.Business
{
    [Serializable()]
    public class WorkflowDetails : BusinessBase<WorkflowDetails>
    {
        /// <summary>
        /// The registered properties keep their values in CSLA's managed store. The public setters
        /// use SetProperty, which runs rules and marks the object dirty; the data routines use
        /// LoadProperty and ReadProperty, which bypass that.
        /// </summary>
        public static readonly PropertyInfo<Guid> IdProperty = RegisterProperty<Guid>(p => p.Id, "Id");
        public static readonly PropertyInfo<string> ObjectIdProperty = RegisterProperty<string>(p => p.ObjectId, "Object Id");
        public static readonly PropertyInfo<byte> WorkflowObjectTypeIdProperty = RegisterProperty<byte>(p => p.WorkflowObjectTypeId, "Workflow Object Type Id");
        public static readonly PropertyInfo<byte> WorkflowActionIdProperty = RegisterProperty<byte>(p => p.WorkflowActionId, "Workflow Action Id");
        public static readonly PropertyInfo<short> FromStatusIdProperty = RegisterProperty<short>(p => p.FromStatusId, "From Status Id");
        public static readonly PropertyInfo<short> ToStatusIdProperty = RegisterProperty<short>(p => p.ToStatusId, "To Status Id");
        public static readonly PropertyInfo<Guid> ActionPerformedUserIdProperty = RegisterProperty<Guid>(p => p.ActionPerformedUserId, "Action Performed User Id");
        /// <summary>
        /// Stored as a SmartDate but exposed through Date as a string, converted in both directions
        /// by the Convert accessors.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> DateProperty = RegisterProperty<SmartDate>(p => p.Date, "Date");
        public static readonly PropertyInfo<string> CommentsProperty = RegisterProperty<string>(p => p.Comments, "Comments");
        /// <summary>
        /// A nullable byte, so a missing notification status stays distinct from 0.
        /// </summary>
        public static readonly PropertyInfo<byte?> EmailNotificationStatusIdProperty = RegisterProperty<byte?>(p => p.EmailNotificationStatusId, "Email Notification Status Id");

        public Guid Id
        {
            get { return GetProperty(IdProperty); }
            set { SetProperty(IdProperty, value); }
        }

        public string ObjectId
        {
            get { return GetProperty(ObjectIdProperty); }
            set { SetProperty(ObjectIdProperty, value); }
        }

        public byte WorkflowObjectTypeId
        {
            get { return GetProperty(WorkflowObjectTypeIdProperty); }
            set { SetProperty(WorkflowObjectTypeIdProperty, value); }
        }

        public byte WorkflowActionId
        {
            get { return GetProperty(WorkflowActionIdProperty); }
            set { SetProperty(WorkflowActionIdProperty, value); }
        }

        public short FromStatusId
        {
            get { return GetProperty(FromStatusIdProperty); }
            set { SetProperty(FromStatusIdProperty, value); }
        }

        public short ToStatusId
        {
            get { return GetProperty(ToStatusIdProperty); }
            set { SetProperty(ToStatusIdProperty, value); }
        }

        public Guid ActionPerformedUserId
        {
            get { return GetProperty(ActionPerformedUserIdProperty); }
            set { SetProperty(ActionPerformedUserIdProperty, value); }
        }

        public string Date
        {
            get { return GetPropertyConvert<SmartDate, string>(DateProperty); }
            set { SetPropertyConvert<SmartDate, string>(DateProperty, value); }
        }

        public string Comments
        {
            get { return GetProperty(CommentsProperty); }
            set { SetProperty(CommentsProperty, value); }
        }

        public byte? EmailNotificationStatusId
        {
            get { return GetProperty(EmailNotificationStatusIdProperty); }
            set { SetProperty(EmailNotificationStatusIdProperty, value); }
        }

        /// <summary>
        /// Goes through the data portal to DataPortal_Create, so a new object starts with its own
        /// Id and is marked new, to be inserted on save.
        /// </summary>
        public static WorkflowDetails NewWorkflowDetails()
        {
            return DataPortal.Create<WorkflowDetails>();
        }

        /// <summary>
        /// Runs DataPortal_Fetch with the id. If no row matches, the returned object keeps default
        /// values instead of failing.
        /// </summary>
        public static WorkflowDetails GetWorkflowDetails(Guid id)
        {
            return DataPortal.Fetch<WorkflowDetails>(id);
        }

        /// <summary>
        /// Deletes by id through DataPortal_Delete without loading the object first.
        /// </summary>
        public static void DeleteWorkflowDetails(Guid id)
        {
            DataPortal.Delete<WorkflowDetails>(id);
        }

        /// <summary>
        /// Private, so instances come only from the factories and the data portal.
        /// </summary>
        private WorkflowDetails()
        { }

        /// <summary>
        /// RunLocal keeps creation on the calling side, since only in-memory defaults are set and
        /// no database is touched.
        /// </summary>
        [RunLocal]
        protected override void DataPortal_Create()
        {
            // The Guid is generated here, so the Id is known before the first save and is the
            // value DataPortal_Insert sends as @Id.
            LoadProperty<Guid>(IdProperty, System.Guid.NewGuid());
            LoadProperty<string>(CommentsProperty, null);
            // Comments and notification status start as null; the other properties keep their CSLA
            // defaults until set.
            LoadProperty<byte?>(EmailNotificationStatusIdProperty, null);

            var args = new DataPortalHookArgs();
            base.DataPortal_Create();
        }

        protected void DataPortal_Fetch(Guid id)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetWorkflowDetails", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", id).DbType = DbType.Guid;
                    var args = new DataPortalHookArgs(cmd, id);
                    Fetch(cmd);
                }
            }
            BusinessRules.CheckRules();
        }

        private void Fetch(SqlCommand cmd)
        {
            // Only the first row is read; any further rows are ignored.
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                if (dr.Read())
                {
                    Fetch(dr);
                }
            }
        }

        private void Fetch(SafeDataReader dr)
        {
            LoadProperty<Guid>(IdProperty, dr.GetGuid("Id"));
            LoadProperty<string>(ObjectIdProperty, dr.GetString("ObjectId"));
            LoadProperty<byte>(WorkflowObjectTypeIdProperty, dr.GetByte("WorkflowObjectTypeId"));
            LoadProperty<byte>(WorkflowActionIdProperty, dr.GetByte("WorkflowActionId"));
            LoadProperty<short>(FromStatusIdProperty, dr.GetInt16("FromStatusId"));
            LoadProperty<short>(ToStatusIdProperty, dr.GetInt16("ToStatusId"));
            LoadProperty<Guid>(ActionPerformedUserIdProperty, dr.GetGuid("ActionPerformedUserId"));
            // With true, a database null or the minimum date loads as an empty SmartDate.
            LoadProperty<SmartDate>(DateProperty, dr.GetSmartDate("Date", true));
            // SafeDataReader turns a null into an empty string or 0. The IsDBNull checks keep a
            // null distinct from those values.
            LoadProperty<string>(CommentsProperty, dr.IsDBNull("Comments") ? null : dr.GetString("Comments"));
            LoadProperty<byte?>(EmailNotificationStatusIdProperty, dr.IsDBNull("EmailNotificationStatusId") ? (byte?)null : dr.GetByte("EmailNotificationStatusId"));
            var args = new DataPortalHookArgs(dr);
        }

        protected override void DataPortal_Insert()
        {
            // Validation runs before any connection is opened, so a rejected decline throws and
            // nothing is written.
            ValidateWorkflow();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.AddWorkflowDetails", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", ReadProperty<Guid>(IdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@ObjectId", ReadProperty<string>(ObjectIdProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@WorkflowObjectTypeId", ReadProperty<byte>(WorkflowObjectTypeIdProperty)).DbType = DbType.Byte;
                    cmd.Parameters.AddWithValue("@WorkflowActionId", ReadProperty<byte>(WorkflowActionIdProperty)).DbType = DbType.Byte;
                    cmd.Parameters.AddWithValue("@FromStatusId", ReadProperty<short>(FromStatusIdProperty)).DbType = DbType.Int16;
                    cmd.Parameters.AddWithValue("@ToStatusId", ReadProperty<short>(ToStatusIdProperty)).DbType = DbType.Int16;
                    cmd.Parameters.AddWithValue("@ActionPerformedUserId", ReadProperty<Guid>(ActionPerformedUserIdProperty)).DbType = DbType.Guid;
                    // DBValue gives DBNull for an empty SmartDate, so an unset date is stored as a
                    // database null.
                    cmd.Parameters.AddWithValue("@Date", ReadProperty<SmartDate>(DateProperty).DBValue).DbType = DbType.DateTime;
                    // Null values are passed as DBNull.Value, because a parameter whose value is a
                    // plain null is treated as not supplied.
                    cmd.Parameters.AddWithValue("@Comments", ReadProperty<string>(CommentsProperty) == null ? (object)DBNull.Value : ReadProperty<string>(CommentsProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@EmailNotificationStatusId", ReadProperty<byte?>(EmailNotificationStatusIdProperty) == null ? (object)DBNull.Value : ReadProperty<byte?>(EmailNotificationStatusIdProperty)).DbType = DbType.Byte;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        protected override void DataPortal_Update()
        {
            ValidateWorkflow();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.UpdateWorkflowDetails", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", ReadProperty<Guid>(IdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@ObjectId", ReadProperty<string>(ObjectIdProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@WorkflowObjectTypeId", ReadProperty<byte>(WorkflowObjectTypeIdProperty)).DbType = DbType.Byte;
                    cmd.Parameters.AddWithValue("@WorkflowActionId", ReadProperty<byte>(WorkflowActionIdProperty)).DbType = DbType.Byte;
                    cmd.Parameters.AddWithValue("@FromStatusId", ReadProperty<short>(FromStatusIdProperty)).DbType = DbType.Int16;
                    cmd.Parameters.AddWithValue("@ToStatusId", ReadProperty<short>(ToStatusIdProperty)).DbType = DbType.Int16;
                    cmd.Parameters.AddWithValue("@ActionPerformedUserId", ReadProperty<Guid>(ActionPerformedUserIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@Date", ReadProperty<SmartDate>(DateProperty).DBValue).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@Comments", ReadProperty<string>(CommentsProperty) == null ? (object)DBNull.Value : ReadProperty<string>(CommentsProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@EmailNotificationStatusId", ReadProperty<byte?>(EmailNotificationStatusIdProperty) == null ? (object)DBNull.Value : ReadProperty<byte?>(EmailNotificationStatusIdProperty)).DbType = DbType.Byte;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Used when a fetched object is marked deleted and then saved; it reuses the id-based
        /// delete with the current Id.
        /// </summary>
        protected override void DataPortal_DeleteSelf()
        {
            DataPortal_Delete(Id);
        }

        protected void DataPortal_Delete(Guid id)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.DeleteWorkflowDetails", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", id).DbType = DbType.Guid;
                    var args = new DataPortalHookArgs(cmd, id);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Rejects only the decline-assessment action on an assessment object. In that case
        /// ObjectId must hold a Guid string, since new Guid throws a FormatException otherwise, and
        /// the assessment type is looked up for it. Any other action or object type passes without
        /// a lookup.
        /// </summary>
        protected void ValidateWorkflow()
        {
            // The User assessment cannot be declined.
            if (WorkflowActionId == (byte)WorkflowAction.DeclineAssessment && WorkflowObjectTypeId == (byte)WorkflowObjectType.Assessment)
            {
                Logger.Instance.Verbose("Validating workflow for decline assessment");
                AssessmentType assessmentType = invitations.GetAssessmentTypeForInvitation(new Guid(ObjectId));
                if (assessmentType == AssessmentType.UserAssessment)
                {
                    // Callers that save the object receive this exception wrapped by the data
                    // portal, and the save never reaches the database.
                    throw new Exception("User Assessment cannot be declined");
                }
            }
        }
    }
}
