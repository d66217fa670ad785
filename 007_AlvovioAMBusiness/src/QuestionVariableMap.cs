/*
 * Represents one stored pairing of a question id with a variable id, plus created and modified
 * dates, as a CSLA child object. Objects come in through GetQuestionVariableMap, which
 * QuestionVariableMapList calls once per row of a SafeDataReader it has already advanced. When
 * that list is saved, CSLA routes each item to Child_Insert, Child_Update or Child_DeleteSelf
 * depending on its new, dirty and deleted flags. Each of those methods runs an authorization
 * check, opens its own connection scope and calls one stored procedure. The two dates are kept as
 * SmartDate internally but read and written as text.
 */
using System;
using System.Linq.Expressions;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using Csla;
using Csla.Data;
using Alvovio.AM.Util;
using Alvovio.Logging;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// QuestionVariableMap (editable child object).
    /// </summary>
    /// <remarks>
    /// This class is an item of <see cref="QuestionVariableMapList"/> collection.
    /// </remarks>
    [Serializable]
    public partial class QuestionVariableMap : BusinessBase<QuestionVariableMap>
    {

        #region Properties

        #region QuestionId
        /// <summary>
        /// Maintains metadata about <see cref="QuestionId"/> property.
        /// </summary>
        public static readonly PropertyInfo<string> QuestionIdProperty = RegisterProperty<string>(p => p.QuestionId, "Question Id");
        /// <summary>
        /// Gets or sets the Question Id.
        /// </summary>
        /// <value>The Question Id.</value>
        public string QuestionId
        {
            get { return GetProperty(QuestionIdProperty); }
            // SetProperty marks the object dirty when the value changes, so for an item that was
            // loaded (old) the next save of the owning list calls Child_Update rather than
            // Child_Insert.
            set { SetProperty(QuestionIdProperty, value); }
        }

        #endregion

        #region VariableId
        /// <summary>
        /// Maintains metadata about <see cref="VariableId"/> property.
        /// </summary>
        public static readonly PropertyInfo<string> VariableIdProperty = RegisterProperty<string>(p => p.VariableId, "Variable Id");
        /// <summary>
        /// Gets or sets the Variable Id.
        /// </summary>
        /// <value>The Variable Id.</value>
        public string VariableId
        {
            get { return GetProperty(VariableIdProperty); }
            set { SetProperty(VariableIdProperty, value); }
        }

        #endregion

        #region CreatedDate
        /// <summary>
        /// Maintains metadata about <see cref="CreatedDate"/> property.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> CreatedDateProperty = RegisterProperty<SmartDate>(p => p.CreatedDate, "Created Date");
        /// <summary>
        /// Gets or sets the Created Date.
        /// </summary>
        /// <value>The Created Date.</value>
        public string CreatedDate
        {
            // Callers read and write the date as text, while the field keeps a SmartDate so that
            // an empty date can be stored and later sent to the database as a null through
            // DBValue.
            get { return GetPropertyConvert<SmartDate, string>(CreatedDateProperty); }
            set { SetPropertyConvert<SmartDate, string>(CreatedDateProperty, value); }
        }

        #endregion

        #region ModifiedDate
        /// <summary>
        /// Maintains metadata about <see cref="ModifiedDate"/> property.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> ModifiedDateProperty = RegisterProperty<SmartDate>(p => p.ModifiedDate, "Modified Date");
        /// <summary>
        /// Gets or sets the Modified Date.
        /// </summary>
        /// <value>The Modified Date.</value>
        public string ModifiedDate
        {
            // Uses the same text-to-SmartDate conversion as CreatedDate; the value is sent
            // unchanged on insert and update, so nothing in this class stamps it automatically.
            get { return GetPropertyConvert<SmartDate, string>(ModifiedDateProperty); }
            set { SetPropertyConvert<SmartDate, string>(ModifiedDateProperty, value); }
        }

        #endregion

        #endregion

        #region Factory Methods

        /// <summary>
        /// Builds one item from the reader's current row, so the caller must already have called
        /// Read and must not advance the reader until this returns.
        /// </summary>
        internal static QuestionVariableMap GetQuestionVariableMap(SafeDataReader dr)
        {
            QuestionVariableMap obj = new QuestionVariableMap();
            // Marks the object as a list member before loading, so CSLA treats it as saved through
            // its parent rather than on its own.
            obj.MarkAsChild();
            obj.Fetch(dr);
            // MarkOld clears the new and dirty flags after loading; without it the item would look
            // new and the next save would call Child_Insert for a row that already exists.
            obj.MarkOld();
            // check all object rules and property rules
            obj.BusinessRules.CheckRules();
            return obj;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Private, so code outside the class gets instances only through the factory above or
        /// through CSLA's data portal; the factory repeats the MarkAsChild call.
        /// </summary>
        private QuestionVariableMap()
        {
            /* require use of factory method */
            MarkAsChild();
        }

        #endregion

        #region Data Access

        /// <summary>
        /// LoadProperty sets each field without raising change notifications, running rules or
        /// marking the object dirty, which is why the factory checks rules afterwards.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            LoadProperty(QuestionIdProperty, dr.GetString("QuestionId"));
            LoadProperty(VariableIdProperty, dr.GetString("VariableId"));
            // The true argument makes a null date column load as an empty SmartDate that counts as
            // the smallest date, rather than failing on the null.
            LoadProperty(CreatedDateProperty, dr.GetSmartDate("CreatedDate", true));
            LoadProperty(ModifiedDateProperty, dr.GetSmartDate("ModifiedDate", true));
            var args = new DataPortalHookArgs(dr);
        }

        /// <summary>
        /// Runs for new items when the owning list saves. The authorization check comes before the
        /// connection is opened, and the connection scope is disposed when the insert finishes.
        /// </summary>
        private void Child_Insert()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.AddQuestionVariableMap", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@QuestionId", ReadProperty(QuestionIdProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@VariableId", ReadProperty(VariableIdProperty)).DbType = DbType.String;
                    // DBValue turns an empty SmartDate into a database null, so a blank date is
                    // stored as NULL and not as a real date value.
                    cmd.Parameters.AddWithValue("@CreatedDate", ReadProperty(CreatedDateProperty).DBValue).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@ModifiedDate", ReadProperty(ModifiedDateProperty).DBValue).DbType = DbType.DateTime;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Runs for loaded items that have become dirty; it sends the same four values as
        /// Child_Insert, but to the update procedure.
        /// </summary>
        private void Child_Update()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.UpdateQuestionVariableMap", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@QuestionId", ReadProperty(QuestionIdProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@VariableId", ReadProperty(VariableIdProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@CreatedDate", ReadProperty(CreatedDateProperty).DBValue).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@ModifiedDate", ReadProperty(ModifiedDateProperty).DBValue).DbType = DbType.DateTime;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Runs for items removed from the owning list, which CSLA keeps in DeletedList until the
        /// save. Only the two ids are sent, so the pair is what identifies the row to delete; the
        /// dates play no part.
        /// </summary>
        private void Child_DeleteSelf()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.DeleteQuestionVariableMap", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@QuestionId", ReadProperty(QuestionIdProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@VariableId", ReadProperty(VariableIdProperty)).DbType = DbType.String;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        #endregion
    }
}
