using System;

using Csla;
using Csla.Serialization;
using Csla.Data;
using System.Data.SqlClient;
using System.Data;
using System.IO;
using System.Text;
using System.Linq;
using Alvovio.AM.Util;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// QuestionnaireSchedule (editable root object).<br />
    /// This is a generated base class of <see cref="QuestionnaireSchedule"/> business object.
    /// </summary>
    [Serializable()]
    public partial class QuestionnaireSchedule : BusinessBase<QuestionnaireSchedule>
    {
        #region Business Properties

        /// <summary>
        /// Maintains metadata about <see cref="ID"/> property.
        /// </summary>
        public static readonly PropertyInfo<System.Guid> IDProperty = RegisterProperty<System.Guid>(p => p.ID, "ID");
        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        /// <value>The ID.</value>
        public System.Guid ID
        {
            get { return GetProperty(IDProperty); }
            set { SetProperty(IDProperty, value); }
        }

        public static readonly PropertyInfo<System.Guid> AssessmentIDProperty = RegisterProperty<System.Guid>(p => p.AssessmentID, "Assessment ID");
        /// <summary>
        /// Gets or sets the AssessmentID.
        /// </summary>
        /// <value>The ID.</value>
        public System.Guid AssessmentID
        {
            get { return GetProperty(AssessmentIDProperty); }
            set { SetProperty(AssessmentIDProperty, value); }
        }
        
        public static readonly PropertyInfo<System.Guid> ScheduleIDProperty = RegisterProperty<System.Guid>(p => p.ScheduleID, "Schedule ID");
        /// <summary>
        /// Gets or sets the ScheduleID.
        /// </summary>
        /// <value>The ID.</value>
        public System.Guid ScheduleID
        {
            get { return GetProperty(ScheduleIDProperty); }
            set { SetProperty(ScheduleIDProperty, value); }
        }
        
        public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(p => p.Name, "Name");
        /// <summary>
        /// Gets or sets the Name.
        /// </summary>
        /// <value>The Name.</value>
        public string Name
        {
            get { return GetProperty(NameProperty); }
            set { SetProperty(NameProperty, value); }
        }
        
        public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(p => p.Description, "Description");
        /// <summary>
        /// Gets or sets the Description.
        /// </summary>
        /// <value>The Description.</value>
        public string Description
        {
            get { return GetProperty(DescriptionProperty); }
            set { SetProperty(DescriptionProperty, value); }
        }
        
        public static readonly PropertyInfo<string> CreatedByProperty = RegisterProperty<string>(p => p.CreatedBy, "Created By");
        /// <summary>
        /// Gets or sets the CreatedBy.
        /// </summary>
        /// <value>The CreatedBy.</value>
        public string CreatedBy
        {
            get { return GetProperty(CreatedByProperty); }
            set { SetProperty(CreatedByProperty, value); }
        }
        
        public static readonly PropertyInfo<System.DateTime> CreationDateProperty = RegisterProperty<System.DateTime>(p => p.CreationDate, "Creation Date");
        /// <summary>
        /// Gets or sets the CreationDate.
        /// </summary>
        /// <value>The CreationDate.</value>
        public DateTime CreationDate
        {
            get { return GetProperty(CreationDateProperty); }
            set { SetProperty(CreationDateProperty, value); }
        }
        
        public static readonly PropertyInfo<System.DateTime> ModificationDateProperty = RegisterProperty<System.DateTime>(p => p.ModificationDate, "Modification Date");
        /// <summary>
        /// Gets or sets the ModificationDate.
        /// </summary>
        /// <value>The ModificationDate.</value>
        public DateTime ModificationDate
        {
            get { return GetProperty(ModificationDateProperty); }
            set { SetProperty(ModificationDateProperty, value); }
        }
        
        public static readonly PropertyInfo<System.Nullable<System.DateTime>> ExpirationDateProperty = RegisterProperty<System.Nullable<System.DateTime>>(p => p.ExpirationDate, "Expiration Date");
        /// <summary>
        /// Gets or sets the ExpirationDate.
        /// </summary>
        /// <value>The ExpirationDate.</value>
        public System.Nullable<DateTime> ExpirationDate
        {
            get { return GetProperty(ExpirationDateProperty); }
            set { SetProperty(ExpirationDateProperty, value); }
        }
        
        public static readonly PropertyInfo<System.Nullable<System.DateTime>> NextReviewStartDateProperty = RegisterProperty<System.Nullable<System.DateTime>>(p => p.NextReviewStartDate, "Next Review Start Date");
        /// <summary>
        /// Gets or sets the NextReviewStartDate.
        /// </summary>
        /// <value>The NextReviewStartDate.</value>
        public System.Nullable<DateTime> NextReviewStartDate
        {
            get { return GetProperty(NextReviewStartDateProperty); }
            set { SetProperty(NextReviewStartDateProperty, value); }
        }
        
        public static readonly PropertyInfo<bool> IsRepeatProperty = RegisterProperty<bool>(p => p.IsRepeat, "Is Repeat");
        /// <summary>
        /// Gets or sets the IsRepeat.
        /// </summary>
        /// <value>The IsRepeat.</value>
        public bool IsRepeat
        {
            get { return GetProperty(IsRepeatProperty); }
            set { SetProperty(IsRepeatProperty, value); }
        }
        
        public static readonly PropertyInfo<bool> IsCancelledProperty = RegisterProperty<bool>(p => p.IsCancelled, "Is Cancelled");
        /// <summary>
        /// Gets or sets the IsCancelled.
        /// </summary>
        /// <value>The IsCancelled.</value>
        public bool IsCancelled
        {
            get { return GetProperty(IsCancelledProperty); }
            set { SetProperty(IsCancelledProperty, value); }
        }
        
        public static readonly PropertyInfo<string> DataProperty = RegisterProperty<string>(p => p.Data, "Data");
        /// <summary>
        /// Gets or sets the Data.
        /// </summary>
        /// <value>The Data.</value>
        public string Data
        {
            get { return GetProperty(DataProperty); }
            set { SetProperty(DataProperty, value); }
        }

        public static readonly PropertyInfo<System.Guid> TemplateIdProperty = RegisterProperty<System.Guid>(p => p.TemplateId, "Template Id");
        /// <summary>
        /// Gets or sets the Template Id.
        /// </summary>
        /// <value>The Template Id.</value>
        public System.Guid TemplateId
        {
            get { return GetProperty(TemplateIdProperty); }
            set { SetProperty(TemplateIdProperty, value); }
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Factory method. Creates a new <see cref="QuestionnaireSchedule"/> object.
        /// </summary>
        /// <returns>A reference to the created <see cref="QuestionnaireSchedule"/> object.</returns>
        public static QuestionnaireSchedule NewQuestionnaireSchedule()
        {
            // Creation runs locally because DataPortal_Create is marked RunLocal, so no database
            // call happens until the object is saved.
            return DataPortal.Create<QuestionnaireSchedule>();
        }

        /// <summary>
        /// Factory method. Loads a <see cref="QuestionnaireSchedule"/> object, based on given parameters.
        /// </summary>
        /// <param name="id">The ID parameter of the QuestionnaireSchedule to fetch.</param>
        /// <returns>A reference to the fetched <see cref="QuestionnaireSchedule"/> object.</returns>
        public static QuestionnaireSchedule GetQuestionnaireSchedule(System.Guid id)
        {
            return DataPortal.Fetch<QuestionnaireSchedule>(id);
        }

        /// <summary>
        /// Factory method. Deletes a <see cref="QuestionnaireSchedule"/> object, based on given parameters.
        /// </summary>
        /// <param name="id">The ID of the QuestionnaireSchedule to delete.</param>
        public static void DeleteQuestionnaireSchedule(System.Guid id)
        {
            DataPortal.Delete<QuestionnaireSchedule>(id);
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="QuestionnaireSchedule"/> class.
        /// </summary>
        /// <remarks> Do not use to create a Csla object. Use factory methods instead.</remarks>
        private QuestionnaireSchedule()
        { /* require use of factory method */ }

        #endregion

        #region Data Access methods

        /// <summary>
        /// Loads default values for the <see cref="QuestionnaireSchedule"/> object properties.
        /// </summary>
        [RunLocal]
        protected override void DataPortal_Create()
        {   
            // this is a new schedule, generate its ID
            LoadProperty(IDProperty, System.Guid.NewGuid());

            // New schedules start with the optional fields explicitly null, matching what Fetch
            // loads for DBNull columns.
            LoadProperty(DescriptionProperty, null);
            LoadProperty(ExpirationDateProperty, null);

            LoadProperty(NextReviewStartDateProperty, null);

            LoadProperty(DataProperty, null);
            // OnCreate runs after the defaults are set, so a hook can override any of them.
            DataPortalHookArgs args = new DataPortalHookArgs();
            OnCreate(args);

            // The base call must come last so the object is marked new only after all values are
            // loaded.
            base.DataPortal_Create();
        }


        /// <summary>
        /// Loads a <see cref="QuestionnaireSchedule"/> object from the database, based on given parameters.
        /// </summary>
        /// <param name="id">The ID of the QuestionnaireSchedule to fetch.</param>
        protected void DataPortal_Fetch(System.Guid id)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetQuestionnaireSchedule", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@ID", id).DbType = DbType.Guid;
                    // The hook receives both the command and the ID, so an OnFetchPre handler can
                    // change parameters before the query runs.
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd, id);
                    OnFetchPre(args);
                    Fetch(cmd);
                    OnFetchPost(args);
                }
            }
            // Rules are checked after the connection is closed so that validation state reflects
            // the loaded values rather than the empty defaults.
            BusinessRules.CheckRules();
        }

        private void Fetch(SqlCommand cmd)
        {
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                // If the procedure returns no row, no property is loaded and the object keeps the
                // defaults it was constructed with; no exception is raised for a missing schedule.
                if (dr.Read())
                {
                    // Only the first row is read; any further rows the procedure returns are
                    // ignored.
                    Fetch(dr);
                }
            }
        }

        /// <summary>
        /// Loads a <see cref="QuestionnaireSchedule"/> object from the given SafeDataReader.
        /// </summary>
        /// <param name="dr">The SafeDataReader to use.</param>
        private void Fetch(SafeDataReader dr)
        {
            // Value properties
            LoadProperty(IDProperty, dr.GetGuid("ID"));
            // The column read is QuestionnaireID, not AssessmentID; renaming either side alone
            // breaks the load with a missing-column error from the reader.
            LoadProperty(AssessmentIDProperty, dr.GetGuid("QuestionnaireID"));
            LoadProperty(ScheduleIDProperty, dr.GetGuid("ScheduleID"));
            LoadProperty(NameProperty, dr.GetString("Name"));
            // Nullable columns are tested with IsDBNull first so a missing value becomes null
            // instead of the reader's substitute value.
            LoadProperty(DescriptionProperty, dr.IsDBNull("Description") ? null : dr.GetString("Description"));
            LoadProperty(CreatedByProperty, dr.GetString("CreatedBy"));
            LoadProperty(CreationDateProperty, dr.GetDateTime("CreationDate"));
            LoadProperty(ModificationDateProperty, dr.GetDateTime("ModificationDate"));
            LoadProperty(ExpirationDateProperty, dr.IsDBNull("ExpirationDate") ? ((DateTime?)null) : dr.GetDateTime("ExpirationDate"));
            LoadProperty(NextReviewStartDateProperty, dr.IsDBNull("NextReviewStartDate") ? ((DateTime?)null) : dr.GetDateTime("NextReviewStartDate"));
            LoadProperty(IsRepeatProperty, dr.GetBoolean("IsRepeat"));
            LoadProperty(IsCancelledProperty, dr.GetBoolean("IsCancelled"));
            LoadProperty(DataProperty, dr.IsDBNull("Data") ? null : dr.GetString("Data"));
            LoadProperty(TemplateIdProperty, dr.GetGuid("TemplateId"));
            DataPortalHookArgs args = new DataPortalHookArgs(dr);
            // The read hook runs after all columns are loaded, so a handler sees a fully populated
            // object and may read extra columns from the same row.
            OnFetchRead(args);
        }

        /// <summary>
        /// Inserts a new <see cref="QuestionnaireSchedule"/> object in the database.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            // The role check runs before any connection is opened, so an unauthorised caller never
            // reaches the database.
            ValidateHelper.AuthorizeAdminOrPowerUsers();

            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.AddQuestionnaireSchedule", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@ID", ReadProperty(IDProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@QuestionnaireID", ReadProperty(AssessmentIDProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@ScheduleID", ReadProperty(ScheduleIDProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@Name", ReadProperty(NameProperty)).DbType = DbType.String;
                    // Description is nullable in the database, so a null string is sent as
                    // DBNull.Value; the (object) cast lets both branches of the conditional share
                    // one type.
                    cmd.Parameters.AddWithValue("@Description", ReadProperty(DescriptionProperty) == null ? DBNull.Value : (object)ReadProperty(DescriptionProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@CreatedBy", ReadProperty(CreatedByProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@CreationDate", ReadProperty(CreationDateProperty)).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@ModificationDate", ReadProperty(ModificationDateProperty)).DbType = DbType.DateTime;
                    // A null ExpirationDate is passed as DBNull.Value, like Description and Data
                    // above and below; keep this parameter in step
                    // with the Update version when changing how nulls are sent.
                    cmd.Parameters.AddWithValue("@ExpirationDate", ReadProperty(ExpirationDateProperty) == null ? DBNull.Value : (object)ReadProperty(ExpirationDateProperty)).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@NextReviewStartDate", ReadProperty(NextReviewStartDateProperty) == null ? DBNull.Value : (object)ReadProperty(NextReviewStartDateProperty)).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@IsRepeat", ReadProperty(IsRepeatProperty)).DbType = DbType.Boolean;
                    cmd.Parameters.AddWithValue("@IsCancelled", ReadProperty(IsCancelledProperty)).DbType = DbType.Boolean;
                    cmd.Parameters.AddWithValue("@Data", ReadProperty(DataProperty) == null ? DBNull.Value : (object)ReadProperty(DataProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@TemplateId", ReadProperty(TemplateIdProperty)).DbType = DbType.Guid;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    OnInsertPre(args);
                    cmd.ExecuteNonQuery();
                    OnInsertPost(args);
                }
            }
        }

        /// <summary>
        /// Updates in the database all changes made to the <see cref="QuestionnaireSchedule"/> object.
        /// </summary>
        protected override void DataPortal_Update()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();

            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.UpdateQuestionnaireSchedule", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@ID", ReadProperty(IDProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@QuestionnaireID", ReadProperty(AssessmentIDProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@ScheduleID", ReadProperty(ScheduleIDProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@Name", ReadProperty(NameProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Description", ReadProperty(DescriptionProperty) == null ? DBNull.Value : (object)ReadProperty(DescriptionProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@CreatedBy", ReadProperty(CreatedByProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@CreationDate", ReadProperty(CreationDateProperty)).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@ModificationDate", ReadProperty(ModificationDateProperty)).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@ExpirationDate", ReadProperty(ExpirationDateProperty) == null ? DBNull.Value : (object)ReadProperty(ExpirationDateProperty)).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@NextReviewStartDate", ReadProperty(NextReviewStartDateProperty) == null ? DBNull.Value : (object)ReadProperty(NextReviewStartDateProperty)).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@IsRepeat", ReadProperty(IsRepeatProperty)).DbType = DbType.Boolean;
                    cmd.Parameters.AddWithValue("@IsCancelled", ReadProperty(IsCancelledProperty)).DbType = DbType.Boolean;
                    cmd.Parameters.AddWithValue("@Data", ReadProperty(DataProperty) == null ? DBNull.Value : (object)ReadProperty(DataProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@TemplateId", ReadProperty(TemplateIdProperty)).DbType = DbType.Guid;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    OnUpdatePre(args);
                    cmd.ExecuteNonQuery();
                    OnUpdatePost(args);
                }
            }
        }

        /// <summary>
        /// Self deletes the <see cref="QuestionnaireSchedule"/> object from database.
        /// </summary>
        protected override void DataPortal_DeleteSelf()
        {
            // Self-delete routes through the same path as the static delete, so the same role
            // check and hooks apply to both.
            DataPortal_Delete(ID);
        }

        /// <summary>
        /// Deletes the <see cref="QuestionnaireSchedule"/> object from database.
        /// </summary>
        /// <param name="id">The ID of the QuestionnaireSchedule to delete.</param>
        protected void DataPortal_Delete(System.Guid id)
        {
            // Deleting requires the same roles as inserting and updating.
            ValidateHelper.AuthorizeAdminOrPowerUsers();

            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.DeleteQuestionnaireSchedule", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@ID", id).DbType = DbType.Guid;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd, id);
                    OnDeletePre(args);
                    cmd.ExecuteNonQuery();
                    OnDeletePost(args);
                }
            }
        }

        #endregion
        #region Additional Code

        #region DataPortal for Fetch by unique key

        /// <summary>
        /// Wraps the assessment ID so the data portal picks the DataPortal_Fetch overload that
        /// loads by assessment instead of by schedule ID.
        /// </summary>
        public class QuestionnaireScheduleForAssessmentIdCriteria
        {
            public Guid AssessmentId { get; set; }
            public QuestionnaireScheduleForAssessmentIdCriteria(Guid assessmentId)
            {
                this.AssessmentId = assessmentId;
            }
        }

        /// <summary>
        /// Returns the schedule tied to one assessment; a missing row yields an object with default
        /// values, not null.
        /// </summary>
        public static QuestionnaireSchedule GetQuestionnaireSchedule(QuestionnaireScheduleForAssessmentIdCriteria criteria)
        {
            // Null and empty criteria are rejected on the calling side, logged, and thrown before
            // any data portal call is made.
            if (null == criteria)
            {
                string errorMessage = "Null criteria received to get question metadata list";
                Logger.Instance.Error(errorMessage);
                throw new Exception(errorMessage);
            }
            // Guid.Empty is treated as "no assessment given" and never sent to the database.
            if (criteria.AssessmentId == Guid.Empty)
            {
                string errorMessage = "Assessment Id is empty";
                Logger.Instance.Error(errorMessage);
                throw new Exception(errorMessage);
            }

            return DataPortal.Fetch<QuestionnaireSchedule>(criteria);
        }

        /// <summary>
        /// Loads a <see cref="QuestionnaireSchedule"/> object from the database, based on given parameters.
        /// </summary>
        /// <param name="criteria">The criteria holding the AssessmentID of the QuestionnaireSchedule to fetch.</param>
        protected void DataPortal_Fetch(QuestionnaireScheduleForAssessmentIdCriteria criteria)
        {
            // Fetching by assessment requires administrator or power-user rights, while fetching
            // by ID has no such check.
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetQuestionnaireScheduleForAssessmentId", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@AssessmentID", criteria.AssessmentId).DbType = DbType.Guid;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd, criteria.AssessmentId);
                    OnFetchPre(args);
                    Fetch(cmd);
                    OnFetchPost(args);
                }
            }
            BusinessRules.CheckRules();
        }
        #endregion

        #endregion

    }
}
