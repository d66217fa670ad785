/*
 * Represents a weight type as a child object with a byte Id and a Name. The object is loaded from
 * a reader row by GetWeightType or created empty by NewWeightType. When its list saves, it is
 * written through the add, update and delete stored procedures.
 */
namespace Alvovio.AM.Business
{
    using System;
    using Csla;
    using System.Data.SqlClient;
    using Csla.Serialization;
    using Csla.Data;
    using System.Linq.Expressions;
    using System.Data;

    /// <summary>
    /// Instances are always children, so they are saved through their parent list.
    /// </summary>
    [Serializable()]
    public class WeightType : BusinessBase<WeightType>
    {

        #region Business Methods
        /// <summary>
        /// The key is a byte from 0 to 255 and is not generated. Child_Create leaves it at 0, so
        /// the caller must set it before an insert.
        /// </summary>
        public static readonly PropertyInfo<byte> IdProperty = RegisterProperty<byte>(p => p.Id, "Id");
        public byte Id
        {
            get { return GetProperty(IdProperty); }
            set { SetProperty(IdProperty, value); }
        }

        public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(p => p.Name, "Name");
        public string Name
        {
            get { return GetProperty(NameProperty); }
            set { SetProperty(NameProperty, value); }
        }
        #endregion

        #region Factory Methods

        /// <summary>
        /// Returns a new, empty item whose Id is 0 and Name is null until they are set.
        /// </summary>
        internal static WeightType NewWeightType()
        {
            return DataPortal.CreateChild<WeightType>();
        }

        /// <summary>
        /// The order matters: load the values, then MarkOld so a later save updates rather than
        /// inserts, then check rules because LoadProperty skips validation.
        /// </summary>
        internal static WeightType GetWeightType(SafeDataReader dr)
        {
            WeightType obj = new WeightType();
            obj.MarkAsChild();
            obj.Fetch(dr);
            obj.MarkOld();
            obj.BusinessRules.CheckRules();
            return obj;
        }

        private WeightType()
        {
            MarkAsChild();
        }

        /// <summary>
        /// Unlike WeightSystem, this assigns no key and only runs the base creation logic.
        /// </summary>
        [Csla.RunLocal]
        protected override void Child_Create()
        {

            var args = new DataPortalHookArgs();
            base.Child_Create();
        }

        #endregion

        #region Child Data Portal

        /// <summary>
        /// SafeDataReader maps a database null in Name to "" and in Id to 0.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            LoadProperty(IdProperty, dr.GetByte("Id"));
            LoadProperty(NameProperty, dr.GetString("Name"));

            var args = new DataPortalHookArgs(dr);
        }

        /// <summary>
        /// Sends the caller-supplied Id along with Name. Two new items with the same Id both reach
        /// the procedure.
        /// </summary>
        private void Child_Insert()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {

                using (var cmd = SQLHelper.GetCommand("RAM.AddWeightType", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = DbType.Byte;
                    cmd.Parameters.AddWithValue("@Name", ReadProperty(NameProperty)).DbType = DbType.String;

                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Runs for items that already exist and have changes. Both columns are sent again.
        /// </summary>
        private void Child_Update()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {

                using (var cmd = SQLHelper.GetCommand("RAM.UpdateWeightType", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = DbType.Byte;
                    cmd.Parameters.AddWithValue("@Name", ReadProperty(NameProperty)).DbType = DbType.String;

                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The byte Id is sent as it is. An Id of 0 is passed as 0, not as a null as WeightSystem
        /// does for an empty Guid.
        /// </summary>
        private void Child_DeleteSelf()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {

                using (var cmd = SQLHelper.GetCommand("RAM.DeleteWeightType", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = DbType.Byte;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region Extra methods and properties
        #endregion
    }
}
