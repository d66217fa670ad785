/*
 * Maps one test condition result, a one-byte Id and a Result string, to a CSLA editable object
 * stored through stored procedures. Callers use NewTestConditionResult, GetTestConditionResult or
 * DeleteTestConditionResult, which go through the data portal to the matching DataPortal_ method;
 * saving an object later runs Insert or Update according to its state, and deleting it runs
 * DeleteSelf. Each data method opens its own connection from SQLHelper.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Csla;
using Csla.Data;
using Alvovio.AM.Util;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// A test condition result stored in the database.
    /// </summary>
    [Serializable()]
    public class TestConditionResult : BusinessBase<TestConditionResult>
    {
        public static readonly PropertyInfo<System.Byte> IdProperty = RegisterProperty<System.Byte>(p => p.Id, "Id");
        /// <summary>
        /// Id
        /// </summary>
        /// <value>The Id.</value>
        public System.Byte Id
        {
            get { return GetProperty(IdProperty); }
            set { SetProperty(IdProperty, value); }
        }

        public static readonly PropertyInfo<System.String> ResultProperty = RegisterProperty<System.String>(p => p.Result, "Result");
        /// <summary>
        /// Result
        /// </summary>
        /// <value>The Result.</value>
        public System.String Result
        {
            get { return GetProperty(ResultProperty); }
            set { SetProperty(ResultProperty, value); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TestConditionResult"/> class.
        /// </summary>
        protected TestConditionResult()
        {
            /* Require use of factory methods */
        }

        /// <summary>
        /// Creates a new <see cref="TestConditionResult"/>.
        /// </summary>
        public static TestConditionResult NewTestConditionResult()
        {
            return DataPortal.Create<TestConditionResult>();
        }

        /// <summary>
        /// Loads the <see cref="TestConditionResult"/> with the given id.
        /// </summary>
        /// <param name="id">The id.</param>
        public static TestConditionResult GetTestConditionResult(System.Byte id)
        {
            return DataPortal.Fetch<TestConditionResult>(id);
        }

        /// <summary>
        /// Deletes the <see cref="TestConditionResult"/> with the given id.
        /// </summary>
        /// <param name="id">The id.</param>
        public static void DeleteTestConditionResult(System.Byte id)
        {
            DataPortal.Delete<TestConditionResult>(id);
        }

        /// <summary>
        /// RunLocal keeps creation in the calling process with no database call, so Id keeps its
        /// default of 0 until set.
        /// </summary>
        [RunLocal]
        protected override void DataPortal_Create()
        {
            new DataPortalHookArgs();
            base.DataPortal_Create();
        }

        /// <summary>
        /// RunLocal makes this fetch, like the insert, update and delete methods below, run in the
        /// calling process even when a remote data portal is configured, so the database must be
        /// reachable from there.
        /// </summary>
        [RunLocal]
        protected void DataPortal_Fetch(System.Byte id)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetTestConditionResult", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", id).DbType = DbType.Byte;
                    new DataPortalHookArgs(cmd, id);
                    Fetch(cmd);
                }
            }

            // The rules are run after the load because LoadProperty does not trigger them; if no
            // row matched, they run on the default values.
            BusinessRules.CheckRules();
        }

        private void Fetch(SqlCommand cmd)
        {
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                // Only the first row is read; when there is none, the object comes back with its
                // default Id and Result rather than an error.
                if (dr.Read())
                {
                    Fetch(dr);
                }
            }
        }

        /// <summary>
        /// Loads a <see cref="TestConditionResult"/> object from the database row.
        /// </summary>
        /// <param name="dr">The data reader.</param>
        private void Fetch(SafeDataReader dr)
        {
            LoadProperty<System.Byte>(IdProperty, dr.GetByte("Id"));
            // SafeDataReader turns a database null into an empty string for Result and zero for
            // Id.
            LoadProperty<System.String>(ResultProperty, dr.GetString("Result"));
            new DataPortalHookArgs(dr);
        }

        [RunLocal]
        protected override void DataPortal_Insert()
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.AddTestConditionResult", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // ReadProperty reads the stored values without authorization checks; the
                    // caller must set Id beforehand, since the insert passes it in and reads
                    // nothing back.
                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = DbType.Byte;
                    cmd.Parameters.AddWithValue("@Result", ReadProperty(ResultProperty)).DbType = DbType.String;
                    new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        [RunLocal]
        protected override void DataPortal_Update()
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.UpdateTestConditionResult", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Update sends the same Id and Result as the insert, and nothing is read back
                    // from the procedure.
                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = DbType.Byte;
                    cmd.Parameters.AddWithValue("@Result", ReadProperty(ResultProperty)).DbType = DbType.String;
                    new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        [RunLocal]
        protected override void DataPortal_DeleteSelf()
        {
            // DeleteSelf reuses the id-based delete with the current Id, so deleting a loaded
            // object and calling DeleteTestConditionResult with that Id run the same procedure.
            DataPortal_Delete(Id);
        }

        [RunLocal]
        protected void DataPortal_Delete(System.Byte id)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.DeleteTestConditionResult", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", id).DbType = DbType.Byte;
                    new DataPortalHookArgs(cmd, id);
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
