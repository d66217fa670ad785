/*
 * Maps one user or group record to and from the database as a CSLA editable business object. Each
 * field is a registered managed property, and the data portal methods read and write them through
 * stored procedures, one procedure per operation. Both fetch overloads share the private Fetch
 * helpers, which load only the first row returned. Hash, Salt, Comments, DN and DisplayName are
 * the nullable fields: they are null on create, null when the column is NULL, and sent as DBNull
 * when null. Each operation calls a pre and post partial hook around its database work, so another
 * part of the class can inspect or change the command.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Csla;
using Csla.Data;

namespace Alvovio.AM.Business
{
    [Serializable]
    public partial class AMUsers : BusinessBase<AMUsers>
    {
        #region Properties

        #region IsGroup

        /// <summary>
        /// Each property pairs a static PropertyInfo with an accessor. The setter goes through
        /// SetProperty, which runs business rules and marks the object dirty. The data access code
        /// below uses LoadProperty and ReadProperty instead, which skip those steps.
        /// </summary>
        public static readonly PropertyInfo<bool> IsGroupProperty = RegisterProperty<bool>(p => p.IsGroup, "Is Group");
        public bool IsGroup
        {
            get { return GetProperty(IsGroupProperty); }
            set { SetProperty(IsGroupProperty, value); }
        }

        #endregion

        #region UserGUID

        public static readonly PropertyInfo<System.Guid> UserGUIDProperty = RegisterProperty<System.Guid>(p => p.UserGUID, "User GUID");
        public System.Guid UserGUID
        {
            get { return GetProperty(UserGUIDProperty); }
            set { SetProperty(UserGUIDProperty, value); }
        }

        #endregion

        #region UserID

        public static readonly PropertyInfo<string> UserIDProperty = RegisterProperty<string>(p => p.UserID, "User ID");
        public string UserID
        {
            get { return GetProperty(UserIDProperty); }
            set { SetProperty(UserIDProperty, value); }
        }

        #endregion

        #region UserSID

        public static readonly PropertyInfo<string> UserSIDProperty = RegisterProperty<string>(p => p.UserSID, "User SID");
        public string UserSID
        {
            get { return GetProperty(UserSIDProperty); }
            set { SetProperty(UserSIDProperty, value); }
        }

        #endregion

        #region UserName

        public static readonly PropertyInfo<string> UserNameProperty = RegisterProperty<string>(p => p.UserName, "User Name");
        public string UserName
        {
            get { return GetProperty(UserNameProperty); }
            set { SetProperty(UserNameProperty, value); }
        }

        #endregion

        #region EmailAddress

        public static readonly PropertyInfo<string> EmailAddressProperty = RegisterProperty<string>(p => p.EmailAddress, "Email Address");
        public string EmailAddress
        {
            get { return GetProperty(EmailAddressProperty); }
            set { SetProperty(EmailAddressProperty, value); }
        }

        #endregion

        #region Hash

        /// <summary>
        /// One of the nullable string fields. DataPortal_Create starts it as null, and a NULL
        /// column loads as null.
        /// </summary>
        public static readonly PropertyInfo<string> HashProperty = RegisterProperty<string>(p => p.Hash, "Hash");
        public string Hash
        {
            get { return GetProperty(HashProperty); }
            set { SetProperty(HashProperty, value); }
        }

        #endregion

        #region Salt

        public static readonly PropertyInfo<string> SaltProperty = RegisterProperty<string>(p => p.Salt, "Salt");
        public string Salt
        {
            get { return GetProperty(SaltProperty); }
            set { SetProperty(SaltProperty, value); }
        }

        #endregion

        #region UserLevel

        public static readonly PropertyInfo<int> UserLevelProperty = RegisterProperty<int>(p => p.UserLevel, "User Level");
        public int UserLevel
        {
            get { return GetProperty(UserLevelProperty); }
            set { SetProperty(UserLevelProperty, value); }
        }

        #endregion

        #region Comments

        public static readonly PropertyInfo<string> CommentsProperty = RegisterProperty<string>(p => p.Comments, "Comments");
        public string Comments
        {
            get { return GetProperty(CommentsProperty); }
            set { SetProperty(CommentsProperty, value); }
        }

        #endregion

        #region CreatedDate

        public static readonly PropertyInfo<System.DateTime> CreatedDateProperty = RegisterProperty<System.DateTime>(p => p.CreatedDate, "Created Date");
        public System.DateTime CreatedDate
        {
            get { return GetProperty(CreatedDateProperty); }
            set { SetProperty(CreatedDateProperty, value); }
        }

        #endregion

        #region ModifiedDate

        public static readonly PropertyInfo<System.DateTime> ModifiedDateProperty = RegisterProperty<System.DateTime>(p => p.ModifiedDate, "Modified Date");
        public System.DateTime ModifiedDate
        {
            get { return GetProperty(ModifiedDateProperty); }
            set { SetProperty(ModifiedDateProperty, value); }
        }

        #endregion

        #region CreatedBy

        public static readonly PropertyInfo<string> CreatedByProperty = RegisterProperty<string>(p => p.CreatedBy, "Created By");
        public string CreatedBy
        {
            get { return GetProperty(CreatedByProperty); }
            set { SetProperty(CreatedByProperty, value); }
        }

        #endregion

        #region ModifiedBy

        public static readonly PropertyInfo<string> ModifiedByProperty = RegisterProperty<string>(p => p.ModifiedBy, "Modified By");
        public string ModifiedBy
        {
            get { return GetProperty(ModifiedByProperty); }
            set { SetProperty(ModifiedByProperty, value); }
        }

        #endregion

        #region Enabled

        public static readonly PropertyInfo<bool> EnabledProperty = RegisterProperty<bool>(p => p.Enabled, "Enabled");
        public bool Enabled
        {
            get { return GetProperty(EnabledProperty); }
            set { SetProperty(EnabledProperty, value); }
        }

        #endregion

        #region DN

        public static readonly PropertyInfo<string> DNProperty = RegisterProperty<string>(p => p.DN, "DN");
        public string DN
        {
            get { return GetProperty(DNProperty); }
            set { SetProperty(DNProperty, value); }
        }

        #endregion

        #region DisplayName

        public static readonly PropertyInfo<string> DisplayNameProperty = RegisterProperty<string>(p => p.DisplayName, "Display Name");
        public string DisplayName
        {
            get { return GetProperty(DisplayNameProperty); }
            set { SetProperty(DisplayNameProperty, value); }
        }

        #endregion

        #endregion

        #region Factory Methods

        /// <summary>
        /// DataPortal.Create builds the object through DataPortal_Create below, so it starts with a
        /// fresh UserGUID.
        /// </summary>
        public static AMUsers NewAMUsers()
        {
            return DataPortal.Create<AMUsers>();
        }

        /// <summary>
        /// The Guid argument makes the data portal pick the Guid overload of DataPortal_Fetch, not
        /// the string overload used for UserSID lookups.
        /// </summary>
        public static AMUsers GetAMUsers(System.Guid userGUID)
        {
            return DataPortal.Fetch<AMUsers>(userGUID);
        }

        /// <summary>
        /// Deletes by key directly through DataPortal_Delete without loading the object first.
        /// </summary>
        public static void DeleteAMUsers(System.Guid userGUID)
        {
            DataPortal.Delete<AMUsers>(userGUID);
        }

        /// <summary>
        /// Kept private so callers go through the factory methods. The data portal can still
        /// construct the object itself.
        /// </summary>
        private AMUsers()
        { }

        #endregion

        #region DataAccess

        /// <summary>
        /// RunLocal makes creation run where it is called rather than through a remote data portal,
        /// since this method needs no database.
        /// </summary>
        [RunLocal]
        protected override void DataPortal_Create()
        {
            // The key is generated here, before any insert, so a new object already has its
            // identity and DataPortal_Insert sends it unchanged.
            LoadProperty(UserGUIDProperty, System.Guid.NewGuid());
            // The nullable fields start as explicit nulls, so an unsaved object writes NULL for
            // each of them on insert.
            LoadProperty(HashProperty, null);
            LoadProperty(SaltProperty, null);
            LoadProperty(CommentsProperty, null);
            LoadProperty(DNProperty, null);
            LoadProperty(DisplayNameProperty, null);
            // OnCreate runs after the defaults are loaded, so a hook can override them.
            var args = new DataPortalHookArgs();
            OnCreate(args);
            // The base call comes last so it works with the values already loaded.
            base.DataPortal_Create();
        }

        /// <summary>
        /// Looks up one record by key through RAM.GetAMUsers. The hook arguments carry the command
        /// and the criteria, so OnFetchPre can change the command before it runs and OnFetchPost
        /// runs after the properties are loaded.
        /// </summary>
        protected void DataPortal_Fetch(System.Guid userGUID)
        {
            using (var sqlConnectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            using (var cmd = SQLHelper.GetCommand("RAM.GetAMUsers", sqlConnectionManager.Connection))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                // The DbType is set explicitly after AddWithValue so the parameter type does not
                // depend on type inference from the value.
                cmd.Parameters.AddWithValue("@UserGUID", userGUID).DbType = DbType.Guid;
                 var args = new DataPortalHookArgs(cmd, userGUID);
                OnFetchPre(args);
                Fetch(cmd);
                OnFetchPost(args);
            }
            // Rules are checked after loading because LoadProperty does not run them. Without this
            // step the broken-rule state would not reflect the fetched values.
            BusinessRules.CheckRules();
        }
        
        /// <summary>
        /// Shared by both DataPortal_Fetch overloads. If the procedure returns no row, nothing is
        /// loaded: the object keeps its default values and no exception is raised here.
        /// </summary>
        private void Fetch(SqlCommand cmd)
        {
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                // Only the first row is read. Any further rows are ignored.
                if (dr.Read())
                {
                    Fetch(dr);
                }
            }
        }
        
        /// <summary>
        /// Copies one reader row into the properties with LoadProperty, so a fetched object is not
        /// marked dirty by loading.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            // Value properties
            LoadProperty(IsGroupProperty, dr.GetBoolean("IsGroup"));
            // Columns read without an IsDBNull check are treated as required. The five nullable
            // fields are the only ones with a check.
            LoadProperty(UserGUIDProperty, dr.GetGuid("UserGUID"));
            LoadProperty(UserIDProperty, dr.GetString("UserID"));
            LoadProperty(UserSIDProperty, dr.GetString("UserSID"));
            LoadProperty(UserNameProperty, dr.GetString("UserName"));
            LoadProperty(EmailAddressProperty, dr.GetString("EmailAddress"));
            // The IsDBNull check turns a NULL column into a null property. This matches the null
            // defaults from DataPortal_Create and the DBNull mapping used when saving.
            LoadProperty(HashProperty, !dr.IsDBNull("Hash") ? dr.GetString("Hash") : null);
            LoadProperty(SaltProperty, !dr.IsDBNull("Salt") ? dr.GetString("Salt") : null);
            LoadProperty(UserLevelProperty, dr.GetInt32("UserLevel"));
            LoadProperty(CommentsProperty, !dr.IsDBNull("Comments") ? dr.GetString("Comments") : null);
            LoadProperty(CreatedDateProperty, dr.GetDateTime("CreatedDate"));
            LoadProperty(ModifiedDateProperty, dr.GetDateTime("ModifiedDate"));
            LoadProperty(CreatedByProperty, dr.GetString("CreatedBy"));
            LoadProperty(ModifiedByProperty, dr.GetString("ModifiedBy"));
            LoadProperty(EnabledProperty, dr.GetBoolean("Enabled"));
            LoadProperty(DNProperty, !dr.IsDBNull("DN") ? dr.GetString("DN") : null);
            LoadProperty(DisplayNameProperty, !dr.IsDBNull("DisplayName") ? dr.GetString("DisplayName") : null);
            // OnFetchRead receives the reader positioned on the same row, so a hook can load extra
            // columns after the standard ones.
            var args = new DataPortalHookArgs(dr);
            OnFetchRead(args);
        }

        /// <summary>
        /// Runs when a new object is saved. It sends every field to RAM.AddAMUsers, including the
        /// UserGUID generated in DataPortal_Create.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            using (var sqlConnectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            using (var cmd = SQLHelper.GetCommand("RAM.AddAMUsers", sqlConnectionManager.Connection))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@IsGroup", ReadProperty(IsGroupProperty)).DbType = DbType.Boolean;
                cmd.Parameters.AddWithValue("@UserGUID", ReadProperty(UserGUIDProperty)).DbType = DbType.Guid;
                cmd.Parameters.AddWithValue("@UserID", ReadProperty(UserIDProperty)).DbType = DbType.String;
                cmd.Parameters.AddWithValue("@UserSID", ReadProperty(UserSIDProperty)).DbType = DbType.String;
                cmd.Parameters.AddWithValue("@UserName", ReadProperty(UserNameProperty)).DbType = DbType.String;
                cmd.Parameters.AddWithValue("@EmailAddress", ReadProperty(EmailAddressProperty)).DbType = DbType.String;
                // The cast to object is needed because string and DBNull have no common type for
                // the ?? operator. A null Hash is therefore sent as SQL NULL rather than as a
                // missing value.
                cmd.Parameters.AddWithValue("@Hash", ReadProperty(HashProperty) ?? (object)DBNull.Value).DbType = DbType.String;
                cmd.Parameters.AddWithValue("@Salt", ReadProperty(SaltProperty) ?? (object)DBNull.Value).DbType = DbType.String;
                cmd.Parameters.AddWithValue("@UserLevel", ReadProperty(UserLevelProperty)).DbType = DbType.Int32;
                cmd.Parameters.AddWithValue("@Comments", ReadProperty(CommentsProperty) ?? (object)DBNull.Value).DbType = DbType.String;
                cmd.Parameters.AddWithValue("@CreatedDate", ReadProperty(CreatedDateProperty)).DbType = DbType.DateTime;
                cmd.Parameters.AddWithValue("@ModifiedDate", ReadProperty(ModifiedDateProperty)).DbType = DbType.DateTime;
                cmd.Parameters.AddWithValue("@CreatedBy", ReadProperty(CreatedByProperty)).DbType = DbType.String;
                cmd.Parameters.AddWithValue("@ModifiedBy", ReadProperty(ModifiedByProperty)).DbType = DbType.String;
                cmd.Parameters.AddWithValue("@Enabled", ReadProperty(EnabledProperty)).DbType = DbType.Boolean;
                cmd.Parameters.AddWithValue("@DN", ReadProperty(DNProperty) ?? (object)DBNull.Value).DbType = DbType.String;
                cmd.Parameters.AddWithValue("@DisplayName", ReadProperty(DisplayNameProperty) ?? (object)DBNull.Value).DbType = DbType.String;
                // The hook arguments wrap the fully built command. OnInsertPre can still add or
                // change parameters before ExecuteNonQuery, and OnInsertPost runs only if the
                // execution did not throw.
                var args = new DataPortalHookArgs(cmd);
                OnInsertPre(args);
                cmd.ExecuteNonQuery();
                OnInsertPost(args);
            }
        }

        protected override void DataPortal_Update()
        {
            using (var sqlConnectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            using (var cmd = SQLHelper.GetCommand("RAM.UpdateAMUsers", sqlConnectionManager.Connection))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@IsGroup", ReadProperty(IsGroupProperty)).DbType = DbType.Boolean;
                cmd.Parameters.AddWithValue("@UserGUID", ReadProperty(UserGUIDProperty)).DbType = DbType.Guid;
                cmd.Parameters.AddWithValue("@UserID", ReadProperty(UserIDProperty)).DbType = DbType.String;
                cmd.Parameters.AddWithValue("@UserSID", ReadProperty(UserSIDProperty)).DbType = DbType.String;
                cmd.Parameters.AddWithValue("@UserName", ReadProperty(UserNameProperty)).DbType = DbType.String;
                cmd.Parameters.AddWithValue("@EmailAddress", ReadProperty(EmailAddressProperty)).DbType = DbType.String;
                // Same null-to-DBNull mapping as in the insert, so clearing a nullable field
                // writes NULL.
                cmd.Parameters.AddWithValue("@Hash", ReadProperty(HashProperty) ?? (object)DBNull.Value).DbType = DbType.String;
                cmd.Parameters.AddWithValue("@Salt", ReadProperty(SaltProperty) ?? (object)DBNull.Value).DbType = DbType.String;
                cmd.Parameters.AddWithValue("@UserLevel", ReadProperty(UserLevelProperty)).DbType = DbType.Int32;
                cmd.Parameters.AddWithValue("@Comments", ReadProperty(CommentsProperty) ?? (object)DBNull.Value).DbType = DbType.String;
                cmd.Parameters.AddWithValue("@CreatedDate", ReadProperty(CreatedDateProperty)).DbType = DbType.DateTime;
                cmd.Parameters.AddWithValue("@ModifiedDate", ReadProperty(ModifiedDateProperty)).DbType = DbType.DateTime;
                cmd.Parameters.AddWithValue("@CreatedBy", ReadProperty(CreatedByProperty)).DbType = DbType.String;
                cmd.Parameters.AddWithValue("@ModifiedBy", ReadProperty(ModifiedByProperty)).DbType = DbType.String;
                cmd.Parameters.AddWithValue("@Enabled", ReadProperty(EnabledProperty)).DbType = DbType.Boolean;
                cmd.Parameters.AddWithValue("@DN", ReadProperty(DNProperty) ?? (object)DBNull.Value).DbType = DbType.String;
                cmd.Parameters.AddWithValue("@DisplayName", ReadProperty(DisplayNameProperty) ?? (object)DBNull.Value).DbType = DbType.String;
                // OnUpdatePre sees the complete command before execution. OnUpdatePost follows a
                // successful ExecuteNonQuery.
                var args = new DataPortalHookArgs(cmd);
                OnUpdatePre(args);
                cmd.ExecuteNonQuery();
                OnUpdatePost(args);
            }
        }
        
        /// <summary>
        /// Used when an object marked for deletion is saved. It reuses the key-based delete with
        /// the object's own UserGUID.
        /// </summary>
        protected override void DataPortal_DeleteSelf()
        {
            DataPortal_Delete(UserGUID);
        }

        /// <summary>
        /// Shared by the static DeleteAMUsers factory and DataPortal_DeleteSelf. Only the key is
        /// sent to RAM.DeleteAMUsers.
        /// </summary>
        protected void DataPortal_Delete(System.Guid userGUID)
        {
            using (var sqlConnectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            using (var cmd = SQLHelper.GetCommand("RAM.DeleteAMUsers", sqlConnectionManager.Connection))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@UserGUID", userGUID).DbType = DbType.Guid;
                // OnDeletePre and OnDeletePost get both the command and the key being deleted.
                var args = new DataPortalHookArgs(cmd, userGUID);
                OnDeletePre(args);
                cmd.ExecuteNonQuery();
                OnDeletePost(args);
            }
        }

        #endregion

        #region GetAMUsersForUserSID Factory Method

        /// <summary>
        /// The string argument routes the data portal to the string overload of DataPortal_Fetch, a
        /// lookup by UserSID instead of by key.
        /// </summary>
        public static AMUsers GetAMUsersForUserSID(string userSID)
        {
            return DataPortal.Fetch<AMUsers>(userSID);
        }

        #endregion

        #region GetAMUsersForUserSID DataAccess

        /// <summary>
        /// Same flow as the Guid fetch, but it calls RAM.GetAMUsersForUserSID. If that procedure
        /// returns several rows, the shared Fetch helper keeps only the first.
        /// </summary>
        protected void DataPortal_Fetch(string userSID)
        {
            using (var sqlConnectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            using (var cmd = SQLHelper.GetCommand("RAM.GetAMUsersForUserSID", sqlConnectionManager.Connection))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                // A null userSID is passed as the parameter value with no DBNull conversion,
                // unlike the nullable fields in insert and update.
                cmd.Parameters.AddWithValue("@UserSID", userSID).DbType = DbType.String;
                var args = new DataPortalHookArgs(cmd, userSID);
                OnFetchPre(args);
                Fetch(cmd);
                OnFetchPost(args);
            }
            // Rules are rechecked here for the same reason as in the Guid fetch: LoadProperty does
            // not run them.
            BusinessRules.CheckRules();
        }

        #endregion

        #region Extensibility Method Definitions

        /// <summary>
        /// The language removes calls to partial methods that have no implementation, so every hook
        /// below is optional and costs nothing when unused.
        /// </summary>
        partial void OnCreate(DataPortalHookArgs args);
        partial void OnDeletePre(DataPortalHookArgs args);
        partial void OnDeletePost(DataPortalHookArgs args);
        /// <summary>
        /// OnFetchPre and OnFetchPost are shared by both fetch overloads. Hooks can tell them apart
        /// by the criteria type in the arguments, a Guid or a string.
        /// </summary>
        partial void OnFetchPre(DataPortalHookArgs args);
        partial void OnFetchPost(DataPortalHookArgs args);
        /// <summary>
        /// The only hook that runs per row, and it runs inside the private Fetch helper with the
        /// reader still open.
        /// </summary>
        partial void OnFetchRead(DataPortalHookArgs args);
        partial void OnUpdatePre(DataPortalHookArgs args);
        partial void OnUpdatePost(DataPortalHookArgs args);
        partial void OnInsertPre(DataPortalHookArgs args);
        partial void OnInsertPost(DataPortalHookArgs args);

        #endregion
    }
}
