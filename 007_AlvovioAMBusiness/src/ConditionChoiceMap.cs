/*
 * Holds a link between an optional condition and an optional choice as a CSLA child object, which
 * the list's fetch creates through GetConditionChoiceMap. Either value may be null. Nulls are kept
 * in memory and sent as DBNull when the parent list's save calls Child_Insert, Child_Update or
 * Child_DeleteSelf. When sending, an empty Guid is treated the same as null.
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
    public class ConditionChoiceMap : BusinessBase<ConditionChoiceMap>
    {
       

        /// <summary>
        /// Nullable with a default of null, so an unset condition stays distinct from any real id.
        /// </summary>
        public static readonly PropertyInfo<Guid?> ConditionIdProperty =
       RegisterProperty<Guid?>(p => p.ConditionId, "Condition Id", null);
        public Guid? ConditionId
        {
            get { return GetProperty(ConditionIdProperty); }
            set { SetProperty(ConditionIdProperty, value); }
        }

        public static readonly PropertyInfo<String> ChoiceIdProperty =
       RegisterProperty<String>(p => p.ChoiceId, "Choice Id", null);
        public String ChoiceId
        {
            get { return GetProperty(ChoiceIdProperty); }
            set { SetProperty(ChoiceIdProperty, value); }
        }

        

        /// <summary>
        /// Loads in the same order as the other child maps: Fetch, then MarkOld so that a save
        /// updates rather than inserts, then CheckRules because loading skips rules.
        /// </summary>
        internal static ConditionChoiceMap GetConditionChoiceMap(SafeDataReader dr)
        {
            ConditionChoiceMap obj = new ConditionChoiceMap();
            obj.MarkAsChild();
            obj.Fetch(dr);
            obj.MarkOld();
            obj.BusinessRules.CheckRules();
            return obj;
        }

        #region Constructor
        private ConditionChoiceMap() : base()
        {
            // Prevent direct creation
            MarkAsChild();
        }
        #endregion

        #region Child Data Access 

        /// <summary>
        /// The raw ConditionId value is loaded as it is. ChoiceId is tested for DBNull first
        /// because SafeDataReader's GetString would turn NULL into an empty string, and the test
        /// keeps it null.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            // Value properties
            LoadProperty(ConditionIdProperty, dr.GetValue("ConditionId"));
            LoadProperty(ChoiceIdProperty, dr.IsDBNull("ChoiceId") ? null : dr.GetString("ChoiceId"));
            var args = new DataPortalHookArgs(dr);
        }

        private void Child_Insert()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.AddConditionChoiceMap", ctx.Connection)) 
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // A null ConditionId and Guid.Empty both become DBNull, so a NULL loaded from
                    // the database and a default Guid are written the same way. The Object cast
                    // gives both branches of the conditional a common type.
                    cmd.Parameters.AddWithValue("@ConditionId", ReadProperty(ConditionIdProperty) == null || ReadProperty(ConditionIdProperty).Equals(Guid.Empty) ? DBNull.Value : (Object) ReadProperty(ConditionIdProperty)).DbType = DbType.Guid;
                    // A null ChoiceId is sent as DBNull, while an empty string is sent unchanged.
                    cmd.Parameters.AddWithValue("@ChoiceId", ReadProperty(ChoiceIdProperty) == null ? DBNull.Value : (Object)ReadProperty(ChoiceIdProperty)).DbType = DbType.String;

                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Sends both values with the same null handling as insert. No earlier values are kept, so
        /// the procedure sees only the current ones.
        /// </summary>
        private void Child_Update()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.UpdateConditionChoiceMap", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@ConditionId", ReadProperty(ConditionIdProperty) == null || ReadProperty(ConditionIdProperty).Equals(Guid.Empty) ? DBNull.Value : (Object)ReadProperty(ConditionIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@ChoiceId", ReadProperty(ChoiceIdProperty) == null ? DBNull.Value : (Object)ReadProperty(ChoiceIdProperty)).DbType = DbType.String;

                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Identifies the row by both values, with null and Guid.Empty mapped to DBNull as in
        /// insert.
        /// </summary>
        private void Child_DeleteSelf()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.DeleteConditionChoiceMap", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@ConditionId", ReadProperty(ConditionIdProperty) == null || ReadProperty(ConditionIdProperty).Equals(Guid.Empty) ? DBNull.Value : (Object)ReadProperty(ConditionIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@ChoiceId", ReadProperty(ChoiceIdProperty) == null ? DBNull.Value : (Object)ReadProperty(ChoiceIdProperty)).DbType = DbType.String;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }
        #endregion
    }
}
