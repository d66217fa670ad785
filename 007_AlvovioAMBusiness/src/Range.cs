/*
 * Stores a single decimal bound, an inclusive flag and an optional variable id as a CSLA editable
 * root object, and persists it through stored procedures. The static factories go through
 * DataPortal, which calls DataPortal_Create, DataPortal_Fetch or DataPortal_Delete. Saving the
 * object calls DataPortal_Insert, DataPortal_Update or DataPortal_DeleteSelf, depending on its
 * new, dirty and deleted state. Every database path first checks for admin or power-user rights,
 * then opens a connection through SqlConnectionManager and runs one command. A null VariableId is
 * written as SQL NULL and read back as null.
 */
using System;
using System.IO;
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
    public class Range : BusinessBase<Range>
    {
        #region Business methods
        /// <summary>
        /// GetProperty and SetProperty go through CSLA, so a set marks the object dirty and reruns
        /// rules for that property. The data access code uses LoadProperty and ReadProperty, which
        /// skip both.
        /// </summary>
        public static readonly PropertyInfo<System.Guid> IdProperty = RegisterProperty<System.Guid>(p => p.Id, "Id");
        public System.Guid Id
        {
            get { return GetProperty(IdProperty); }
            set { SetProperty(IdProperty, value); }
        }

        public static readonly PropertyInfo<decimal> ValueProperty = RegisterProperty<decimal>(p => p.Value, "Value");
        public decimal Value
        {
            get { return GetProperty(ValueProperty); }
            set { SetProperty(ValueProperty, value); }
        }

        /// <summary>
        /// Stored and sent as a plain flag; nothing in this class interprets it.
        /// </summary>
        public static readonly PropertyInfo<bool> InclusiveProperty = RegisterProperty<bool>(p => p.Inclusive, "Inclusive");
        public bool Inclusive
        {
            get { return GetProperty(InclusiveProperty); }
            set { SetProperty(InclusiveProperty, value); }
        }

        /// <summary>
        /// May be null. It becomes DBNull on insert or update, and a DBNull column is loaded back
        /// as null.
        /// </summary>
        public static readonly PropertyInfo<string> VariableIdProperty = RegisterProperty<string>(p => p.VariableId, "Variable Id");
        public string VariableId
        {
            get { return GetProperty(VariableIdProperty); }
            set { SetProperty(VariableIdProperty, value); }
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// The data portal routes this to DataPortal_Create, which is RunLocal, so creating an
        /// object needs no database call.
        /// </summary>
        public static Range NewRange()
        {
            return DataPortal.Create<Range>();
        }

        /// <summary>
        /// If the procedure returns no row, nothing is loaded and the caller gets an object with
        /// default values (Guid.Empty id) rather than null.
        /// </summary>
        public static Range GetRange(Guid id)
        {
            return DataPortal.Fetch<Range>(id);
        }

        /// <summary>
        /// Deletes by key without fetching the object first; this runs DataPortal_Delete(Guid).
        /// </summary>
        public static void DeleteRange(Guid id)
        {
            DataPortal.Delete<Range>(id);
        }

        /// <summary>
        /// The data portal builds instances through this private constructor.
        /// </summary>
        private Range()
        { /* Require use of factory methods */ }

        #endregion
        

        [RunLocal]
        protected override void DataPortal_Create()
        {
            // The key is assigned on the client before insert, and RAM.AddRange receives it as
            // @Id.
            LoadProperty(IdProperty, Guid.NewGuid());
            LoadProperty(VariableIdProperty, null);

            var args = new DataPortalHookArgs();

            // Runs the base create only after the defaults are loaded.
            base.DataPortal_Create();
        }
        
        #region Data Access

        protected void DataPortal_Fetch(Guid id)
        {
            // Authorization runs before any connection is opened, so an unauthorized caller fails
            // without touching the database.
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetRange", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    
                    cmd.Parameters.AddWithValue("@Id", id).DbType = DbType.Guid;

                    var args = new DataPortalHookArgs(cmd, id);
                    Fetch(cmd);
                }
            }

            // Rules run after loading because LoadProperty does not trigger them, so the
            // broken-rule state reflects the fetched values.
            BusinessRules.CheckRules();
        }

        /// <summary>
        /// Only the first row is read; any further rows are ignored.
        /// </summary>
        private void Fetch(SqlCommand cmd)
        {
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                if (dr.Read())
                {
                    Fetch(dr);
                }
            }
        }

        private void Fetch(SafeDataReader dr)
        {
            // Value properties
            LoadProperty(IdProperty, dr.GetGuid("Id"));
            LoadProperty(ValueProperty, dr.GetDecimal("Value"));
            LoadProperty(InclusiveProperty, dr.GetBoolean("Inclusive"));
            // SafeDataReader.GetString would turn NULL into an empty string, so IsDBNull is
            // checked first to keep null.
            LoadProperty(VariableIdProperty, dr.IsDBNull("VariableId")? null : dr.GetString("VariableId"));

            var args = new DataPortalHookArgs(dr);
        }


        /// <summary>
        /// inserts a new range
        /// </summary>
        protected override void DataPortal_Insert()
        {
            // Called by Save when the object is new; it has the same rights check as fetch.
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.AddRange", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@Value", ReadProperty(ValueProperty)).DbType = DbType.Decimal;
                    cmd.Parameters.AddWithValue("@Inclusive", ReadProperty(InclusiveProperty)).DbType = DbType.Boolean;
                    // AddWithValue with a null value leaves the parameter without a value, so null
                    // is replaced by DBNull.Value to send SQL NULL.
                    cmd.Parameters.AddWithValue("@VariableId", ReadProperty(VariableIdProperty) != null ? ReadProperty(VariableIdProperty): (object)DBNull.Value).DbType = System.Data.DbType.String;

                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// updates an existing range
        /// </summary>
        protected override void DataPortal_Update()
        {

            ValidateHelper.AuthorizeAdminOrPowerUsers();

            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                // Sends the same four parameters as insert; @Id identifies the row.
                using (var cmd = SQLHelper.GetCommand("RAM.UpdateRange", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@Value", ReadProperty(ValueProperty)).DbType = DbType.Decimal;
                    cmd.Parameters.AddWithValue("@Inclusive", ReadProperty(InclusiveProperty)).DbType = DbType.Boolean;
                    cmd.Parameters.AddWithValue("@VariableId", ReadProperty(VariableIdProperty) != null ? ReadProperty(VariableIdProperty) : (object)DBNull.Value).DbType = System.Data.DbType.String;

                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        protected override void DataPortal_DeleteSelf()
        {
            // A saved object that is marked for deletion reuses the delete-by-key path with its
            // own Id, so it gets the same rights check.
            DataPortal_Delete(Id);
        }
        /// <summary>
        /// deletes an existing range
        /// </summary>
        protected void DataPortal_Delete(Guid id)
        {

            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {

                using (var cmd = SQLHelper.GetCommand("RAM.DeleteRange", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@Id", id).DbType=DbType.Guid;

                    var args = new DataPortalHookArgs(cmd, id);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        #endregion
    }
}
