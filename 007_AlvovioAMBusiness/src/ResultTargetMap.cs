/*
 * Represents one editable child row that links a result id to a target, given as a byte type and a
 * string id, and writes its own changes through stored procedures. A parent list calls
 * GetResultTargetMap once per reader row. That factory marks the object as a child, loads it,
 * marks it old so a later save updates instead of inserting, and checks its business rules. When
 * the parent is saved, CSLA's child data portal calls Child_Insert, Child_Update or
 * Child_DeleteSelf according to the object's state. Each of these first runs the result-user
 * authorization check on ResultId and then sends all three values to its own procedure.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Csla;
using Csla.Data;

namespace Alvovio.AM.Business
{
    [Serializable()]
    public class ResultTargetMap : BusinessBase<ResultTargetMap>
    {

        #region Business Properties

        /// <summary>
        /// Registered properties go through CSLA's GetProperty and SetProperty, so public reads and
        /// writes run authorization, and writes also run rules and mark the object dirty.
        /// </summary>
        public static readonly PropertyInfo<Guid> ResultIdProperty = RegisterProperty<Guid>(p => p.ResultId, "Result Id");
        public Guid ResultId
        {
            get { return GetProperty(ResultIdProperty); }
            set { SetProperty(ResultIdProperty, value); }
        }

        public static readonly PropertyInfo<byte> TargetTypeProperty = RegisterProperty<byte>(p => p.TargetType, "Target Type");
        public byte TargetType
        {
            get { return GetProperty(TargetTypeProperty); }
            set { SetProperty(TargetTypeProperty, value); }
        }

        public static readonly PropertyInfo<string> TargetIdProperty = RegisterProperty<string>(p => p.TargetId, "Target Id");
        public string TargetId
        {
            get { return GetProperty(TargetIdProperty); }
            set { SetProperty(TargetIdProperty, value); }
        }

        #endregion

        #region Data Access

        internal static ResultTargetMap GetResultTargetMap(SafeDataReader dr)
        {
            ResultTargetMap resultTargetMap = new ResultTargetMap();
            resultTargetMap.MarkAsChild();
            resultTargetMap.Fetch(dr);
            // MarkOld clears the new and dirty flags left from loading, so the parent's save
            // routes this object to Child_Update or Child_DeleteSelf, not Child_Insert.
            resultTargetMap.MarkOld();
            // Rules are checked here because LoadProperty does not run them.
            resultTargetMap.BusinessRules.CheckRules();
            return resultTargetMap;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Private, so outside code gets instances only through GetResultTargetMap; the child mark
        /// is set here as well as in the factory.
        /// </summary>
        private ResultTargetMap()
        {
            MarkAsChild();
        }

        #endregion

        #region Data Access

        /// <summary>
        /// LoadProperty writes values directly, skipping authorization, rules and dirty tracking,
        /// and the SafeDataReader getters return defaults for database nulls.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            // Value properties
            LoadProperty(ResultIdProperty, dr.GetGuid("ResultId"));
            LoadProperty(TargetTypeProperty, dr.GetByte("TargetType"));
            LoadProperty(TargetIdProperty, dr.GetString("TargetId"));
            var args = new DataPortalHookArgs(dr);
        }

        /// <summary>
        /// The child data portal finds this private method by name and calls it for a child that is
        /// new and not deleted.
        /// </summary>
        [RunLocal()]
        private void Child_Insert()
        {
            // ReadProperty bypasses read authorization, so this check and the parameters below do
            // not depend on the caller's property read rights.
            ValidateHelper.AuthorizeQuestionnaireResultUsers(ReadProperty(ResultIdProperty));

            using (var configmgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.AddResultTargetMap", configmgr.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@ResultId", ReadProperty(ResultIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@TargetType", ReadProperty(TargetTypeProperty)).DbType = DbType.Byte;
                    // DbType.String sends TargetId as Unicode text.
                    cmd.Parameters.AddWithValue("@TargetId", ReadProperty(TargetIdProperty)).DbType = DbType.String;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Runs for an existing child that has changed; it passes the current values of all three
        /// properties and keeps no separate copy of the values originally loaded.
        /// </summary>
        [RunLocal()]
        private void Child_Update()
        {
            ValidateHelper.AuthorizeQuestionnaireResultUsers(ReadProperty(ResultIdProperty));

            using (var configmgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.UpdateResultTargetMap", configmgr.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@ResultId", ReadProperty(ResultIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@TargetType", ReadProperty(TargetTypeProperty)).DbType = DbType.Byte;
                    cmd.Parameters.AddWithValue("@TargetId", ReadProperty(TargetIdProperty)).DbType = DbType.String;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Runs when the parent saves a child that was removed from the list; the row to delete is
        /// identified by all three values.
        /// </summary>
        [RunLocal()]
        private void Child_DeleteSelf()
        {
            ValidateHelper.AuthorizeQuestionnaireResultUsers(ReadProperty(ResultIdProperty));

            using (var configmgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.DeleteResultTargetMap", configmgr.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@ResultId", ReadProperty(ResultIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@TargetType", ReadProperty(TargetTypeProperty)).DbType = DbType.Byte;
                    cmd.Parameters.AddWithValue("@TargetId", ReadProperty(TargetIdProperty)).DbType = DbType.String;

                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        #endregion


    }
}
