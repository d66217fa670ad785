/*
 * Represents a user as a CSLA child object whose row is written through stored procedures and
 * whose detail and note lists load on first access. NewUser creates a user through the child data
 * portal, which calls Child_Create. GetUser fills one from a reader row and marks it old. When a
 * parent saves, the child data portal calls Child_Insert, Child_Update or Child_DeleteSelf. Insert
 * and update first write the user row, then call SavePropeties, which saves whichever of the two
 * lists the getters have loaded.
 */
using System;
using System.Text;
using Csla;
using Csla.Rules.CommonRules;
using Csla.Data;
using System.Data.SqlClient;

namespace Alvovio.AM.Business
{
	[Serializable()]
	public class User : BusinessBase<User>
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
		public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(p => p.Name, "Name");
		public string Name
		{
			get
			{
				  return GetProperty<string>(NameProperty);
			}
			set
			{
				  SetProperty<string>(NameProperty, value);
			}
		}
		public static readonly PropertyInfo<Nullable<int>> RevisionProperty = RegisterProperty<Nullable<int>>(p => p.Revision, "Revision");
		public Nullable<int> Revision
		{
			get
			{
				  return GetProperty<Nullable<int>>(RevisionProperty);
			}
			set
			{
				  SetProperty<Nullable<int>>(RevisionProperty, value);
			}
		}
		/// <summary>
		/// The friendly name 'User GUID' is the label that rule messages and the UI show for this
		/// property.
		/// </summary>
		public static readonly PropertyInfo<Nullable<System.Guid>> UserGUIDProperty = RegisterProperty<Nullable<System.Guid>>(p => p.UserGUID, "User GUID");
		public Nullable<System.Guid> UserGUID
		{
			get
			{
				  return GetProperty<Nullable<System.Guid>>(UserGUIDProperty);
			}
			set
			{
				SetProperty<Nullable<System.Guid>>(UserGUIDProperty, value);
			}
		}
		/// <summary>
		/// Fetch does not fill this list. The getter below loads it on first read and caches it in
		/// _userDetailList.
		/// </summary>
		public static readonly PropertyInfo<UserDetailList> UserDetailListProperty = RegisterProperty<UserDetailList>(c => c.UserDetailList);
		public UserDetailList UserDetailList
		{
			  get
			  {
					// FieldExists stays false until LoadProperty runs, so the lookup happens only
					// once. A new user gets an empty list, and an existing user fetches the
					// details for its Id.
					if (!FieldManager.FieldExists(UserDetailListProperty))
					{
						//need to query data on demand
                        _userDetailList = IsNew ? UserDetailList.NewUserDetailList() : UserDetailList.GetUserDetailListForUser(this.Id);
						LoadProperty<UserDetailList>(UserDetailListProperty, _userDetailList);
					}
					// Later reads skip the branch and return the same cached instance.
					return _userDetailList;

			  }
		}
		#endregion

        #region Constructor
        internal static User NewUser()
        {
            // CreateChild runs Child_Create below, so a new user starts with a fresh Guid, a null
            // name and revision 0, and CSLA marks it as new.
            return DataPortal.CreateChild<User>();
        }
        #endregion

		#region Factory Methods
		internal static User GetUser(SafeDataReader dr)
		{
			User item = new User();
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

		private User()
		{
			  /* require use of factory methods */
			  MarkAsChild();
		}
		#endregion

		#region Data Access
		[RunLocal()]
		protected override void Child_Create()
		{
			// Guid.NewGuid gives each new user its own key before any insert. UserGUID is not
			// loaded here, so it stays null until it is set.
			LoadProperty<System.Guid>(IdProperty, System.Guid.NewGuid());
			LoadProperty<string>(NameProperty, null);
			LoadProperty<Nullable<int>>(RevisionProperty, 0);
			DataPortalHookArgs args = new DataPortalHookArgs();
			// base.Child_Create completes CSLA's create handling, which checks the business rules
			// on the new object.
			base.Child_Create();
		}

		private void Fetch(SafeDataReader dr)
		{
			LoadProperty<System.Guid>(IdProperty, dr.GetGuid("Id"));
			// A database null name is kept as null rather than turned into an empty string.
			LoadProperty<string>(NameProperty, dr.IsDBNull("Name") ? null : dr.GetString("Name"));
			// SafeDataReader.GetValue returns null for a database null, so both nullable casts
			// here yield null instead of throwing.
			LoadProperty<Nullable<int>>(RevisionProperty, (Nullable<int>)dr.GetValue("Revision"));
			LoadProperty<Nullable<System.Guid>>(UserGUIDProperty, (Nullable<System.Guid>)dr.GetValue("UserGUID"));
			DataPortalHookArgs args = new DataPortalHookArgs(dr);
		}

		private void Child_DeleteSelf()
		{
			//Authorization 
			ValidateHelper.AuthorizeAdminOrPowerUsers();
			// The authorization helper runs before the connection is opened, so if it throws,
			// nothing is deleted.
			using (var connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
			{
				using (var cmd = SQLHelper.GetCommand("RAM.DeleteUser", connectionManager.Connection))
				{
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // A Guid.Empty Id is sent as DBNull instead of the empty Guid value.
                    cmd.Parameters.AddWithValue("@Id", (ReadProperty<System.Guid>(IdProperty).Equals(Guid.Empty) ? DBNull.Value : (object)ReadProperty<System.Guid>(IdProperty))).DbType = System.Data.DbType.Guid;
					DataPortalHookArgs args = new DataPortalHookArgs(cmd);
					cmd.ExecuteNonQuery();
				}
			}
		}

        /// <summary>
        /// Cached detail list reference. SavePropeties saves it only when it is not null.
        /// </summary>
        private UserDetailList _userDetailList;

		private void Child_Insert()
		{
			//Authorization
			ValidateHelper.AuthorizeAdminOrPowerUsers();
			using (var connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
			{
				using (var cmd = SQLHelper.GetCommand("RAM.AddUser", connectionManager.Connection))
				{
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", ReadProperty<System.Guid>(IdProperty)).DbType = System.Data.DbType.Guid;
                    cmd.Parameters.AddWithValue("@Name", (ReadProperty<string>(NameProperty) == null ? DBNull.Value : (object)ReadProperty<string>(NameProperty))).DbType = System.Data.DbType.String;
                    // A null Revision is sent as DBNull. Otherwise .Value unwraps the int, so
                    // AddWithValue receives a plain Int32.
                    cmd.Parameters.AddWithValue("@Revision", (ReadProperty<Nullable<int>>(RevisionProperty) == null ? DBNull.Value : (object)ReadProperty<Nullable<int>>(RevisionProperty).Value)).DbType = System.Data.DbType.Int32;
                    // A null or Guid.Empty UserGUID is sent as DBNull.
                    cmd.Parameters.AddWithValue("@UserGUID", !ReadProperty<Nullable<System.Guid>>(UserGUIDProperty).Equals(Guid.Empty) && ReadProperty<Nullable<System.Guid>>(UserGUIDProperty).HasValue ? (object)ReadProperty<System.Guid?>(UserGUIDProperty) : DBNull.Value).DbType = System.Data.DbType.Guid;

					DataPortalHookArgs args = new DataPortalHookArgs(cmd);
					cmd.ExecuteNonQuery();
				}
                // The child lists are saved after the user row is inserted, while the connection
                // manager is still in scope.
                SavePropeties();
			}
		}

		private void Child_Update()
		{
			//Authorization 
			ValidateHelper.AuthorizeAdminOrPowerUsers();
			using (var connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
			{
				using (var cmd = SQLHelper.GetCommand("RAM.UpdateUser", connectionManager.Connection))
				{
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", ReadProperty<System.Guid>(IdProperty)).DbType = System.Data.DbType.Guid;
                    cmd.Parameters.AddWithValue("@Name", (ReadProperty<string>(NameProperty) == null ? DBNull.Value : (object)ReadProperty<string>(NameProperty))).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@Revision", (ReadProperty<Nullable<int>>(RevisionProperty) == null ? DBNull.Value : (object)ReadProperty<Nullable<int>>(RevisionProperty).Value)).DbType = System.Data.DbType.Int32;
                    // Nullable<Guid>.Equals(Guid.Empty) is false for a null value, so the HasValue
                    // check is what catches null. For example, null and Guid.Empty both become
                    // DBNull, and any other Guid is passed through.
                    cmd.Parameters.AddWithValue("@UserGUID", !ReadProperty<Guid?>(UserGUIDProperty).Equals(Guid.Empty) && ReadProperty<Guid?>(UserGUIDProperty).HasValue ? (object)ReadProperty<Guid?>(UserGUIDProperty) : DBNull.Value).DbType = System.Data.DbType.Guid;

					DataPortalHookArgs args = new DataPortalHookArgs(cmd);
					cmd.ExecuteNonQuery();
				}
				// As in the insert, the loaded child lists are saved after the user row has been
				// updated.
				SavePropeties();
			}
		}
        /// <summary>
        /// Only lists that a getter has loaded are non-null here; an untouched list is never
        /// fetched and so never saved. Save returns the updated object, which replaces the field so
        /// later saves work on it.
        /// </summary>
        private void SavePropeties()
        {
            if (_userDetailList != null)
                _userDetailList = _userDetailList.Save();

			if (_notesList != null)
				_notesList = _notesList.Save();
        }
		#endregion

		public static readonly PropertyInfo<NotesList> NotesListProperty = RegisterProperty<NotesList>(c => c.NotesList);
		private NotesList _notesList;
		public NotesList NotesList
		{
			get
			{
				// Same on-demand pattern as UserDetailList, but the notes are looked up by the
				// string form of the Id.
				if (!FieldManager.FieldExists(NotesListProperty))
				{
					if (IsNew)
						_notesList = NotesList.NewNotesList();
					else
						_notesList = NotesList.GetNotesListForId(this.Id.ToString());

					LoadProperty<NotesList>(NotesListProperty, _notesList);
				}
				return _notesList;
			}
			// Setting both the field and the managed field means the getter will not replace this
			// list with a fetched one.
			internal set
			{
				_notesList = value;
				LoadProperty<NotesList>(NotesListProperty, _notesList);
			}
		}
	}
}
