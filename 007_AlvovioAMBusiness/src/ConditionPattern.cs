/*
 * Represents one stored pattern value of a condition as a CSLA child object and saves it through
 * stored procedures. Instances are built by GetConditionPattern from a data reader row. When the
 * parent list saves, it calls Child_Insert, Child_Update or Child_DeleteSelf, and each checks
 * admin or power-user authorization before running one command. The two dates are held as
 * SmartDate but read and written as strings.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Csla;
using Csla.Data;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// ConditionPattern class contains all the methods
    /// and definitions for the Condition Pattern value
    /// </summary>
    [Serializable()]
    public class ConditionPattern : BusinessBase<ConditionPattern>
    {
        #region Properties

        /// <summary>
        /// Identifies the owning condition and is the only parameter the delete procedure receives.
        /// </summary>
        readonly public static PropertyInfo<System.Guid> ConditionIdProperty =
            RegisterProperty<System.Guid>(p => p.ConditionId, "Condition Id");
        public System.Guid ConditionId
        {
            get { return GetProperty(ConditionIdProperty); }
            set { SetProperty(ConditionIdProperty, value); }
        }

        /// <summary>
        /// Defaults to null, so an absent pattern is sent to the database as DBNull.
        /// </summary>
        readonly public static PropertyInfo<string> PatternValueProperty =
            RegisterProperty<string>(p => p.PatternValue, "Pattern Value", (string)null);
        public string PatternValue
        {
            get { return GetProperty(PatternValueProperty); }
            set { SetProperty(PatternValueProperty, value); }
        }

        readonly public static PropertyInfo<string> PatternVariableIdProperty =
            RegisterProperty<string>(p => p.PatternVariableId, "Pattern Variable Id", (string)null);
        public string PatternVariableId
        {
            get { return GetProperty(PatternVariableIdProperty); }
            set { SetProperty(PatternVariableIdProperty, value); }
        }

        /// <summary>
        /// Stored as a SmartDate but exposed as a string. The setter converts the string into a
        /// SmartDate, and the getter converts it back.
        /// </summary>
        readonly public static PropertyInfo<SmartDate> CreatedDateProperty =
            RegisterProperty<SmartDate>(p => p.CreatedDate, "Created Date");
        public string CreatedDate
        {
            get { return GetPropertyConvert<SmartDate, String>(CreatedDateProperty); }
            set { SetPropertyConvert<SmartDate, String>(CreatedDateProperty, value); }
        }

        readonly public static PropertyInfo<SmartDate> ModifiedDateProperty =
            RegisterProperty<SmartDate>(p => p.ModifiedDate, "Modified Date");
        public string ModifiedDate
        {
            get { return GetPropertyConvert<SmartDate, String>(ModifiedDateProperty); }
            set { SetPropertyConvert<SmartDate, String>(ModifiedDateProperty, value); }
        }

        #endregion

        #region Construction

        /// <summary>
        /// The object is first marked as a child and then loaded from the row. MarkOld makes it
        /// count as existing, so a later save runs Child_Update rather than Child_Insert.
        /// CheckRules runs last so that broken rules reflect the loaded values.
        /// </summary>
        internal static ConditionPattern GetConditionPattern(SafeDataReader dr)
        {
            ConditionPattern ConditionPatternObject = new ConditionPattern();
            ConditionPatternObject.MarkAsChild();
            ConditionPatternObject.Fetch(dr);
            ConditionPatternObject.MarkOld();
            ConditionPatternObject.BusinessRules.CheckRules();
            return ConditionPatternObject;
        }

        /// <summary>
        /// The constructor is private, so instances come only from GetConditionPattern.
        /// </summary>
        private ConditionPattern()
        {
            /* Require use of factory methods */
            MarkAsChild();
        }

        /// <summary>
        /// Nullable string columns map DBNull to null. GetSmartDate with true turns a null date
        /// column into an empty SmartDate. ConditionId is read with no null check, so that column
        /// must hold a value.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            using (BypassPropertyChecks)
            {
                LoadProperty(ConditionIdProperty, dr.GetGuid("ConditionId"));
                LoadProperty(PatternValueProperty, !dr.IsDBNull("PatternValue") ? dr.GetString("PatternValue") : null);
                LoadProperty(PatternVariableIdProperty, !dr.IsDBNull("PatternVariableId") ? dr.GetString("PatternVariableId") : null);
                LoadProperty(CreatedDateProperty, dr.GetSmartDate("CreatedDate", true));
                LoadProperty(ModifiedDateProperty, dr.GetSmartDate("ModifiedDate", true));
            }
            var args = new DataPortalHookArgs(dr);
        }

        #endregion

        #region Insert
        // Called to insert new Condition-Value columns for given condition
        private void Child_Insert()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();

            using (SqlConnectionManager connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.AddConditionPattern", connectionManager.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@ConditionId", ReadProperty(ConditionIdProperty)).DbType = DbType.Guid;
                    // Null strings are sent as DBNull.Value because AddWithValue cannot take a
                    // null reference.
                    cmd.Parameters.AddWithValue("@PatternValue", ReadProperty(PatternValueProperty) != null ? ReadProperty(PatternValueProperty) : (object)DBNull.Value).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@PatternVariableId", ReadProperty(PatternVariableIdProperty) != null ? ReadProperty(PatternVariableIdProperty) : (object)DBNull.Value).DbType = DbType.String;
                    // For an empty SmartDate, DBValue gives DBNull, so an unset date is stored as
                    // null.
                    cmd.Parameters.AddWithValue("@CreatedDate", ReadProperty(CreatedDateProperty).DBValue).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@ModifiedDate", ReadProperty(ModifiedDateProperty).DBValue).DbType = DbType.DateTime;

                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region Update

        /// <summary>
        /// Sends the same parameters as Child_Insert to the update procedure, which receives
        /// ConditionId as the only identifying value.
        /// </summary>
        private void Child_Update()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();

            using (SqlConnectionManager connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.UpdateConditionPattern", connectionManager.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@ConditionId", ReadProperty(ConditionIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@PatternValue", ReadProperty(PatternValueProperty) != null ? ReadProperty(PatternValueProperty) : (object)DBNull.Value).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@PatternVariableId", ReadProperty(PatternVariableIdProperty) != null ? ReadProperty(PatternVariableIdProperty) : (object)DBNull.Value).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@CreatedDate", ReadProperty(CreatedDateProperty).DBValue).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@ModifiedDate", ReadProperty(ModifiedDateProperty).DBValue).DbType = DbType.DateTime;

                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region Delete

        /// <summary>
        /// Deletes by ConditionId alone, after the same authorization check as insert and update.
        /// </summary>
        private void Child_DeleteSelf()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();

            using (SqlConnectionManager connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.DeleteConditionPattern", connectionManager.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@ConditionId", ReadProperty(ConditionIdProperty)).DbType = DbType.Guid;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }
        #endregion
    }
}
