/*
 * Editable child object linking a questionnaire result to an artifact result by their two Guids.
 * It is loaded only as a child row through GetQuestionnaireArtifactResultMap and persisted by the
 * CSLA child data portal, which calls Child_Insert for a new object, Child_Update for a changed
 * existing one and Child_DeleteSelf for one marked deleted. Each of these routines opens a
 * connection manager, passes both Guids to its own RAM stored procedure and executes it without
 * reading a result.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq.Expressions;
using System.Reflection;
using Csla;
using Csla.Data;

namespace Alvovio.AM.Business
{
    [Serializable()]
    public class QuestionnaireArtifactResultMap : BusinessBase<QuestionnaireArtifactResultMap>
    {
        /// <summary>
        /// Registered property metadata; the getter and setter go through CSLA, so setting a
        /// different value marks the object dirty and runs its rules.
        /// </summary>
        public static readonly PropertyInfo<System.Guid> QuestionnaireResultIdProperty = RegisterProperty<System.Guid>(p => p.QuestionnaireResultId, "Questionnaire Result Id");
        public System.Guid QuestionnaireResultId 
        { 
            get { return GetProperty<System.Guid>(QuestionnaireResultIdProperty); }
            set { SetProperty<System.Guid>(QuestionnaireResultIdProperty, value); }
        }

        public static readonly PropertyInfo<System.Guid> ArtifactResultIdProperty = RegisterProperty<System.Guid>(p => p.ArtifactResultId, "Artifact Result Id");
        public System.Guid ArtifactResultId 
        { 
            get { return GetProperty<System.Guid>(ArtifactResultIdProperty); }
            set { SetProperty<System.Guid>(ArtifactResultIdProperty, value); }
        }

        #region Factory Methods
        /// <summary>
        /// The order matters: the object is marked as a child, filled with LoadProperty, then
        /// MarkOld clears the new and dirty flags so the next save does not insert it again, and
        /// rules are checked last because LoadProperty does not run them.
        /// </summary>
        internal static QuestionnaireArtifactResultMap GetQuestionnaireArtifactResultMap(SafeDataReader dr)
        {
            QuestionnaireArtifactResultMap item = new QuestionnaireArtifactResultMap();
            item.MarkAsChild();
            item.Fetch(dr);
            item.MarkOld();
            item.BusinessRules.CheckRules();

            return item;
        }

        /// <summary>
        /// Private, so instances come only from the factory in this class, and each one is a child
        /// that cannot be saved on its own.
        /// </summary>
        private QuestionnaireArtifactResultMap()
        { 
            MarkAsChild();
        }
      #endregion

        #region Data Access

        private void Fetch(SafeDataReader dr)
        {

            // LoadProperty sets the values without marking the object dirty or checking rules; a
            // null column comes back from SafeDataReader as Guid.Empty.
            LoadProperty<System.Guid>(QuestionnaireResultIdProperty, dr.GetGuid("QuestionnaireResultId"));
            LoadProperty<System.Guid>(ArtifactResultIdProperty, dr.GetGuid("ArtifactResultId"));

            DataPortalHookArgs args = new DataPortalHookArgs(dr);
        }

        [RunLocal]
        private void Child_Insert()
        {
            using (SqlConnectionManager cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.AddQuestionnaireArtifactResultMap", cm.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Both keys are read with ReadProperty, which bypasses property read
                    // authorization.
                    cmd.Parameters.AddWithValue("@QuestionnaireResultId", ReadProperty<System.Guid>(QuestionnaireResultIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@ArtifactResultId", ReadProperty<System.Guid>(ArtifactResultIdProperty)).DbType = DbType.Guid;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        [RunLocal]
        private void Child_Update()
        {
            using (SqlConnectionManager cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                // The update procedure receives the same two Guids that identify the row, since
                // the object has no other fields.
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.UpdateQuestionnaireArtifactResultMap", cm.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@QuestionnaireResultId", ReadProperty<System.Guid>(QuestionnaireResultIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@ArtifactResultId", ReadProperty<System.Guid>(ArtifactResultIdProperty)).DbType = DbType.Guid;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// This procedure gets the same two Guids, so the row to delete is identified from this
        /// object.
        /// </summary>
        [RunLocal]
        private void Child_DeleteSelf()
        {
            using (SqlConnectionManager cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.DeleteQuestionnaireArtifactResultMap", cm.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@QuestionnaireResultId", ReadProperty<System.Guid>(QuestionnaireResultIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@ArtifactResultId", ReadProperty<System.Guid>(ArtifactResultIdProperty)).DbType = DbType.Guid;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        #endregion
    }
}
