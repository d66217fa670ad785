/*
 * Holds one equals value for a condition as a CSLA child object, created only through
 * GetConditionEquals when the list reads rows. Later the list's save calls Child_Insert,
 * Child_Update or Child_DeleteSelf. Each checks roles and passes ConditionId to a stored
 * procedure, and insert and update also pass EqualsValue.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using Alvovio.AM.Util;
using Csla;
using Csla.Data;
using System.ServiceModel;

namespace Alvovio.AM.Business
{
    [Serializable]
    public class ConditionEquals : BusinessBase<ConditionEquals>
    {
       

        public static readonly PropertyInfo<Guid> ConditionIdProperty =
       RegisterProperty<Guid>(p => p.ConditionId, "Condition Id");
        public Guid ConditionId
        {
            get { return GetProperty(ConditionIdProperty); }
            set { SetProperty(ConditionIdProperty, value); }
        }

        /// <summary>
        /// Read with GetDecimal from SafeDataReader, so a NULL column loads as 0.
        /// </summary>
        public static readonly PropertyInfo<Decimal> EqualsValueProperty =
       RegisterProperty<Decimal>(p => p.EqualsValue, "Equals Value");
        public Decimal EqualsValue
        {
            get { return GetProperty(EqualsValueProperty); }
            set { SetProperty(EqualsValueProperty, value); }
        }

        

        /// <summary>
        /// Fetch first, then MarkOld so the object counts as stored and clean, then CheckRules
        /// because LoadProperty runs no rules.
        /// </summary>
        internal static ConditionEquals GetConditionEquals(SafeDataReader dr)
        {
            ConditionEquals obj = new ConditionEquals();
            obj.MarkAsChild();
            obj.Fetch(dr);
            obj.MarkOld();
            obj.BusinessRules.CheckRules();
            return obj;
        }

        #region Constructor
        private ConditionEquals() : base()
        {
            // Prevent direct creation
            MarkAsChild();
        }
        #endregion

        #region Child Data Access 

        /// <summary>
        /// LoadProperty sets values without marking the object dirty and without running rules.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            // Value properties
            LoadProperty(ConditionIdProperty, dr.GetGuid("ConditionId"));
            LoadProperty(EqualsValueProperty, dr.GetDecimal("EqualsValue"));
            var args = new DataPortalHookArgs(dr);
        }

        private void Child_Insert()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.AddConditionEquals", ctx.Connection)) 
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@ConditionId", ReadProperty(ConditionIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@EqualsValue", ReadProperty(EqualsValueProperty)).DbType = DbType.Decimal;

                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Only ConditionId and the new value are sent, so the procedure has only ConditionId to
        /// locate what it changes.
        /// </summary>
        private void Child_Update()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.UpdateConditionEquals", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@ConditionId", ReadProperty(ConditionIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@EqualsValue", ReadProperty(EqualsValueProperty)).DbType = DbType.Decimal;

                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Deletion passes only ConditionId, so EqualsValue plays no part in choosing what is
        /// removed.
        /// </summary>
        private void Child_DeleteSelf()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.DeleteConditionEquals", ctx.Connection))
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
