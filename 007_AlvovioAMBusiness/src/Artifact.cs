using System;
using System.Data;
using System.Data.SqlClient;
using System.ComponentModel;
using Csla;
using Csla.Data;





namespace Alvovio.AM.Business
{
    /// <summary>
    /// Artifact (editable child object).<br/>
    /// This class is on <see cref="ArtifactList"/> collection.
    /// </summary>
    [Serializable]
    public class Artifact : BusinessBase<Artifact>
    {
        #region Static Fields
        /// <summary>
        /// Property info for  Id field
        /// </summary>
        public static readonly PropertyInfo<string> IdProperty = RegisterProperty<string>(p => p.Id, "Id");
        /// <summary>
        /// Property info for  Title field
        /// </summary>
        public static readonly PropertyInfo<String> TitleProperty = RegisterProperty<String>(p => p.Title,
            "Title");
        /// <summary>
        /// Property info for  TitleLang field
        /// </summary>
        public static readonly PropertyInfo<String> TitleLangProperty = RegisterProperty<String>(p => p.TitleLang,
            "Title Lang");
        /// <summary>
        /// Property info for  Description field
        /// </summary>
        public static readonly PropertyInfo<String> DescriptionProperty = RegisterProperty<String>(p => p.Description,
            "Description");
        /// <summary>
        /// Property info for  DescriptionLang field
        /// </summary>
        public static readonly PropertyInfo<String> DescriptionLangProperty = RegisterProperty<String>(p => p.DescriptionLang,
            "Description Lang");
        /// <summary>
        /// Property info for  Persistent field
        /// </summary>
        public static readonly PropertyInfo<bool?> PersistentProperty = RegisterProperty<bool?>(p => p.Persistent,
            "Persistent");
        /// <summary>
        /// Property info for  Revision field
        /// </summary>
        public static readonly Csla.PropertyInfo<int?> RevisionProperty = RegisterProperty<int?>(p => p.Revision,
            "Revision");
        /// <summary>
        /// Property info for  OcilId field
        /// </summary>
        public static readonly Csla.PropertyInfo<Guid> OcilIdProperty = RegisterProperty<Guid>(p => p.OcilId,
            "OcilId");
        #endregion
        #region Constructors / Factory methods
        /// <summary>
        /// Create a new object.
        /// </summary>
        internal static Artifact NewArtifact()
        {
            // Runs Child_Create through the child data portal, so the new object gets a generated
            // Id and default values and is marked as a new child.
            return DataPortal.CreateChild<Artifact>();
        }
        /// <summary>
        /// Create a new object.
        /// </summary>
        internal static Artifact GetArtifact(SafeDataReader dr)
        {
            // Builds an existing row without the data portal: mark it as a child, load it, then
            // MarkOld so that saving runs Child_Update, not Child_Insert.
            Artifact a = new Artifact();
            a.MarkAsChild();
            a.Fetch(dr);
            a.MarkOld();
            // Rules run after loading so that any broken rules in stored data show up at once;
            // LoadProperty in Fetch does not check them.
            a.BusinessRules.CheckRules();
            return a;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="Artifact"/> object.
        /// </summary>
        /// <remarks> Do not use to create a Csla object. Use factory methods instead.</remarks>
        private Artifact()
        {
            // Every instance is a child of ArtifactList and is never saved on its own.
            MarkAsChild();
        }

        #endregion
        #region Properties
        /// <summary>
        /// Gets or sets the Id.
        /// </summary>
        /// <value>The Id.</value>
        public string Id
        {
            get { return GetProperty(IdProperty); }
            set { SetProperty(IdProperty, value); }
        }
        /// <summary>
        /// Gets or sets the Title.
        /// </summary>
        /// <value>The Title.</value>
        public String Title
        {
            get { return GetProperty(TitleProperty); }
            set { SetProperty(TitleProperty, value); }
        }
        /// <summary>
        /// Gets or sets the Title Lang.
        /// </summary>
        /// <value>The Title Lang.</value>
        public String TitleLang
        {
            get { return GetProperty(TitleLangProperty); }
            set { SetProperty(TitleLangProperty, value); }
        }
        /// <summary>
        /// Gets or sets the Description.
        /// </summary>
        /// <value>The Description.</value>
        public String Description
        {
            get { return GetProperty(DescriptionProperty); }
            set { SetProperty(DescriptionProperty, value); }
        }
        /// <summary>
        /// Gets or sets the Description Lang.
        /// </summary>
        /// <value>The Description Lang.</value>
        public String DescriptionLang
        {
            get { return GetProperty(DescriptionLangProperty); }
            set { SetProperty(DescriptionLangProperty, value); }
        }
        /// <summary>
        /// Gets or sets the Persistent.
        /// </summary>
        /// <value>The Persistent.</value>
        public bool? Persistent
        {
            get { return GetProperty(PersistentProperty); }
            set { SetProperty(PersistentProperty, value); }
        }
        /// <summary>
        /// Gets or sets the Revision.
        /// </summary>
        /// <value>The Revision.</value>
        public int? Revision
        {
            get { return GetProperty(RevisionProperty); }
            set { SetProperty(RevisionProperty, value); }
        }

        /// <summary>
        /// Gets or sets the OcilId.
        /// </summary>
        /// <value>The OcilId.</value>
        public Guid OcilId
        {
            get { return GetProperty(OcilIdProperty); }
            set { SetProperty(OcilIdProperty, value); }
        }
        #endregion

        #region Data Access

        /// <summary>
        /// Loads default values for the <see cref="Artifact"/> object properties.
        /// </summary>
        [RunLocal]
        protected override void Child_Create()
        {
            // The Id has the form "ocil:<new guid>:<artifact type string>:1", so every created
            // artifact starts with a unique Id whose last part is 1.
            Id = "ocil:" + Guid.NewGuid().ToString() + ":" + OcilHelper.GetOcilTypeString(PatternType.ArtifactId) + ":1";
            // Checks the generated Id against the artifact-id pattern; the final true argument is
            // passed so the helper may report a mismatch instead of failing silently.
            OcilHelper.IsValidOcilPattern(PatternType.ArtifactId, this.Id, true);
            LoadProperty(TitleProperty, default(string));
            LoadProperty(TitleLangProperty, default(string));
            LoadProperty(DescriptionProperty, default(string));
            LoadProperty(DescriptionLangProperty, default(string));
            // A new artifact starts at revision 0, the same default that Import uses when the
            // revision attribute is missing.
            LoadProperty(RevisionProperty, Convert.ToInt32(0));
            var args = new DataPortalHookArgs();
            base.Child_Create();
        }

        /// <summary>
        /// Loads a <see cref="Artifact"/> object from the database.
        /// </summary>

        private void Fetch(SafeDataReader dr)
        {

            // Value properties
            LoadProperty(IdProperty, dr.GetString("Id"));
            LoadProperty(TitleProperty, dr.IsDBNull("Title") ? default(string) : dr.GetString("Title"));
            LoadProperty(TitleLangProperty, dr.IsDBNull("TitleLang") ? default(string) : dr.GetString("TitleLang"));
            LoadProperty(DescriptionProperty, dr.IsDBNull("Description") ? default(string) : dr.GetString("Description"));
            LoadProperty(DescriptionLangProperty, dr.IsDBNull("DescriptionLang") ? default(string) : dr.GetString("DescriptionLang"));
            // The "as" casts turn a DBNull column into null, so Persistent and Revision stay
            // nullable after loading. OcilId is not read here and stays Guid.Empty on loaded
            // objects.
            LoadProperty(PersistentProperty, dr.GetValue("Persistent") as bool?);
            LoadProperty(RevisionProperty, dr.GetValue("Revision") as int?);
            var args = new DataPortalHookArgs(dr);

        }

        /// <summary>
        /// Inserts a new <see cref="Artifact"/> object in the database.
        /// </summary>
        private void Child_Insert()
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.AddArtifact", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Id is required, so it is the only parameter that has no DBNull fallback.
                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = DbType.String;
                    // Null strings are sent as DBNull so that the procedure stores SQL NULL and
                    // not an empty string.
                    cmd.Parameters.AddWithValue("@Title", ReadProperty(TitleProperty) ?? (object)DBNull.Value).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@TitleLang", ReadProperty(TitleLangProperty) ?? (object)DBNull.Value).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Description", ReadProperty(DescriptionProperty) ?? (object)DBNull.Value).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@DescriptionLang", ReadProperty(DescriptionLangProperty) ?? (object)DBNull.Value).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Persistent", !ReadProperty(PersistentProperty).HasValue ? DBNull.Value : (object)ReadProperty(PersistentProperty).Value).DbType = DbType.Boolean;
                    cmd.Parameters.AddWithValue("@Revision", !ReadProperty(RevisionProperty).HasValue ? DBNull.Value : (object)ReadProperty(RevisionProperty).Value).DbType = DbType.Int32;
                    // Guid.Empty counts as "no OCIL"; it is sent as DBNull so that no all-zero id
                    // is stored.
                    cmd.Parameters.AddWithValue("@OcilId", (!ReadProperty(OcilIdProperty).Equals(Guid.Empty)) ? (object)ReadProperty(OcilIdProperty) : DBNull.Value).DbType = DbType.Guid;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Updates in the database all changes made to the <see cref="Artifact"/> object.
        /// </summary>
        private void Child_Update()
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.UpdateArtifact", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // The update sends no @OcilId, so an artifact's OCIL link is set only when it
                    // is inserted.
                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Title", ReadProperty(TitleProperty) ?? (object)DBNull.Value).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@TitleLang", ReadProperty(TitleLangProperty) ?? (object)DBNull.Value).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Description", ReadProperty(DescriptionProperty) ?? (object)DBNull.Value).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@DescriptionLang", ReadProperty(DescriptionLangProperty) ?? (object)DBNull.Value).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Persistent", !ReadProperty(PersistentProperty).HasValue ? DBNull.Value : (object)ReadProperty(PersistentProperty).Value).DbType = DbType.Boolean;
                    cmd.Parameters.AddWithValue("@Revision", !ReadProperty(RevisionProperty).HasValue ? DBNull.Value : (object)ReadProperty(RevisionProperty).Value).DbType = DbType.Int32;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Self deletes the <see cref="Artifact"/> object from database.
        /// </summary>
        private void Child_DeleteSelf()
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                // The delete command is built from this procedure name, and the row is identified
                // only by @Id.
                using (var cmd = SQLHelper.GetCommand("RAM.DeleteArtifact", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = DbType.String;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        #endregion
    }
}
