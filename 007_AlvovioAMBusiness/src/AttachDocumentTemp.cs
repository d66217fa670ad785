/*
 * Tracks a temporary document attachment record: its internal artifact name, display name, user
 * SID and created date. New records come from the data portal create step. Saving uses the insert
 * or the update stored procedure depending on whether the record is new, and a record can be
 * reloaded by its internal name. Two static methods check a user's rights to an attachment by
 * calling a stored procedure and reading its integer return value, without building an object.
 * Database errors in those checks are logged and rethrown to the caller.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using System.Data.Common;
using Csla;
using Csla.Data;

namespace Alvovio.AM.Business
{
    [Serializable]
    public class AttachDocumentTemp : BusinessBase<AttachDocumentTemp>
    {
        #region Properties
        /// <summary>
        /// Used as the lookup key when fetching, and sent on both insert and update.
        /// </summary>
        public static readonly PropertyInfo<string> ArtifactInternalNameProperty =
            RegisterProperty<string>(p => p.ArtifactInternalName, "Artifact Internal Name");

        public string ArtifactInternalName
        {
            get { return GetProperty(ArtifactInternalNameProperty); }
            set { SetProperty(ArtifactInternalNameProperty, value); }
        }

        public static readonly PropertyInfo<string> ArtifactDisplayNameProperty =
            RegisterProperty<string>(p => p.ArtifactDisplayName, "Artifact Display Name");

        public string ArtifactDisplayName
        {
            get { return GetProperty(ArtifactDisplayNameProperty); }
            set { SetProperty(ArtifactDisplayNameProperty, value); }
        }

        /// <summary>
        /// Held as a string and sent as a string parameter.
        /// </summary>
        public static readonly PropertyInfo<string> UserSIDProperty =
            RegisterProperty<string>(p => p.UserSID, "User SID");
        public string UserSID
        {
            get { return GetProperty(UserSIDProperty); }
            set { SetProperty(UserSIDProperty, value); }
        }
        public static readonly PropertyInfo<DateTime> CreatedDateProperty =
            RegisterProperty<DateTime>(p => p.CreatedDate, "Created Date");
        public DateTime CreatedDate
        {
            get { return GetProperty(CreatedDateProperty); }
            set { SetProperty(CreatedDateProperty, value); }
        }
        #endregion

        #region Factory Methods

        /// <summary>
        /// The only way to get a new record, since the constructor is private; it runs
        /// DataPortal_Create below.
        /// </summary>
        public static AttachDocumentTemp NewAttachDocumentTemp()
        {
            return DataPortal.Create<AttachDocumentTemp>();
        }
        // limit the scope of the constructor so that the object can only be created
        // by the factory methods
        private AttachDocumentTemp()
        { /* Prevent direct creation */ }
        #endregion

        #region Data Access
        /// <summary>
        /// Both names must be present in the row; SafeDataReader turns a database null into a
        /// default value instead of failing. If reading UserSID or CreatedDate throws, for example
        /// because the result set lacks that column, the exception is ignored. The names stay
        /// loaded, and any field not yet read keeps its earlier value.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            // load the properties
            LoadProperty(ArtifactInternalNameProperty, dr.GetString("ArtifactInternalName"));
            LoadProperty(ArtifactDisplayNameProperty, dr.GetString("ArtifactDisplayName"));
            try
            {
                LoadProperty(UserSIDProperty, dr.GetString("UserSID"));
                LoadProperty(CreatedDateProperty, dr.GetDateTime("CreatedDate"));
            }
            catch (Exception)
            {}
            DataPortalHookArgs args = new DataPortalHookArgs(dr);
        }

        /// <summary>
        /// RunLocal keeps creation in the calling process. LoadProperty sets values without marking
        /// the object dirty or running rules one at a time, and base.DataPortal_Create runs last to
        /// finish CSLA's create step.
        /// </summary>
        [Csla.RunLocalAttribute]
        protected override void DataPortal_Create()
        {
            // Manually load the core properties on the object
            LoadProperty(ArtifactInternalNameProperty, null);
            LoadProperty(ArtifactDisplayNameProperty, null);
            LoadProperty(UserSIDProperty, null);
            LoadProperty(CreatedDateProperty, new Nullable<DateTime> ());
            DataPortalHookArgs args = new DataPortalHookArgs();
            base.DataPortal_Create();
        }

        /// <summary>
        /// Called by Save when the object is new; it sends all four values, with CreatedDate typed
        /// as DateTime.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            using (SqlConnectionManager mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.AddAttachDocumentTemp", mgr.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@ArtifactInternalName", ReadProperty(ArtifactInternalNameProperty)).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@ArtifactDisplayName", ReadProperty(ArtifactDisplayNameProperty)).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@UserSID", ReadProperty(UserSIDProperty)).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@CreatedDate", ReadProperty(CreatedDateProperty)).DbType = System.Data.DbType.DateTime;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Called by Save for an existing object; it sends the same four values as the insert.
        /// </summary>
        protected override void DataPortal_Update()
        {
            using (SqlConnectionManager mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.UpdateAttachDocumentTemp", mgr.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@ArtifactInternalName", ReadProperty(ArtifactInternalNameProperty)).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@ArtifactDisplayName", ReadProperty(ArtifactDisplayNameProperty)).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@UserSID", ReadProperty(UserSIDProperty)).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@CreatedDate", ReadProperty(CreatedDateProperty)).DbType = System.Data.DbType.DateTime;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

      

        #region factory method to get results

        /// <summary>
        /// Returns the full AttachDocumentTemp record for the internal name; the portal routes the
        /// string argument to DataPortal_Fetch(string).
        /// </summary>
        public static AttachDocumentTemp GetFileNameForArtifactInternalName(string artifactInternalName)
        {
            return DataPortal.Fetch<AttachDocumentTemp>(artifactInternalName);
        }
       
        #endregion

        #region Data Access      

        /// <summary>
        /// Looks the record up by its internal name. Rules are checked after the connection has
        /// been released, so they see the loaded values.
        /// </summary>
        protected void DataPortal_Fetch(string artifactInternalName)
        {
            using (SqlConnectionManager mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetAttachDocumentTempForArtifactInternalName", mgr.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@ArtifactInternalName", artifactInternalName).DbType = System.Data.DbType.String;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd, artifactInternalName);
                    Fetch(cmd);
                }
            }
            BusinessRules.CheckRules();
        }

        /// <summary>
        /// Reads only the first row; if there is none, no property is loaded and the object keeps
        /// the values it already had.
        /// </summary>
        private void Fetch(SqlCommand cmd)
        {
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                if (dr.Read())
                {
                    Fetch(dr);
                }
            }
        }

        #endregion

        /// <summary>
        /// Returns true for any non-zero return value from the procedure and false for 0; for
        /// example, a return of 1 gives true. The ReturnValue parameter is needed because the
        /// answer is the procedure's return code, not a result set. Passing false to GetManager
        /// means its first argument is a connection string rather than a configured name.
        /// </summary>
        public static bool ValidateAttachmentUser(string userSID, string artifactInternalName,bool isAdmin)
        {
            try
            {

                using (ConnectionManager<SqlConnection> mgr = ConnectionManager<SqlConnection>.GetManager(SQLHelper.GetConnectionString(), false))
                {
                    
                    using (var cmd = SQLHelper.GetCommand("RAM.ValidateAttachmentUser", mgr.Connection))
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        cmd.Parameters.Add(new SqlParameter("@userSID", userSID));
                        cmd.Parameters.Add(new SqlParameter("@artifactInternalName", artifactInternalName));
                        cmd.Parameters.Add(new SqlParameter("@isAdmin", isAdmin));
                        SqlParameter parainfo = new SqlParameter("@Return_Value", System.Data.DbType.Int32);
                        parainfo.Direction = System.Data.ParameterDirection.ReturnValue;
                        cmd.Parameters.Add(parainfo);
                        cmd.ExecuteNonQuery();
                        // Parses the text form of the returned value into an int; any failure here
                        // is caught below, logged and rethrown.
                        int returnValue = int.Parse(cmd.Parameters["@Return_Value"].Value.ToString());
                        return returnValue == 0 ? false : true;
                    }
                }
                 
            }
            catch (Exception ex)
            {
                Alvovio.AM.Business.Logger.Instance.Error(ex, "Error while validating attachemnt for user.");
                throw;
            }
                       
        }

        /// <summary>
        /// Follows the same pattern as ValidateAttachmentUser against the owner-check procedure: a
        /// non-zero return gives true, 0 gives false, and exceptions are logged and rethrown
        /// unchanged.
        /// </summary>
        public static bool ValidateAttachmentOwner(string userSID, string artifactInternalName,bool isAdmin)
        {
            try
            {
                using (ConnectionManager<SqlConnection> mgr = ConnectionManager<SqlConnection>.GetManager(SQLHelper.GetConnectionString(), false))
                {

                    using (var cmd = SQLHelper.GetCommand("RAM.ValidateAttachmentOwner", mgr.Connection))
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        cmd.Parameters.Add(new SqlParameter("@userSID", userSID));
                        cmd.Parameters.Add(new SqlParameter("@artifactInternalName", artifactInternalName));
                        cmd.Parameters.Add(new SqlParameter("@isAdmin", isAdmin));
                        SqlParameter parainfo = new SqlParameter("@Return_Value", System.Data.DbType.Int32);
                        parainfo.Direction = System.Data.ParameterDirection.ReturnValue;
                        cmd.Parameters.Add(parainfo);
                        cmd.ExecuteNonQuery();
                        int returnValue = int.Parse(cmd.Parameters["@Return_Value"].Value.ToString());
                        return returnValue == 0 ? false : true;
                    }
                }

            }
            catch(Exception ex)
            {
                Alvovio.AM.Business.Logger.Instance.Error(ex, "Error while validating attachemnt for user.");
                throw;
            }
        }
        #endregion
    }
}
