using System;
using Csla;
using System.Data;
using System.Data.SqlClient;
using Csla.Data;
using System.Security.Permissions;
using System.Web;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// Editable root holding the home page settings for one language code: welcome and footer text,
    /// plus the file ids for the header logo, background and favorite icon.
    /// </summary>
    [Serializable]
    public class HomePageConfig : BusinessBase<HomePageConfig>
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
        /// Maintains metadata about <see cref="LanguageCode"/> property.
        /// </summary>
        public static readonly PropertyInfo<System.String> LanguageCodeProperty = RegisterProperty<System.String>(p => p.LanguageCode, "Language Code");
        /// <summary>
        /// Gets or sets the Language Code.
        /// </summary>
        /// <value>The Language Code.</value>
        public System.String LanguageCode
        {
            get { return GetProperty(LanguageCodeProperty); }
            set { SetProperty(LanguageCodeProperty, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="WelcomeText"/> property.
        /// </summary>
        public static readonly PropertyInfo<System.String> WelcomeTextProperty = RegisterProperty<System.String>(p => p.WelcomeText, "Welcome Text");
        /// <summary>
        /// Gets or sets the Welcome Text.
        /// </summary>
        /// <value>The Welcome Text.</value>
        public System.String WelcomeText
        {
            get { return GetProperty(WelcomeTextProperty); }
            set { SetProperty(WelcomeTextProperty, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="FooterText"/> property.
        /// </summary>
        public static readonly PropertyInfo<System.String> FooterTextProperty = RegisterProperty<System.String>(p => p.FooterText, "Footer Text");
        /// <summary>
        /// Gets or sets the Footer Text.
        /// </summary>
        /// <value>The Footer Text.</value>
        public System.String FooterText
        {
            get { return GetProperty(FooterTextProperty); }
            set { SetProperty(FooterTextProperty, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="HeaderLogoImageFileId"/> property.
        /// </summary>
        public static readonly PropertyInfo<System.Guid> HeaderLogoImageFileIdProperty = RegisterProperty<System.Guid>(p => p.HeaderLogoImageFileId, "Header Logo Image File Id");
        /// <summary>
        /// Gets or sets the Header Logo Image File Id.
        /// </summary>
        /// <value>The Header Logo Image File Id.</value>
        public System.Guid HeaderLogoImageFileId
        {
            get { return GetProperty(HeaderLogoImageFileIdProperty); }
            set { SetProperty(HeaderLogoImageFileIdProperty, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="BackgroundImageFileId"/> property.
        /// </summary>
        public static readonly PropertyInfo<System.Guid> BackgroundImageFileIdProperty = RegisterProperty<System.Guid>(p => p.BackgroundImageFileId, "Background Image File Id");
        /// <summary>
        /// Gets or sets the Background Image File Id.
        /// </summary>
        /// <value>The Background Image File Id.</value>
        public System.Guid BackgroundImageFileId
        {
            get { return GetProperty(BackgroundImageFileIdProperty); }
            set { SetProperty(BackgroundImageFileIdProperty, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="FavoriteIconFileId"/> property.
        /// </summary>
        public static readonly PropertyInfo<System.Guid> FavoriteIconFileIdProperty = RegisterProperty<System.Guid>(p => p.FavoriteIconFileId, "Favorite Icon File Id");
        /// <summary>
        /// Gets or sets the Favorite Icon File Id.
        /// </summary>
        /// <value>The Favorite Icon File Id.</value>
        public System.Guid FavoriteIconFileId
        {
            get { return GetProperty(FavoriteIconFileIdProperty); }
            set { SetProperty(FavoriteIconFileIdProperty, value); }
        }
        #endregion

        #region Factory Methods

        /// <summary>
        /// Factory method for creating a new <see cref="HomePageConfig"/> object.
        /// </summary>
        /// <returns>A reference to the created <see cref="HomePageConfig"/> object.</returns>
        public static HomePageConfig NewHomePageConfig()
        {
            return DataPortal.Create<HomePageConfig>();
        }

        /// <summary>
        /// Factory method for fetching a <see cref="HomePageConfig"/> object.
        /// </summary>
        /// <param name="id">The Id.</param>
        /// <returns>A reference to the fetched business object.</returns>
        public static HomePageConfig GetHomePageConfig(System.Guid id)
        {
            return DataPortal.Fetch<HomePageConfig>(id);
        }

        /// <summary>
        /// Factory method for deleting a <see cref="HomePageConfig"/> object, based on given parameters.
        /// </summary>
        /// <param name="id">The Id of the object to delete.</param>
        public static void DeleteHomePageConfig(System.Guid id)
        {
            DataPortal.Delete<HomePageConfig>(id);
        }

        private HomePageConfig() { /* Require use of factory methods */ }
        #endregion

        #region Data Access

        /// <summary>
        /// RunLocal creates the object on the client without a server round trip. The Id is
        /// generated here, so the key is known before the insert and is passed to
        /// RAM.AddHomePageConfig.
        /// </summary>
        [RunLocal]
        protected override void DataPortal_Create()
        {
            LoadProperty(IdProperty, Guid.NewGuid());
            // LanguageCode begins as null, which the insert and update write as DBNull.
            LoadProperty(LanguageCodeProperty, null);
            var args = new DataPortalHookArgs();
            base.DataPortal_Create();
        }

        /// <summary>
        /// After the load, all rules are checked so that broken rules show up on the fetched
        /// object. When the procedure returns no row the properties keep their defaults and no
        /// error is raised.
        /// </summary>
        protected void DataPortal_Fetch(Guid id)
        {
            {
                using (SqlConnectionManager cnMgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
                {
                    using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetHomePageConfig", cnMgr.Connection))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;

                        cmd.Parameters.AddWithValue("@Id", id).DbType = DbType.Guid;
                        var args = new DataPortalHookArgs(cmd, id);
                        Fetch(cmd);
                    }
                }
            }
            // check all object rules and property rules
            BusinessRules.CheckRules();
        }

        private void Fetch(SqlCommand cmd)
        {
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                // Only the first row is read; any further rows are ignored.
                if (dr.Read())
                {
                    Fetch(dr);
                }
            }
        }

        private void Fetch(SafeDataReader dr)
        {
            LoadProperty(IdProperty, dr.GetGuid("Id"));
            // LanguageCode is the only column that allows null here. The text and file id columns
            // are read directly and are expected to hold values.
            LoadProperty(LanguageCodeProperty, !dr.IsDBNull("LanguageCode") ? dr.GetString("LanguageCode") : null);
            LoadProperty(WelcomeTextProperty, dr.GetString("WelcomeText"));
            LoadProperty(FooterTextProperty, dr.GetString("FooterText"));
            LoadProperty(HeaderLogoImageFileIdProperty, dr.GetGuid("HeaderLogoImageFileId"));
            LoadProperty(BackgroundImageFileIdProperty, dr.GetGuid("BackgroundImageFileId"));
            LoadProperty(FavoriteIconFileIdProperty, dr.GetGuid("FavoriteIconFileId"));
            var args = new DataPortalHookArgs(dr);
        }

        protected override void DataPortal_Insert()
        {
            using (var cnMgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.AddHomePageConfig", cnMgr.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = DbType.Guid;
                    // A null LanguageCode is sent as DBNull because AddWithValue cannot carry a
                    // null reference.
                    cmd.Parameters.AddWithValue("@LanguageCode", (ReadProperty(LanguageCodeProperty) != null ? (object)ReadProperty(LanguageCodeProperty) : DBNull.Value)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@WelcomeText", ReadProperty(WelcomeTextProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@FooterText", ReadProperty(FooterTextProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@HeaderLogoImageFileId", ReadProperty(HeaderLogoImageFileIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@BackgroundImageFileId", ReadProperty(BackgroundImageFileIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@FavoriteIconFileId", ReadProperty(FavoriteIconFileIdProperty)).DbType = DbType.Guid;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Sends every column, including Id, which identifies the row to update in
        /// RAM.UpdateHomePageConfig.
        /// </summary>
        protected override void DataPortal_Update()
        {
            using (var cnMgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.UpdateHomePageConfig", cnMgr.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = DbType.Guid;
                        cmd.Parameters.AddWithValue("@LanguageCode", (ReadProperty(LanguageCodeProperty) != null ? (object)ReadProperty(LanguageCodeProperty) : DBNull.Value)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@WelcomeText", ReadProperty(WelcomeTextProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@FooterText", ReadProperty(FooterTextProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@HeaderLogoImageFileId", ReadProperty(HeaderLogoImageFileIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@BackgroundImageFileId", ReadProperty(BackgroundImageFileIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@FavoriteIconFileId", ReadProperty(FavoriteIconFileIdProperty)).DbType = DbType.Guid;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Self-delete goes through the same procedure as the static DeleteHomePageConfig, keyed by
        /// the current Id.
        /// </summary>
        protected override void DataPortal_DeleteSelf()
        {
            DataPortal_Delete(Id);
        }

        protected void DataPortal_Delete(Guid id)
        {
            using (var cnMgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.DeleteHomePageConfig", cnMgr.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@Id", id).DbType = DbType.Guid;
                    var args = new DataPortalHookArgs(cmd, id);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        #endregion
        #endregion        
    }
}
