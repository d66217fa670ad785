using System;
using System.Linq.Expressions;
using System.Data.SqlClient;
using Csla;
using Csla.Data;
using Alvovio.AM.Util;
namespace Alvovio.AM.Business
{
    /// <summary>
    /// A condition type keyed by a byte Id. Insert, update and delete each check for admin or
    /// power-user rights first.
    /// </summary>
    [Serializable]
    public class ConditionType : BusinessBase<ConditionType>
    {
        /// <summary>
        /// Gets or sets the type Id Property.
        /// </summary>
        public static readonly PropertyInfo<byte> IdProperty = RegisterProperty<byte>(p => p.Id, "Id");
        /// <summary>
        /// Gets or sets the type name.
        /// </summary>
        public static readonly PropertyInfo<string> TypeNameProperty = RegisterProperty<string>(p => p.TypeName, "Type Name");

        /// <summary>
        /// Gets or sets the  Id.
        /// </summary>
        public byte Id
        {
            get { return GetProperty<byte>(IdProperty); }
            set { SetProperty<byte>(IdProperty, value); }
        }
        /// <summary>
        /// Gets or sets the type name.
        /// </summary>
        public string TypeName
        {
            get { return GetProperty<string>(TypeNameProperty); }
            set { SetProperty<string>(TypeNameProperty, value); }
        }
        #region Factory Methods

        /// <summary>
        /// Factory method. Creates a new <see cref="ConditionType"/> object.
        /// </summary>
        /// <returns>A reference to the created <see cref="ConditionType"/> object.</returns>
        internal static ConditionType NewConditionType()
        {
            // This goes through the child data portal, so Child_Create runs and the object starts
            // new and marked as a child.
            return DataPortal.CreateChild<ConditionType>();
        }

        /// <summary>
        /// Factory method. Fills an <see cref="ConditionType"/> object with values from the dr.
        /// </summary>
        /// <param name="dr">The dr to use when filling the business object.</param>
        /// <returns>A reference to the populated business object.</returns>
        internal static ConditionType GetConditionType(SafeDataReader dr)
        {
            ConditionType obj = new ConditionType();
            // show the framework that this is a child object
            obj.MarkAsChild();
            obj.Fetch(dr);
            // MarkOld after loading means a later save runs Child_Update and not Child_Insert.
            obj.MarkOld();
            // check all object rules and property rules
            obj.BusinessRules.CheckRules();
            return obj;
        }

        #region Constructor
        private ConditionType()
        {
            // show the framework that this is a child object
            MarkAsChild();
        }
        #endregion
        #endregion
        #region Data Access

        /// <summary>
        /// Loads default values for the <see cref="ConditionType"/> object properties.
        /// </summary>
        [RunLocal]
        protected override void Child_Create()
        {
            var args = new Alvovio.AM.Business.DataPortalHookArgs();
            base.Child_Create();
        }

        /// <summary>
        /// Loads an <see cref="ConditionType"/> object from the given SqlDataReader.
        /// </summary>
        /// <param name="dr">The SqlDataReader to use.</param>
        private void Fetch(SafeDataReader dr)
        {
            // Id is a byte, so at most 256 distinct condition type ids fit in this column.
            LoadProperty<byte>(IdProperty, dr.GetByte("Id"));
            LoadProperty<string>(TypeNameProperty, dr.GetString("TypeName"));

            var args = new Alvovio.AM.Business.DataPortalHookArgs(dr);
        }

        /// <summary>
        /// Inserts a new <see cref="ConditionType"/> object in the database.
        /// </summary>
        private void Child_Insert()
        {
            // The rights check runs before any connection is opened, so a user without rights
            // never reaches the database.
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.AddConditionType", ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // Id is sent by the caller and is not generated here, so the caller must
                    // choose an Id that is not already used.
                    cmd.Parameters.AddWithValue("@Id", ReadProperty<byte>(IdProperty)).DbType = System.Data.DbType.Byte;
                    cmd.Parameters.AddWithValue("@TypeName", ReadProperty<string>(TypeNameProperty)).DbType = System.Data.DbType.String;

                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Updates in the database all changes made to the <see cref="ConditionType"/> object.
        /// </summary>
        private void Child_Update()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.UpdateConditionType", ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // The row is found by Id, so changing Id on a fetched object makes the update
                    // point at a different row.
                    cmd.Parameters.AddWithValue("@Id", ReadProperty<byte>(IdProperty)).DbType = System.Data.DbType.Byte;
                    cmd.Parameters.AddWithValue("@TypeName", ReadProperty<string>(TypeNameProperty)).DbType = System.Data.DbType.String;

                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Self deletes the <see cref="ConditionType"/> object from database.
        /// </summary>
        private void Child_DeleteSelf()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.DeleteConditionType", ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // Only the Id parameter is bound for delete.
                    cmd.Parameters.AddWithValue("@Id", ReadProperty<byte>(IdProperty)).DbType = System.Data.DbType.Byte;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        #endregion
    }
}
