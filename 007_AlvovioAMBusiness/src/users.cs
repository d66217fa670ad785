/*
 * A CSLA business object for one row of a user or group table, with fields for identity, contact
 * details, Hash, Salt, level, audit stamps and Enabled. The static factories hand each request to
 * the CSLA data portal, which calls the DataPortal_ method whose parameter type matches the
 * criteria passed. Every fetch path runs a stored procedure and reads the first row through
 * Fetch(SqlCommand) into Fetch(SafeDataReader). Insert and update send the same parameter set.
 * Delete calls ValidateHelper.AuthorizeAdminOrPowerUsers before it touches the database, whether
 * it is reached through Deleteusers or through a saved object marked for deletion.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Csla;
using Csla.Data;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// Serializable so the data portal can copy the object, and the criteria object below, across
    /// to the server and back.
    /// </summary>
    [Serializable()]
    public class users : BusinessBase<users>
    {
        #region Business Methods
        /// <summary>
        /// Each pair below registers a CSLA managed field and wraps it in a public property.
        /// Setting through SetProperty goes through CSLA, which marks the object dirty and runs the
        /// rules for that property. The data access methods use LoadProperty and ReadProperty
        /// instead, which skip that.
        /// </summary>
        public static readonly PropertyInfo<Boolean> IsGroupProperty = RegisterProperty<Boolean>(p => p.IsGroup, "Is Group");
        public Boolean IsGroup
        {
            get { return GetProperty<Boolean>(IsGroupProperty); }
            set { SetProperty<Boolean>(IsGroupProperty, value); }
        }
        public static readonly PropertyInfo<Guid> UserGUIDProperty = RegisterProperty<Guid>(p => p.UserGUID, "User GUID");
        public Guid UserGUID
        {
            get { return GetProperty<Guid>(UserGUIDProperty); }
            set { SetProperty<Guid>(UserGUIDProperty, value); }
        }
        public static readonly PropertyInfo<string> UserIDProperty = RegisterProperty<string>(p => p.UserID, "User ID");
        public string UserID
        {
            get { return GetProperty<string>(UserIDProperty); }
            set { SetProperty<string>(UserIDProperty, value); }
        }
        public static readonly PropertyInfo<string> UserSIDProperty = RegisterProperty<string>(p => p.UserSID, "User SID");
        public string UserSID
        {
            get { return GetProperty<string>(UserSIDProperty); }
            set { SetProperty<string>(UserSIDProperty, value); }
        }
        public static readonly PropertyInfo<string> UserNameProperty = RegisterProperty<string>(p => p.UserName, "User Name");
        public string UserName
        {
            get { return GetProperty<string>(UserNameProperty); }
            set { SetProperty<string>(UserNameProperty, value); }
        }
        public static readonly PropertyInfo<string> EmailAddressProperty = RegisterProperty<string>(p => p.EmailAddress, "Email Address");
        public string EmailAddress
        {
            get { return GetProperty<string>(EmailAddressProperty); }
            set { SetProperty<string>(EmailAddressProperty, value); }
        }
        public static readonly PropertyInfo<string> HashProperty = RegisterProperty<string>(p => p.Hash, "Hash");
        public string Hash
        {
            get { return GetProperty<string>(HashProperty); }
            set { SetProperty<string>(HashProperty, value); }
        }
        public static readonly PropertyInfo<string> SaltProperty = RegisterProperty<string>(p => p.Salt, "Salt");
        public string Salt
        {
            get { return GetProperty<string>(SaltProperty); }
            set { SetProperty<string>(SaltProperty, value); }
        }
        public static readonly PropertyInfo<Int32> UserLevelProperty = RegisterProperty<Int32>(p => p.UserLevel, "User Level");
        public Int32 UserLevel
        {
            get { return GetProperty<Int32>(UserLevelProperty); }
            set { SetProperty<Int32>(UserLevelProperty, value); }
        }
        public static readonly PropertyInfo<string> CommentsProperty = RegisterProperty<string>(p => p.Comments, "Comments");
        public string Comments
        {
            get { return GetProperty<string>(CommentsProperty); }
            set { SetProperty<string>(CommentsProperty, value); }
        }
        /// <summary>
        /// The value is stored as a SmartDate but exposed as a string. GetPropertyConvert and
        /// SetPropertyConvert convert it each way, so an empty SmartDate reads as an empty string,
        /// and an empty string sets an empty date.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> CreatedDateProperty = RegisterProperty<SmartDate>(p => p.CreatedDate, "Created Date");
        public string CreatedDate
        {
            get { return GetPropertyConvert<SmartDate, String>(CreatedDateProperty); }
            set { SetPropertyConvert<SmartDate, String>(CreatedDateProperty, value); }
        }
        /// <summary>
        /// Same string-over-SmartDate conversion as CreatedDate; an empty value reaches the
        /// database as NULL through SmartDate.DBValue on insert and update.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> ModifiedDateProperty = RegisterProperty<SmartDate>(p => p.ModifiedDate, "Modified Date");
        public string ModifiedDate
        {
            get { return GetPropertyConvert<SmartDate, String>(ModifiedDateProperty); }
            set { SetPropertyConvert<SmartDate, String>(ModifiedDateProperty, value); }
        }
        public static readonly PropertyInfo<string> CreatedByProperty = RegisterProperty<string>(p => p.CreatedBy, "Created By");
        public string CreatedBy
        {
            get { return GetProperty<string>(CreatedByProperty); }
            set { SetProperty<string>(CreatedByProperty, value); }
        }
        public static readonly PropertyInfo<string> ModifiedByProperty = RegisterProperty<string>(p => p.ModifiedBy, "Modified By");
        public string ModifiedBy
        {
            get { return GetProperty<string>(ModifiedByProperty); }
            set { SetProperty<string>(ModifiedByProperty, value); }
        }
        public static readonly PropertyInfo<Boolean> EnabledProperty = RegisterProperty<Boolean>(p => p.Enabled, "Enabled");
        public Boolean Enabled
        {
            get { return GetProperty<Boolean>(EnabledProperty); }
            set { SetProperty<Boolean>(EnabledProperty, value); }
        }
        public static readonly PropertyInfo<string> DNProperty = RegisterProperty<string>(p => p.DN, "DN");
        public string DN
        {
            get { return GetProperty<string>(DNProperty); }
            set { SetProperty<string>(DNProperty, value); }
        }
        public static readonly PropertyInfo<string> DisplayNameProperty = RegisterProperty<string>(p => p.DisplayName, "Display Name");
        public string DisplayName
        {
            get { return GetProperty<string>(DisplayNameProperty); }
            set { SetProperty<string>(DisplayNameProperty, value); }
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Goes through the data portal to DataPortal_Create, which runs locally because of its
        /// RunLocal attribute.
        /// </summary>
        public static users Newusers()
        {
            return DataPortal.Create<users>();
        }

        /// <summary>
        /// Passing a Guid makes the data portal choose DataPortal_Fetch(Guid), which runs the
        /// RAM.Getusers procedure.
        /// </summary>
        public static users Getusers(Guid userGUID)
        {
            return DataPortal.Fetch<users>(userGUID);
        }
        /// <summary>
        /// Builds a child object from a reader that the caller has already positioned on a row,
        /// without a data portal call. MarkAsChild makes the object save through its parent rather
        /// than on its own. MarkOld runs after the load, so the object counts as existing and
        /// unchanged. CheckRules runs last, so the broken-rule state reflects the loaded values.
        /// </summary>
        internal static users Getusers(SafeDataReader dr)
        {
            users obj = new users();
            obj.MarkAsChild();
            obj.Fetch(dr);
            obj.MarkOld();
            obj.BusinessRules.CheckRules();
            return obj;
        }

        /// <summary>
        /// Deletes by key without loading the object first; the data portal routes this to
        /// DataPortal_Delete(Guid), including its authorization check.
        /// </summary>
        public static void Deleteusers(Guid userGUID)
        {
            DataPortal.Delete<users>(userGUID);
        }

        #endregion

        #region Constructor
        /// <summary>
        /// A string argument selects DataPortal_Fetch(String), so a lookup by UserSID cannot be
        /// confused with the Guid overload.
        /// </summary>
        public static users Getusers(String userSID)
        {
            return DataPortal.Fetch<users>(userSID);
        }
        /// <summary>
        /// A separate criteria type lets the data portal route an invitation lookup to its own
        /// fetch method, even though the key is a Guid like UserGUID.
        /// </summary>
        [Serializable]
        public class UserForInvitationIdCriteria
        {
            public Guid InvitationId { get { return _invitationId; } }
            private Guid _invitationId;

            public UserForInvitationIdCriteria(Guid invitationId)
            {
                _invitationId = invitationId;
            }
        }

        /// <summary>
        /// Resolves to DataPortal_Fetch(UserForInvitationIdCriteria), which runs
        /// RAM.GetUsersForInvitationId.
        /// </summary>
        public static users Getusers(UserForInvitationIdCriteria criteria)
        {
            return DataPortal.Fetch<users>(criteria);
        }
        /// <summary>
        /// Callers have to use the factories, while the data portal and Getusers(SafeDataReader)
        /// can still construct instances.
        /// </summary>
        private users() { /* Prevent direct creation */ }

        #endregion

        #region Data Access

        [RunLocal]
        protected override void DataPortal_Create()
        {
            LoadProperty<Guid>(UserGUIDProperty, Guid.NewGuid());
            LoadProperty<string>(HashProperty, null);
            LoadProperty<string>(SaltProperty, null);
            LoadProperty<string>(CommentsProperty, null);
            LoadProperty<string>(DNProperty, null);
            LoadProperty<string>(UserIDProperty, string.Empty);
            DataPortalHookArgs args = new DataPortalHookArgs();
            base.DataPortal_Create();
        }
        /// <summary>
        /// Loads one user by key. If RAM.Getusers returns no row, nothing is loaded, no error is
        /// raised, and the object keeps its default values. Rules are checked after the connection
        /// closes, so broken rules reflect whatever was loaded.
        /// </summary>
        protected void DataPortal_Fetch(Guid userGUID)
        {
            using (SqlConnectionManager cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.Getusers", cm.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserGUID", userGUID).DbType = DbType.Guid;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd, userGUID);
                    Fetch(cmd);
                }
            }
            BusinessRules.CheckRules();
        }

        protected void DataPortal_Fetch(String userSID)
        {
            using (SqlConnectionManager cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetUsersOnSID", cm.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add(new SqlParameter("@UserSID", userSID));
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    Fetch(cmd);
                }
            }
            BusinessRules.CheckRules();
        }
        /// <summary>
        /// Same pattern as the other fetches, keyed on the invitation id carried in the criteria
        /// object.
        /// </summary>
        protected void DataPortal_Fetch(UserForInvitationIdCriteria criteria)
        {
            using (SqlConnectionManager cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetUsersForInvitationId", cm.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@InvitationId", criteria.InvitationId).DbType = DbType.Guid;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    Fetch(cmd);
                }
            }
            BusinessRules.CheckRules();
        }
        /// <summary>
        /// Only the first row is read; extra rows are ignored. With no rows, Fetch(SafeDataReader)
        /// is never called.
        /// </summary>
        private void Fetch(SqlCommand cmd)
        {
            using (SafeDataReader dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                if (dr.Read())
                {
                    Fetch(dr);
                }
            }
        }

        /// <summary>
        /// Column names must match the procedures' result sets exactly. SafeDataReader turns a NULL
        /// into an empty string in GetString, so the columns read that way can never come back
        /// null. The IsDBNull checks on Hash, Salt, Comments, DN and DisplayName keep NULL as null,
        /// and insert and update send null back as NULL. For example, a NULL Salt loads as null and
        /// is written back as DBNull.Value.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            LoadProperty<Boolean>(IsGroupProperty, dr.GetBoolean("IsGroup"));
            LoadProperty<Guid>(UserGUIDProperty, dr.GetGuid("UserGUID"));
            LoadProperty<string>(UserIDProperty, dr.GetString("UserID"));
            LoadProperty<string>(UserSIDProperty, dr.GetString("UserSID"));
            LoadProperty<string>(UserNameProperty, dr.GetString("UserName"));
            LoadProperty<string>(EmailAddressProperty, dr.GetString("EmailAddress"));
            LoadProperty<string>(HashProperty, dr.IsDBNull("Hash") ? null : dr.GetString("Hash"));
            LoadProperty<string>(SaltProperty, dr.IsDBNull("Salt") ? null : dr.GetString("Salt"));
            LoadProperty<Int32>(UserLevelProperty, dr.GetInt32("UserLevel"));
            LoadProperty<string>(CommentsProperty, dr.IsDBNull("Comments") ? null : dr.GetString("Comments"));
            // With true, a NULL date becomes an empty SmartDate that sorts as the minimum date.
            LoadProperty<SmartDate>(CreatedDateProperty, dr.GetSmartDate("CreatedDate", true));
            LoadProperty<SmartDate>(ModifiedDateProperty, dr.GetSmartDate("ModifiedDate", true));
            LoadProperty<string>(CreatedByProperty, dr.GetString("CreatedBy"));
            LoadProperty<string>(ModifiedByProperty, dr.GetString("ModifiedBy"));
            LoadProperty<Boolean>(EnabledProperty, dr.GetBoolean("Enabled"));
            LoadProperty<string>(DNProperty, dr.IsDBNull("DN") ? null : dr.GetString("DN"));
            LoadProperty<string>(DisplayNameProperty, dr.IsDBNull("DisplayName") ? null : dr.GetString("DisplayName"));
            DataPortalHookArgs args = new DataPortalHookArgs(dr);
        }

        /// <summary>
        /// Called by the data portal when a new object is saved. Each field is read with
        /// ReadProperty, skipping authorization checks. Nullable text fields map null to
        /// DBNull.Value because ADO.NET treats a null parameter value as not supplied. The (object)
        /// cast gives both branches of the conditional a common type.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            using (SqlConnectionManager cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.Addusers", cm.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@IsGroup", this.ReadProperty<Boolean>(IsGroupProperty)).DbType = DbType.Boolean;
                    cmd.Parameters.AddWithValue("@UserGUID", this.ReadProperty<Guid>(UserGUIDProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@UserID", this.ReadProperty<string>(UserIDProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@UserSID", this.ReadProperty<string>(UserSIDProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@UserName", this.ReadProperty<string>(UserNameProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@EmailAddress", this.ReadProperty<string>(EmailAddressProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Hash", this.ReadProperty<string>(HashProperty) == null ? DBNull.Value : (object)this.ReadProperty<string>(HashProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Salt", this.ReadProperty<string>(SaltProperty) == null ? DBNull.Value : (object)this.ReadProperty<string>(SaltProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@UserLevel", this.ReadProperty<Int32>(UserLevelProperty)).DbType = DbType.Int32;
                    cmd.Parameters.AddWithValue("@Comments", this.ReadProperty<string>(CommentsProperty) == null ? DBNull.Value : (object)this.ReadProperty<string>(CommentsProperty)).DbType = DbType.String;
                    // DBValue yields DBNull.Value for an empty SmartDate and the DateTime
                    // otherwise.
                    cmd.Parameters.AddWithValue("@CreatedDate", this.ReadProperty<SmartDate>(CreatedDateProperty).DBValue).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@ModifiedDate", this.ReadProperty<SmartDate>(ModifiedDateProperty).DBValue).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@CreatedBy", this.ReadProperty<string>(CreatedByProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@ModifiedBy", this.ReadProperty<string>(ModifiedByProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Enabled", this.ReadProperty<Boolean>(EnabledProperty)).DbType = DbType.Boolean;
                    cmd.Parameters.AddWithValue("@DN", this.ReadProperty<string>(DNProperty) == null ? DBNull.Value : (object)this.ReadProperty<string>(DNProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@DisplayName", this.ReadProperty<string>(DisplayNameProperty) == null ? DBNull.Value : (object)this.ReadProperty<string>(DisplayNameProperty)).DbType = DbType.String;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Called by the data portal when an existing dirty object is saved. Its parameter list
        /// matches DataPortal_Insert one for one. Adding or renaming a column means editing both
        /// methods and Fetch(SafeDataReader).
        /// </summary>
        protected override void DataPortal_Update()
        {
            using (SqlConnectionManager cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.Updateusers", cm.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@IsGroup", this.ReadProperty<Boolean>(IsGroupProperty)).DbType = DbType.Boolean;
                    cmd.Parameters.AddWithValue("@UserGUID", this.ReadProperty<Guid>(UserGUIDProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@UserID", this.ReadProperty<string>(UserIDProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@UserSID", this.ReadProperty<string>(UserSIDProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@UserName", this.ReadProperty<string>(UserNameProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@EmailAddress", this.ReadProperty<string>(EmailAddressProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Hash", this.ReadProperty<string>(HashProperty) == null ? DBNull.Value : (object)this.ReadProperty<string>(HashProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Salt", this.ReadProperty<string>(SaltProperty) == null ? DBNull.Value : (object)this.ReadProperty<string>(SaltProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@UserLevel", this.ReadProperty<Int32>(UserLevelProperty)).DbType = DbType.Int32;
                    cmd.Parameters.AddWithValue("@Comments", this.ReadProperty<string>(CommentsProperty) == null ? DBNull.Value : (object)this.ReadProperty<string>(CommentsProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@CreatedDate", this.ReadProperty<SmartDate>(CreatedDateProperty).DBValue).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@ModifiedDate", this.ReadProperty<SmartDate>(ModifiedDateProperty).DBValue).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@CreatedBy", this.ReadProperty<string>(CreatedByProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@ModifiedBy", this.ReadProperty<string>(ModifiedByProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Enabled", this.ReadProperty<Boolean>(EnabledProperty)).DbType = DbType.Boolean;
                    cmd.Parameters.AddWithValue("@DN", this.ReadProperty<string>(DNProperty) == null ? DBNull.Value : (object)this.ReadProperty<string>(DNProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@DisplayName", this.ReadProperty<string>(DisplayNameProperty) == null ? DBNull.Value : (object)this.ReadProperty<string>(DisplayNameProperty)).DbType = DbType.String;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Runs when an object marked deleted is saved. It forwards its own UserGUID, so it shares
        /// the same authorization check and procedure as Deleteusers.
        /// </summary>
        protected override void DataPortal_DeleteSelf()
        {
            DataPortal_Delete(UserGUID);
        }


        protected void DataPortal_Delete(Guid userGUID)
        {
            // Runs before any connection is opened, so the delete never starts unless this call
            // completes.
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (SqlConnectionManager cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.Deleteusers", cm.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Only the key is sent; the stored procedure decides what gets removed.
                    cmd.Parameters.AddWithValue("@UserGUID", userGUID).DbType = DbType.Guid;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd, userGUID);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        #endregion
    }
}
