using System;
using System.Data.SqlClient;
using Csla;
using Csla.Data;
using Alvovio.AM.Business;

namespace Alvovio.AM.Business
{
	/// <summary>
	/// Child of VariableSetMapList holding one variable's "set" element as raw XML text under the
	/// variable Id.
	/// </summary>
	[Serializable()]
	public class VariableSetMap : BusinessBase<VariableSetMap>
	{
		#region Business Methods

        public static readonly PropertyInfo<string> IdProperty = RegisterProperty<string>(p => p.Id, "Id");
        public string Id
        {
            get { return GetProperty(IdProperty); }
            set { SetProperty(IdProperty, value); }
        }

        public static readonly PropertyInfo<string> SetElementProperty = RegisterProperty<string>(p => p.SetElement,
            "Set Element",null);
        public string SetElement
        {
            get { return GetProperty(SetElementProperty); }
            set { SetProperty(SetElementProperty, value); }
        }

		#endregion

		#region Factory Methods

		/// <summary>
		/// Creates an object from the given SafeDataReader.
		/// </summary>
		internal static VariableSetMap GetVariableSetMap(SafeDataReader dr)
		{
			VariableSetMap obj = new VariableSetMap();
            // show the framework that this is a child object
            obj.MarkAsChild();
			obj.Fetch(dr);
            obj.MarkOld();
            // check all object rules and property rules
            obj.BusinessRules.CheckRules();
			return obj;
		}

		#endregion

		#region Constructor

		/// <summary>
		/// Creates a new <see cref="VariableSetMap" /> object.
		/// </summary>
		private VariableSetMap()
        {
            // prevent direct creation
            // show the framework that this is a child object
            MarkAsChild();
		}
		

		#endregion

		#region Children Data Access


		/// <summary>
		/// Loads a VariableSetMap object from the given SafeDataReader.
		/// </summary>
		private void Fetch(SafeDataReader dr)
		{
			// Value properties
			LoadProperty(IdProperty, dr.GetString("Id"));
			// A NULL column loads as null rather than the empty string SafeDataReader would give.
			LoadProperty(SetElementProperty, !dr.IsDBNull("SetElement") ? dr.GetString("SetElement") : null);
            var args = new DataPortalHookArgs(dr);
		}

		/// <summary>
		/// Inserts a new VariableSetMap object in the database.
		/// </summary>
		private void Child_Insert()
		{
            ValidateHelper.AuthorizeAdminOrPowerUsers();

            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.AddVariableSetMap", ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = System.Data.DbType.String;
                    // Null is sent as DBNull.Value, because AddWithValue with a null value doesn't
                    // send a SQL NULL.
                    cmd.Parameters.AddWithValue("@SetElement", ReadProperty(SetElementProperty) != null ? ReadProperty(SetElementProperty) : (object)DBNull.Value).DbType = System.Data.DbType.String;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
		}

		/// <summary>
		/// Updates in the database all changes made to the VariableSetMap object.
		/// </summary>
		private void Child_Update()
		{
            ValidateHelper.AuthorizeAdminOrPowerUsers();

            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.UpdateVariableSetMap", ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@SetElement", ReadProperty(SetElementProperty) != null ? ReadProperty(SetElementProperty) : (object)DBNull.Value).DbType = System.Data.DbType.String;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

		/// <summary>
		/// Self deletes the VariableSetMap object from database.
		/// </summary>
		private void Child_DeleteSelf()
		{
			ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                // The Id is passed to this procedure as the key for the row.
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.DeleteVariableSetMap", ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = System.Data.DbType.String;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
		}
		#endregion
	}
}
