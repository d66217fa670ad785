/*
 * Holds one result string for a test action id under a parent result id, as a CSLA child object
 * that is saved through its parent rather than on its own. A new instance comes from
 * NewTestActionResult, which CSLA routes to Child_Create. An existing one is built by
 * GetTestActionResult from a reader row supplied by the caller. When the parent saves, CSLA calls
 * Child_Insert, Child_Update or Child_DeleteSelf according to the child's state. Each of these
 * checks rights against ResultId, then runs one stored procedure.
 */
using System;
using System.Text;
using System.ServiceModel;
using System.Reflection;
using System.DirectoryServices;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.ServiceModel.Activation;


using Csla;
using Csla.Serialization;
using Csla.Validation;
using Csla.Data;
using Alvovio.AM.Util;
using Alvovio.Logging;


namespace Alvovio.AM.Business
{
    [Serializable]
    public class TestActionResult : BusinessBase<TestActionResult>
    {

        #region Business methods


        public static readonly PropertyInfo<System.Guid> IdProperty = RegisterProperty<System.Guid>(p => p.Id, "Id");
        public System.Guid Id
        {
            get { return GetProperty(IdProperty); }
            set { SetProperty(IdProperty, value); }
        }

        /// <summary>
        /// This key is passed to the rights check on every write, so it must be set before the
        /// parent saves.
        /// </summary>
        public static readonly PropertyInfo<System.Guid> ResultIdProperty = RegisterProperty<System.Guid>(p => p.ResultId, "Result Id");
        public System.Guid ResultId
        {
            get { return GetProperty(ResultIdProperty); }
            set { SetProperty(ResultIdProperty, value); }
        }

        /// <summary>
        /// Read with GetString and no null check, so a NULL column loads as an empty string.
        /// </summary>
        public static readonly PropertyInfo<string> TestActionIdProperty = RegisterProperty<string>(p => p.TestActionId, "Test Action Id");
        public string TestActionId
        {
            get { return GetProperty(TestActionIdProperty); }
            set { SetProperty(TestActionIdProperty, value); }
        }

        public static readonly PropertyInfo<string> ResultProperty = RegisterProperty<string>(p => p.Result, "Result");
        public string Result
        {
            get { return GetProperty(ResultProperty); }
            set { SetProperty(ResultProperty, value); }
        }
        
        #endregion

        #region Factory Methods


        /// <summary>
        /// Internal, so only code in this assembly can create one. CreateChild runs Child_Create
        /// locally.
        /// </summary>
        internal static TestActionResult NewTestActionResult()
        {
            return DataPortal.CreateChild<TestActionResult>();
        }

        /// <summary>
        /// The reader must already be positioned on a row, because this method never calls Read.
        /// MarkOld makes a later save run Child_Update instead of Child_Insert. CheckRules is
        /// needed because Fetch loads with LoadProperty, which skips the rules.
        /// </summary>
        internal static TestActionResult GetTestActionResult(SafeDataReader dr)
        {
            TestActionResult obj = new TestActionResult();
            obj.MarkAsChild();
            obj.Fetch(dr);
            obj.MarkOld();
            obj.BusinessRules.CheckRules();
            return obj;
        }

        private TestActionResult()
        {
            // Marking the object as a child in the constructor means any instance, including one
            // built directly by GetTestActionResult, refuses a standalone save.
            MarkAsChild();
        }

        #endregion

        [RunLocal]
        protected override void Child_Create()
        {
            // Only Id is set here; ResultId stays Guid.Empty until the caller assigns the parent's
            // id.
            LoadProperty(IdProperty, Guid.NewGuid());

            
            var args = new DataPortalHookArgs();

            // Runs the base child create after the new key is loaded.
            base.Child_Create();
        }

        #region Data Access

        /// <summary>
        /// Maps the current row's columns one to one onto the four properties without marking
        /// anything dirty.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            // Value properties
            LoadProperty(IdProperty, dr.GetGuid("Id"));
            LoadProperty(ResultIdProperty, dr.GetGuid("ResultId"));
            LoadProperty(TestActionIdProperty, dr.GetString("TestActionId"));
            LoadProperty(ResultProperty, dr.GetString("Result"));
            

            var args = new DataPortalHookArgs(dr);
        }

        /// <summary>
        /// inserts a new test action result
        /// </summary>
        [RunLocal]
        private void Child_Insert()
        {
            // Rights depend on the parent result, not on this row. The check runs before the
            // connection opens.
            ValidateHelper.AuthorizeQuestionnaireResultUsers(base.ReadProperty(ResultIdProperty));

            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.AddTestActionResult", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@ResultId", ReadProperty(ResultIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@TestActionId", ReadProperty(TestActionIdProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Result", ReadProperty(ResultProperty)).DbType = DbType.String;
                    

                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// updates an existing test action result
        /// </summary>
        [RunLocal]
        private void Child_Update()
        {
            // Sends the same parameters as insert; @Id picks the row to change.
            ValidateHelper.AuthorizeQuestionnaireResultUsers(base.ReadProperty(ResultIdProperty));
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.UpdateTestActionResult", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@ResultId", ReadProperty(ResultIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@TestActionId", ReadProperty(TestActionIdProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Result", ReadProperty(ResultProperty)).DbType = DbType.String;
                    

                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        [RunLocal]
        private void Child_DeleteSelf()
        {
            // Runs the same rights check as insert and update, using the ResultId held in memory.
            ValidateHelper.AuthorizeQuestionnaireResultUsers(base.ReadProperty(ResultIdProperty));
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {

                using (var cmd = SQLHelper.GetCommand("RAM.DeleteTestActionResult", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    // Guid.Empty is sent as SQL NULL, and any other Id is sent as is. For example,
                    // an object whose Id was set to Guid.Empty deletes with @Id = NULL.
                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty).Equals(System.Guid.Empty) ? System.DBNull.Value : (object)ReadProperty(IdProperty)).DbType = DbType.Guid;

                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        #endregion
    }
}
