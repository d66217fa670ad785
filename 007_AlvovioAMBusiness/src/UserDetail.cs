/*
 * Represents one user detail entry, an Id with Detail and Type strings, as a CSLA child object.
 * GetUserDetail fills it from a reader row, marks it old and checks its rules. When its parent
 * list is saved, the child data portal calls Child_Insert, Child_Update or Child_DeleteSelf, and
 * each of these runs one stored procedure on its own connection.
 */
using System;
using System.Text;
using Csla;
using Csla.Data;
using System.Data.SqlClient;


namespace Alvovio.AM.Business
{
	[Serializable()]
	public class UserDetail : BusinessBase<UserDetail>
	{
		#region Business Properties
		public static readonly PropertyInfo<System.Guid> IdProperty = RegisterProperty<System.Guid>(p => p.Id, "Id");
		public System.Guid Id
		{
			get
			{
				  return GetProperty<System.Guid>(IdProperty);
			}
			set
			{
				  SetProperty<System.Guid>(IdProperty, value);
			}
		}
		/// <summary>
		/// Registered with a null default, so a detail that was never set reads as null.
		/// </summary>
		public static readonly PropertyInfo<string> DetailProperty = RegisterProperty<string>(p => p.Detail, "Detail", null);
		public string Detail
		{
			get
			{
				  return GetProperty<string>(DetailProperty);
			}
			set
			{
				  SetProperty<string>(DetailProperty, value);
			}
		}
		/// <summary>
		/// Same null default as Detail. Inside this class the name Type refers to this string
		/// property.
		/// </summary>
		public static readonly PropertyInfo<string> TypeProperty = RegisterProperty<string>(p => p.Type, "Type", null);
		public string Type
		{
			get
			{
				  return GetProperty<string>(TypeProperty);
			}
			set
			{
				  SetProperty<string>(TypeProperty, value);
			}
		}
		#endregion

		#region Factory Methods
		internal static UserDetail GetUserDetail(SafeDataReader dr)
		{
			// MarkOld below makes a later save call Child_Update or Child_DeleteSelf for this item
			// rather than Child_Insert.
			UserDetail item = new UserDetail();
			// show the framework that this is a child object
			item.MarkAsChild();
			item.Fetch(dr);
			// make this object "old" in the eyes of the UI
			item.MarkOld();
			// check all object rules and property rules
			item.BusinessRules.CheckRules();
			return item;
		}
		#endregion

		#region Constructor

		private UserDetail()
		{
			  /* require use of factory methods */
			  MarkAsChild();
		}

		#endregion
		#region Data Access
		private void Fetch(SafeDataReader dr)
		{
			LoadProperty<System.Guid>(IdProperty, dr.GetGuid("Id"));
			// Database nulls in Detail and Type stay null rather than becoming empty strings.
			LoadProperty<string>(DetailProperty, dr.IsDBNull("Detail") ? null : dr.GetString("Detail"));
			LoadProperty<string>(TypeProperty, dr.IsDBNull("Type") ? null : dr.GetString("Type"));
			DataPortalHookArgs args = new DataPortalHookArgs(dr);
		}

		private void Child_Insert()
		{
			
			using (var connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
			{
				using (var cmd = SQLHelper.GetCommand("RAM.AddUserDetail", connectionManager.Connection))
				{
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", ReadProperty<System.Guid>(IdProperty)).DbType = System.Data.DbType.Guid;
                    // Null Detail and Type strings are sent as DBNull, so the procedure receives
                    // NULL rather than an empty string.
                    cmd.Parameters.AddWithValue("@Detail", (ReadProperty<string>(DetailProperty) == null ? DBNull.Value : (object)ReadProperty<string>(DetailProperty))).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@Type", (ReadProperty<string>(TypeProperty) == null ? DBNull.Value : (object)ReadProperty<string>(TypeProperty))).DbType = System.Data.DbType.String;
					DataPortalHookArgs args = new DataPortalHookArgs(cmd);
					cmd.ExecuteNonQuery();
				}
			}
		}

		private void Child_Update()
		{
			
			using (var connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
			{
				using (var cmd = SQLHelper.GetCommand("RAM.UpdateUserDetail", connectionManager.Connection))
				{
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", ReadProperty<System.Guid>(IdProperty)).DbType = System.Data.DbType.Guid;
                    // The update sends the same three values as the insert, keyed by Id, and a
                    // null property again goes as DBNull.
                    cmd.Parameters.AddWithValue("@Detail", (ReadProperty<string>(DetailProperty) == null ? DBNull.Value : (object)ReadProperty<string>(DetailProperty))).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@Type", (ReadProperty<string>(TypeProperty) == null ? DBNull.Value : (object)ReadProperty<string>(TypeProperty))).DbType = System.Data.DbType.String;
					DataPortalHookArgs args = new DataPortalHookArgs(cmd);
					cmd.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// The Id is passed so the procedure call can tell which row is meant.
		/// </summary>
		private void Child_DeleteSelf()
		{
		
			using (var connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
			{
				using (var cmd = SQLHelper.GetCommand("RAM.DeleteUserDetail", connectionManager.Connection))
				{
					cmd.CommandType = System.Data.CommandType.StoredProcedure;
					// Deletion is by Id alone. Unlike User's delete, an empty Guid is passed as it
					// is rather than converted to DBNull.
					cmd.Parameters.AddWithValue("@Id", ReadProperty<System.Guid>(IdProperty)).DbType = System.Data.DbType.Guid;
					DataPortalHookArgs args = new DataPortalHookArgs(cmd);
					cmd.ExecuteNonQuery();
				}
			}
		}
		#endregion
	}
}
