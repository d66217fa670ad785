/*
 * Links a question text to a variable id as a child business object that is saved through its
 * parent list. Loaded rows come in through GetQuestionTextVariableMap and Fetch and are marked
 * old. The parent's save then calls Child_Insert, Child_Update or Child_DeleteSelf. Each of these
 * runs the admin-or-power-user check and then one stored procedure with the two fields.
 */
using System;
using System.Data.SqlClient;
using Csla;
using Csla.Data;
using System.Data;

namespace Alvovio.AM.Business
{
    [Serializable()]
    public class QuestionTextVariableMap : BusinessBase<QuestionTextVariableMap>
    {
        public static readonly PropertyInfo<Guid> QuestionTextIdProperty = RegisterProperty<Guid>(new PropertyInfo<Guid>("QuestionTextId", "Question Text Id"));
        public Guid QuestionTextId
        {
            get { return GetProperty<Guid>(QuestionTextIdProperty); }
            set { SetProperty<Guid>(QuestionTextIdProperty, value); }
        }

        public static readonly PropertyInfo<String> VaiableIdProperty = RegisterProperty<string>(new PropertyInfo<string>("VaiableId", "Vaiable Id"));
        public string VaiableId
        {
            get { return GetProperty<string>(VaiableIdProperty); }
            set { SetProperty<string>(VaiableIdProperty, value); }
        }

        /// <summary>
        /// Reads the reader's current row only. MarkOld makes a later save update or delete the row
        /// instead of inserting it, and rules are checked here because loading skips them.
        /// </summary>
        internal static QuestionTextVariableMap GetQuestionTextVariableMap(SafeDataReader dr)
        {
            QuestionTextVariableMap _QuestionTextVariableMap = new QuestionTextVariableMap();
            _QuestionTextVariableMap.MarkAsChild();
            _QuestionTextVariableMap.Fetch(dr);
            _QuestionTextVariableMap.MarkOld();
            _QuestionTextVariableMap.BusinessRules.CheckRules();
            return _QuestionTextVariableMap;
        }

        /// <summary>
        /// Private, so instances come only from the data portal (for instance through the list's
        /// AddNew) or from GetQuestionTextVariableMap. MarkAsChild prevents an instance from being
        /// saved on its own.
        /// </summary>
        private QuestionTextVariableMap()
        {
            MarkAsChild();
        }


        /// <summary>
        /// The column names QuestionTextId and VaiableId must match the result sets of the list's
        /// stored procedures.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            LoadProperty<Guid>(QuestionTextIdProperty, dr.GetGuid("QuestionTextId"));
            LoadProperty<String>(VaiableIdProperty, dr.GetString("VaiableId"));
            DataPortalHookArgs args = new DataPortalHookArgs(dr);
        }

        /// <summary>
        /// Called by the parent list's save for a new map. The object has no separate id, so the
        /// pair of text id and variable id is all that is sent to describe the row.
        /// </summary>
        private void Child_Insert()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (SqlConnectionManager mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.AddQuestionTextVariableMap", mgr.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@QuestionTextId", ReadProperty<Guid>(QuestionTextIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@VaiableId", ReadProperty<string>(VaiableIdProperty)).DbType = DbType.String;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Sends the same two fields as Child_Insert. The object holds no other key, so the
        /// procedure receives nothing beyond the current pair.
        /// </summary>
        private void Child_Update()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (SqlConnectionManager mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.UpdateQuestionTextVariableMap", mgr.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@QuestionTextId", ReadProperty<Guid>(QuestionTextIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@VaiableId", ReadProperty<string>(VaiableIdProperty)).DbType = DbType.String;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);

                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Runs when the parent list is saved after a loaded map was removed from it. The current
        /// pair of text id and variable id is the only data sent to name the row.
        /// </summary>
        private void Child_DeleteSelf()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (SqlConnectionManager mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.DeleteQuestionTextVariableMap", mgr.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@QuestionTextId", ReadProperty<Guid>(QuestionTextIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@VaiableId", ReadProperty<string>(VaiableIdProperty)).DbType = DbType.String;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);

                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
