/*
 * Represents one invitation template row as an editable CSLA business object: a GUID key, display
 * name, optional description and a serialized list string. Callers use the static factories, which
 * hand off to the data portal. The portal runs the matching DataPortal_ method, which calls a RAM
 * stored procedure over a connection from SQLHelper. Both fetch paths end in Fetch(SqlCommand),
 * which loads only the first returned row, and then re-run the business rules. Insert, update,
 * delete and the criteria fetch first call ValidateHelper.AuthorizeAdminOrPowerUsers; the fetch by
 * GUID has no such call.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq.Expressions;

using Csla;
using Csla.Data;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// InvitationTemplate Entity
    /// </summary>
    [Serializable]
    public class InvitationTemplate : BusinessBase<InvitationTemplate>
    {
        #region Properties

        /// <summary>
        /// Registers the key with the CSLA field manager; the lambda names the property, and the
        /// string is the friendly name used in rule messages.
        /// </summary>
        public static readonly PropertyInfo<Guid> InvitationTemplateGUIDProperty = RegisterProperty<Guid>(p => p.InvitationTemplateGUID, "Invitation Template GUID");
        /// <summary>
        /// .
        /// </summary>
        public Guid InvitationTemplateGUID
        {
            get { return GetProperty(InvitationTemplateGUIDProperty); }
            // SetProperty goes through authorization and business rules and marks the object
            // dirty, unlike the LoadProperty calls used in the data access methods.
            set { SetProperty(InvitationTemplateGUIDProperty, value); }
        }

        public static readonly PropertyInfo<string> DisplayNameProperty = RegisterProperty<string>(p => p.DisplayName, "Display Name");
        /// <summary>
        /// .
        /// </summary>
        public string DisplayName
        {
            get { return GetProperty(DisplayNameProperty); }
            set { SetProperty(DisplayNameProperty, value); }
        }

        public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(p => p.Description, "Description");
        /// <summary>
        /// .
        /// </summary>
        public string Description
        {
            get { return GetProperty(DescriptionProperty); }
            set { SetProperty(DescriptionProperty, value); }
        }

        /// <summary>
        /// Holds the list as a single string; this class only stores it and passes it to the
        /// database, and never parses it.
        /// </summary>
        public static readonly PropertyInfo<string> SerializedListProperty = RegisterProperty<string>(p => p.SerializedList, "Serialized List");
        /// <summary>
        /// .
        /// </summary>
        public string SerializedList
        {
            get { return GetProperty(SerializedListProperty); }
            set { SetProperty(SerializedListProperty, value); }
        }

        #endregion
        #region Factory Methods

        /// <summary>
        /// Factory Method to create new InvitationTemplate
        /// </summary>
        /// <returns></returns>
        public static InvitationTemplate NewInvitationTemplate()
        {
            // Runs DataPortal_Create, which is marked RunLocal, so it executes in the calling
            // process and gives the new object a fresh GUID.
            return DataPortal.Create<InvitationTemplate>();
        }

        /// <summary>
        /// Factory Method to retrieve InvitationTemplate
        /// </summary>
        /// <returns></returns>
        public static InvitationTemplate GetInvitationTemplate(Guid invitationTemplateGUID)
        {
            // The Guid argument selects the DataPortal_Fetch(Guid) overload; the criteria overload
            // of GetInvitationTemplate lands in DataPortal_Fetch(FetchInvitationTemplateCriteria)
            // instead.
            return DataPortal.Fetch<InvitationTemplate>(invitationTemplateGUID);
        }

        /// <summary>
        /// Factory Method to delete InvitationTemplate
        /// </summary>
        /// <returns></returns>
        public static void DeleteInvitationTemplate(Guid invitationTemplateGUID)
        {
            // Deletes by GUID through DataPortal_Delete without loading the object first.
            DataPortal.Delete<InvitationTemplate>(invitationTemplateGUID);
        }

        /// <summary>
        /// Intialize with required values - for Data Binding use
        /// </summary>
        private InvitationTemplate() { /* require use of factory methods */ }

        #endregion
        #region Server-Side Data Access

        /// <summary>
        /// create new InvitationTemplates
        /// </summary>
        [RunLocal]
        protected override void DataPortal_Create()
        {
            // LoadProperty sets values without running rules or marking fields changed, so the new
            // key is in place before the base create runs.
            LoadProperty(InvitationTemplateGUIDProperty, Guid.NewGuid());
            LoadProperty(DescriptionProperty, null);
            var args = new DataPortalHookArgs();
            base.DataPortal_Create();
        }

        /// <summary>
        /// Retrieve an existing InvitationTemplates
        /// </summary>
        protected void DataPortal_Fetch(Guid invitationTemplateGUID)
        {
            // The connection and the command are disposed at the end of their using blocks, so the
            // reader in Fetch(SqlCommand) has to be fully consumed inside them.
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetInvitationTemplate", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // AddWithValue infers the parameter type from the value; setting DbType
                    // afterwards pins it to a GUID.
                    cmd.Parameters.AddWithValue("@InvitationTemplateGUID", invitationTemplateGUID).DbType = DbType.Guid;
                    var args = new DataPortalHookArgs(cmd, invitationTemplateGUID);
                    Fetch(cmd);
                }
            }
            // Rules run after loading because LoadProperty skipped them. If no row came back, the
            // rules see Guid.Empty and null strings.
            BusinessRules.CheckRules();
        }

        private void Fetch(SqlCommand cmd)
        {
            // SafeDataReader wraps the raw reader so that its typed getters return default values
            // for DBNull instead of throwing.
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                // Only the first row is used: extra rows are ignored, and an empty result leaves
                // every property at its current value.
                if (dr.Read())
                {
                    Fetch(dr);
                }
            }
        }

        private void Fetch(SafeDataReader dr)
        {
            LoadProperty(InvitationTemplateGUIDProperty, dr.GetGuid("InvitationTemplateGUID"));
            LoadProperty(DisplayNameProperty, dr.GetString("DisplayName"));
            // SafeDataReader.GetString turns DBNull into an empty string, so the explicit IsDBNull
            // check keeps a missing description as null. DisplayName and SerializedList get an
            // empty string when their column is NULL.
            LoadProperty(DescriptionProperty, !dr.IsDBNull("Description") ? dr.GetString("Description") : null);
            LoadProperty(SerializedListProperty, dr.GetString("SerializedList"));
            var args = new DataPortalHookArgs(dr);
        }

        /// <summary>
        /// Insert a new InvitationTemplate
        /// </summary>
        protected override void DataPortal_Insert()
        {
            // The authorization helper is called before the connection opens, so it can stop the
            // save before any database work.
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.AddInvitationTemplate", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@InvitationTemplateGUID", ReadProperty(InvitationTemplateGUIDProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@DisplayName", ReadProperty(DisplayNameProperty)).DbType = DbType.String;
                    // A null description is sent as DBNull.Value, because a parameter whose value
                    // is null is treated by ADO.NET as not supplied.
                    cmd.Parameters.AddWithValue("@Description", ReadProperty(DescriptionProperty) != null ? ReadProperty(DescriptionProperty) : (object)DBNull.Value).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@SerializedList", ReadProperty(SerializedListProperty)).DbType = DbType.String;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Update an InvitationTemplate
        /// </summary>
        protected override void DataPortal_Update()
        {
            // Uses the same check and parameter mapping as insert; only the stored procedure
            // differs, so keep the two in step when adding fields.
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.UpdateInvitationTemplate", ctx.Connection))
                {
					cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@InvitationTemplateGUID", ReadProperty(InvitationTemplateGUIDProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@DisplayName", ReadProperty(DisplayNameProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Description", ReadProperty(DescriptionProperty) != null ? ReadProperty(DescriptionProperty) : (object)DBNull.Value).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@SerializedList", ReadProperty(SerializedListProperty)).DbType = DbType.String;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Self delete the InvitationTemplate
        /// </summary>
        protected override void DataPortal_DeleteSelf()
        {
            // Routes the object's own delete through DataPortal_Delete, so both delete paths share
            // the authorization call and the same procedure.
            DataPortal_Delete(InvitationTemplateGUID);
        }

        /// <summary>
        /// Delete an InvitationTemplate
        /// </summary>
        protected void DataPortal_Delete(Guid invitationTemplateGUID)
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.DeleteInvitationTemplate", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@InvitationTemplateGUID", invitationTemplateGUID).DbType = DbType.Guid;
                    var args = new DataPortalHookArgs(cmd, invitationTemplateGUID);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        #endregion

        //Fecth Criteria class for extended fetch methods
        public class FetchInvitationTemplateCriteria
        {
            /// <summary>
            /// For the AssessmentID type, this holds an assessment's id, not a template GUID.
            /// </summary>
            public Guid ID { get; set; }
            public FetchInvitationTemplateCriteriaType Type { get; set; }
        }

        /// <summary>
        /// The values start at 1, so a criteria object whose Type was never set holds 0 and falls
        /// into the default branch.
        /// </summary>
        public enum FetchInvitationTemplateCriteriaType
        {
            AssessmentID = 1,
        }

        /// <summary>
        /// Factory Method to retrieve InvitationTemplate by criteria
        /// </summary>
        /// <returns></returns>
        public static InvitationTemplate GetInvitationTemplate(FetchInvitationTemplateCriteria criteria)
        {
            // The data portal routes this to DataPortal_Fetch(FetchInvitationTemplateCriteria) by
            // the argument's type.
            return DataPortal.Fetch<InvitationTemplate>(criteria);
        }

        /// <summary>
        /// Fetch entity by the criteria
        /// </summary>
        /// <param name="criteria"></param>
        protected void DataPortal_Fetch(FetchInvitationTemplateCriteria criteria)
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand())
                {

                    // The connection must be assigned before SetInvitationTemplateCommand runs,
                    // because that method both configures and executes the command.
                    cmd.Connection = ctx.Connection;
                    var args = new DataPortalHookArgs(cmd);
                    SetInvitationTemplateCommand(cmd, criteria);
                }
            }
            BusinessRules.CheckRules();
        }

        /// <summary>
        /// Assiging the criteria to the given command
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="criteria"></param>
        void SetInvitationTemplateCommand(SqlCommand cmd, FetchInvitationTemplateCriteria criteria)
        {
            // Picks the procedure and parameters by criteria type and then runs Fetch(SqlCommand).
            // Example: Type = AssessmentID with ID set to an assessment's Guid calls
            // GetInvitationTemplateForAssessmentSchedule with @AssessmentID. A Type left at 0
            // throws NotImplementedException.
            switch (criteria.Type)
            {                    
                case FetchInvitationTemplateCriteriaType.AssessmentID:
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "[RAM].[GetInvitationTemplateForAssessmentSchedule]";
                    cmd.Parameters.AddWithValue("@AssessmentID", criteria.ID).DbType = DbType.Guid;
                    Fetch(cmd);
                    break;
                default:
                    throw new NotImplementedException("Criteria to retreive invitation template not supported");
            }
        }
    }
}
