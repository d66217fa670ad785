using System;
using Csla;
using Csla.Data;
using System.Security.Permissions;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;

namespace Alvovio.AM.Business
{
	/// <summary>
	/// Editable child describing one home page file. Instances are created only through the factory
	/// methods and are saved by their parent list.
	/// </summary>
	[Serializable]
	public class HomePageFile : BusinessBase<HomePageFile>
	{
		#region Business Properties and Methods

		#region Properties

		/// <summary>
		/// Maintains metadata about <see cref="Id"/> property.
		/// </summary>
		public static readonly PropertyInfo<System.Guid> IdProperty = RegisterProperty<System.Guid>(p => p.Id, "Id");
		/// <summary>
		/// Gets or sets the Id.
		/// </summary>
		/// <value>The Id.</value>
		public System.Guid Id
		{
			get { return GetProperty(IdProperty); }
			set { SetProperty(IdProperty, value); }
		}

		/// <summary>
		/// Maintains metadata about <see cref="HomePageFileTypeId"/> property.
		/// </summary>
		public static readonly PropertyInfo<System.Byte> HomePageFileTypeIdProperty = RegisterProperty<System.Byte>(p => p.HomePageFileTypeId, "Home Page File Type Id");
		/// <summary>
		/// Gets or sets the Home Page File Type Id.
		/// </summary>
		/// <value>The Home Page File Type Id.</value>
		public System.Byte HomePageFileTypeId
		{
			get { return GetProperty(HomePageFileTypeIdProperty); }
			set { SetProperty(HomePageFileTypeIdProperty, value); }
		}

		/// <summary>
		/// Maintains metadata about <see cref="DisplayName"/> property.
		/// </summary>
		public static readonly PropertyInfo<System.String> DisplayNameProperty = RegisterProperty<System.String>(p => p.DisplayName, "Display Name");
		/// <summary>
		/// Gets or sets the Display Name.
		/// </summary>
		/// <value>The Display Name.</value>
		public System.String DisplayName
		{
			get { return GetProperty(DisplayNameProperty); }
			set { SetProperty(DisplayNameProperty, value); }
		}

		/// <summary>
		/// Maintains metadata about <see cref="InternalName"/> property.
		/// </summary>
		public static readonly PropertyInfo<System.String> InternalNameProperty = RegisterProperty<System.String>(p => p.InternalName, "Internal Name");
		/// <summary>
		/// Gets or sets the Internal Name.
		/// </summary>
		/// <value>The Internal Name.</value>
		public System.String InternalName
		{
			get { return GetProperty(InternalNameProperty); }
			set { SetProperty(InternalNameProperty, value); }
		}
		#endregion

		#region Factory Methods

		/// <summary>
		/// Factory method for creating a new <see cref="HomePageFile"/> object.
		/// </summary>
		/// <returns>A reference to the created <see cref="HomePageFile"/> object.</returns>
		internal static HomePageFile NewHomePageFile()
		{
		    return DataPortal.CreateChild<HomePageFile>();
		}

		/// <summary>
		/// Factory method for loading a <see cref="HomePageFile"/> object, based on given parameters.
		/// </summary>
		/// <param name="dr">The data reader to load the HomePageFile from.</param>
		/// <returns>A reference to the fetched <see cref="HomePageFile"/> object.</returns>
		internal static HomePageFile GetHomePageFile(SafeDataReader dr)
		{
            // Order matters: the object is marked as a child, then loaded, then marked old so that
            // the next save runs an update and not an insert, and its rules are checked last.
            HomePageFile obj = new HomePageFile();
            obj.MarkAsChild();
			obj.Fetch(dr);
			obj.MarkOld();
			obj.BusinessRules.CheckRules();
			return obj;
		}

		private HomePageFile()
		{
			// Prevent direct creation
            MarkAsChild();
		}
		#endregion

		#region Data Access

		/// <summary>
		/// Runs on the client and assigns a new Guid, so the id is set before RAM.AddHomePageFile
		/// is called.
		/// </summary>
		[RunLocal]
		protected override void Child_Create()
		{
			LoadProperty(IdProperty, Guid.NewGuid());
            var args = new DataPortalHookArgs();
			base.Child_Create();
		}

		private void Fetch(SafeDataReader dr)
		{
			// Value properties
			LoadProperty(IdProperty, dr.GetGuid("Id"));
			// The type id is a single byte (0 to 255) and is sent back with DbType.Byte.
			LoadProperty(HomePageFileTypeIdProperty, dr.GetByte("HomePageFileTypeId"));
			LoadProperty(DisplayNameProperty, dr.GetString("DisplayName"));
			LoadProperty(InternalNameProperty, dr.GetString("InternalName"));
            var args = new DataPortalHookArgs(dr);
		}

		/// <summary>
		/// Inserts a new <see cref="HomePageFile"/> object in the database.
		/// </summary>
		private void Child_Insert()
		{
			// Opens a connection manager for the connection string. When the parent list's save
			// already holds one open, that connection is reused.
			using (var cnMgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
			{
				using (SqlCommand cmd = SQLHelper.GetCommand("RAM.AddHomePageFile", cnMgr.Connection))
				{
					cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@HomePageFileTypeId", ReadProperty(HomePageFileTypeIdProperty)).DbType = DbType.Byte;
                    cmd.Parameters.AddWithValue("@DisplayName", ReadProperty(DisplayNameProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@InternalName", ReadProperty(InternalNameProperty)).DbType = DbType.String;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
				}   
			}
		}

		/// <summary>
		/// Updates in the database all changes made to the <see cref="HomePageFile"/> object.
		/// </summary>
		private void Child_Update()
		{
			using (var cnMgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
			{
				using (SqlCommand cmd = SQLHelper.GetCommand("RAM.UpdateHomePageFile", cnMgr.Connection))
				{
					cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@HomePageFileTypeId", ReadProperty(HomePageFileTypeIdProperty)).DbType = DbType.Byte;
                    cmd.Parameters.AddWithValue("@DisplayName", ReadProperty(DisplayNameProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@InternalName", ReadProperty(InternalNameProperty)).DbType = DbType.String;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
				}   
			}
		}

		/// <summary>
		/// Self deletes the <see cref="HomePageFile"/> object.
		/// </summary>
		private void Child_DeleteSelf()
		{
			using (var cnMgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
			{
				using (SqlCommand cmd = SQLHelper.GetCommand("RAM.DeleteHomePageFile", cnMgr.Connection))
				{
					cmd.CommandType = CommandType.StoredProcedure;

                    // An empty Guid is sent as DBNull instead of the all-zero value.
                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty).Equals(System.Guid.Empty) ? DBNull.Value : (object)ReadProperty(IdProperty)).DbType = DbType.Guid;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
				}
			}
		}

		#endregion
		#endregion			
	}
}
