/*
 * Represents one mapping between a test action, keyed by a string id, and a condition keyed by a
 * Guid, along with created and modified timestamps. It is a child object saved by its list. Rows
 * are loaded through GetTestActionConditionMap, which fills all four values and marks the object
 * old. Each save method first calls ValidateHelper.AuthorizeAdminOrPowerUsers and then runs its
 * stored procedure. The dates are held as SmartDate but exposed as strings, so callers read and
 * write them as text.
 */
using Csla;
using Csla.Data;
using System;
using System.Data.SqlClient;

namespace Alvovio.AM.Business
{
    [Serializable()]
    public class TestActionConditionMap : BusinessBase<TestActionConditionMap>
    {
        #region Business Methods

        /// <summary>
        /// The test action id is a string here, unlike the Guid condition id, and it is sent to the
        /// database typed as String.
        /// </summary>
        public static readonly PropertyInfo<string> TestActionIdProperty = RegisterProperty<string>(p => p.TestActionId, "Test Action Id");

        public string TestActionId
        {
            get { return GetProperty(TestActionIdProperty); }
            set { SetProperty(TestActionIdProperty, value); }
        }

        public static readonly PropertyInfo<Guid> ConditionIdProperty = RegisterProperty<Guid>(p => p.ConditionId, "Condition Id");

        public Guid ConditionId
        {
            get { return GetProperty(ConditionIdProperty); }
            set { SetProperty(ConditionIdProperty, value); }
        }

        /// <summary>
        /// Held as SmartDate. The string accessor converts in both directions, so an empty
        /// SmartDate reads back as an empty string.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> CreatedDateProperty = RegisterProperty<SmartDate>(p => p.CreatedDate, "Created Date");

        public string CreatedDate
        {
            get { return GetPropertyConvert<SmartDate, String>(CreatedDateProperty); }
            // Text is parsed into a SmartDate on set, so text that SmartDate cannot parse fails
            // here rather than at save time.
            set { SetPropertyConvert<SmartDate, String>(CreatedDateProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> ModifiedDateProperty = RegisterProperty<SmartDate>(p => p.ModifiedDate, "Modified Date");

        /// <summary>
        /// Uses the same string-to-SmartDate conversion as CreatedDate.
        /// </summary>
        public string ModifiedDate
        {
            get { return GetPropertyConvert<SmartDate, String>(ModifiedDateProperty); }
            set { SetPropertyConvert<SmartDate, String>(ModifiedDateProperty, value); }
        }


        #endregion

        #region Factory Methods

        /// <summary>
        /// Fetch loads the values without dirtying the object. MarkOld makes a later save update or
        /// delete the row instead of inserting it. CheckRules runs validation that LoadProperty
        /// skipped.
        /// </summary>
        internal static TestActionConditionMap GetTestActionConditionMap(SafeDataReader dr)
        {
            TestActionConditionMap taconditionResult = new TestActionConditionMap();
            taconditionResult.MarkAsChild();
            taconditionResult.Fetch(dr);
            taconditionResult.MarkOld();
            taconditionResult.BusinessRules.CheckRules();

            return taconditionResult;
        }

        private void Fetch(SafeDataReader dr)
        {
            // Value properties
            LoadProperty(TestActionIdProperty, dr.GetString("TestActionId"));
            LoadProperty(ConditionIdProperty, dr.GetGuid("ConditionId"));
            // Passing true makes a null date column load as an empty SmartDate instead of failing.
            // LoadProperty replaces the timestamps the constructor set.
            LoadProperty(CreatedDateProperty, dr.GetSmartDate("CreatedDate", true));
            LoadProperty(ModifiedDateProperty, dr.GetSmartDate("ModifiedDate", true));
            var args = new DataPortalHookArgs(dr);
        }

        private void Child_Insert()
        {
            // The authorization call comes before any connection is opened, so no database work
            // happens ahead of it.
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.AddTestActionConditionMap", ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@TestActionId", ReadProperty(TestActionIdProperty)).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@ConditionId", ReadProperty(ConditionIdProperty)).DbType = System.Data.DbType.Guid;
                    // DBValue gives DBNull for an empty SmartDate, so an empty date is written as
                    // NULL rather than as a minimum date.
                    cmd.Parameters.AddWithValue("@CreatedDate", ReadProperty(CreatedDateProperty).DBValue).DbType = System.Data.DbType.DateTime;
                    cmd.Parameters.AddWithValue("@ModifiedDate", ReadProperty(ModifiedDateProperty).DBValue).DbType = System.Data.DbType.DateTime;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        private void Child_Update()
        {
            // Like insert, update sends all four values as they are currently held; this method
            // does not change ModifiedDate itself.
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.UpdateTestActionConditionMap", ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@TestActionId", ReadProperty(TestActionIdProperty)).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@ConditionId", ReadProperty(ConditionIdProperty)).DbType = System.Data.DbType.Guid;
                    cmd.Parameters.AddWithValue("@CreatedDate", ReadProperty(CreatedDateProperty).DBValue).DbType = System.Data.DbType.DateTime;
                    cmd.Parameters.AddWithValue("@ModifiedDate", ReadProperty(ModifiedDateProperty).DBValue).DbType = System.Data.DbType.DateTime;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }
        

        private void Child_DeleteSelf()
        {
            // Delete identifies the row by the two ids only; the timestamps are not sent.
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.DeleteTestActionConditionMap", ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@TestActionId", ReadProperty(TestActionIdProperty)).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@ConditionId", ReadProperty(ConditionIdProperty)).DbType = System.Data.DbType.Guid;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Protected rather than private, so derived classes can construct it. Both timestamps are
        /// set from UtcNow through DateTime.ToString, which formats with the current culture.
        /// SmartDate then parses that text back, so any fraction of a second is dropped. For
        /// fetched rows, Fetch overwrites both values.
        /// </summary>
        protected TestActionConditionMap()
        {
            //Prevent direct Creation
            MarkAsChild();
            CreatedDate = DateTime.UtcNow.ToString();
            ModifiedDate = DateTime.UtcNow.ToString();
        }
        


        #endregion
    }
}
