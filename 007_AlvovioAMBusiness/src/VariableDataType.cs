using System;
using System.Data.SqlClient;
using Csla;
using Csla.Data;
using Alvovio.AM.Business;

namespace Alvovio.AM.Business
{
	/// <summary>
	/// Editable child of VariableDataTypeList, keyed by a one-byte Id, so at most 256 distinct data
	/// types can be stored.
	/// </summary>
	[Serializable()]
	public class VariableDataType : BusinessBase<VariableDataType>
	{
		#region Business Methods

		public static readonly PropertyInfo<byte> IdProperty = RegisterProperty<byte>(p => p.Id, 
			"Id");
		public byte Id
		{
			get { return GetProperty(IdProperty); }
            set { SetProperty(IdProperty, value); }
		}

		public static readonly PropertyInfo<string> TypeProperty = RegisterProperty<string>(p => p.Type,
			"Type");
		public string Type
		{
			get { return GetProperty(TypeProperty); }
            set { SetProperty(TypeProperty, value); }
		}

		#endregion

		#region Factory Methods

		/// <summary>
		/// Creates a new object that is a child of <see cref="VariableDataTypeList" />.
		/// </summary>
		internal static VariableDataType NewVariableDataType()
		{
			return DataPortal.CreateChild<VariableDataType>();
		}

		/// <summary>
		/// Creates an object from the given SafeDataReader.
		/// </summary>
		internal static VariableDataType GetVariableDataType(SafeDataReader dr)
		{
			// The private constructor already marks the object as a child; the factory marks it
			// again before loading.
			VariableDataType obj = new VariableDataType();
            // show the framework that this is a child object
            obj.MarkAsChild();
			// Fetch uses LoadProperty, which bypasses rules and dirty tracking; the rules are
			// checked once, after the load.
			obj.Fetch(dr);
            // MarkOld after Fetch, so a row just read from the database is neither new nor dirty
            // and a later save won't insert it again.
            obj.MarkOld();
            // check all object rules and property rules
            obj.BusinessRules.CheckRules();
			return obj;
		}

		#endregion

		#region Constructor

		/// <summary>
		/// Creates a new <see cref="VariableDataType" /> object.
		/// </summary>
		private VariableDataType()
		{
			// prevent direct creation
            // show the framework that this is a child object
            MarkAsChild();
		}

		/// <summary>
		/// Creates a new object that is a child of <see cref="VariableDataTypeList" />.
		/// </summary>
        [RunLocal]
		protected override void Child_Create()
		{
            var args = new DataPortalHookArgs();
			base.Child_Create();
		}

		#endregion

		#region Children Data Access

		/// <summary>
		/// Loads a VariableDataType object from the given SafeDataReader.
		/// </summary>
		private void Fetch(SafeDataReader dr)
		{
			// Value properties
			LoadProperty(IdProperty, dr.GetByte("Id"));
			LoadProperty(TypeProperty, dr.GetString("Type"));
            var args = new DataPortalHookArgs(dr);
		}

		/// <summary>
		/// Inserts a new VariableDataType object in the database.
		/// </summary>
		private void Child_Insert()
		{
            // Every write path checks the caller's role before opening a connection, so an
            // unauthorised save fails without touching the database.
            ValidateHelper.AuthorizeAdminOrPowerUsers();

            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.AddVariableDataType", ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // Id goes in as a byte, matching the property; the type name goes in as a
                    // Unicode string.
                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = System.Data.DbType.Byte;
                    cmd.Parameters.AddWithValue("@Type", ReadProperty(TypeProperty)).DbType = System.Data.DbType.String;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
		}

		/// <summary>
		/// Updates in the database all changes made to the VariableDataType object.
		/// </summary>
		private void Child_Update()
		{
            ValidateHelper.AuthorizeAdminOrPowerUsers();

            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.UpdateVariableDataType", ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = System.Data.DbType.Byte;
                    cmd.Parameters.AddWithValue("@Type", ReadProperty(TypeProperty)).DbType = System.Data.DbType.String;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

		/// <summary>
		/// Self deletes the VariableDataType object from database.
		/// </summary>
		private void Child_DeleteSelf()
		{
			ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                // Child_DeleteSelf runs this command with the Id below, so removing a saved item
                // from the list and saving reaches it.
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.DeleteVariableDataType", ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = System.Data.DbType.Byte;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
		}

		#endregion
	}
}
