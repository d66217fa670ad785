/*
 * Holds one system target row as an editable child object. The owning list builds one per fetched
 * row through GetSystemTarget, and NewSystemTarget creates a blank one through the child data
 * portal. Values are loaded with LoadProperty so loading does not mark the object dirty, and they
 * are read back with ReadProperty when commands are built. When the owning list saves, the child
 * data portal calls Child_Insert for new objects, Child_Update for changed fetched ones and
 * Child_DeleteSelf for removed ones, and each of these runs one stored procedure.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Csla;
using Csla.Serialization;
using Csla.Data;
using System.Data.SqlClient;
using System.Data;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// Represents System Target
    /// </summary>
    [Serializable()]
    public class SystemTarget : BusinessBase<SystemTarget>
    {

        /// <summary>
        /// Each property pairs a static PropertyInfo registration with a wrapper that goes through
        /// GetProperty and SetProperty. Outside assignments therefore raise change notification,
        /// mark the object dirty and run rules, while the data access code below uses LoadProperty
        /// and ReadProperty to skip all that.
        /// </summary>
        public new static readonly PropertyInfo<Guid> IdProperty = RegisterProperty<Guid>(p => p.Id, "Id");
        /// <summary>
        /// Id of the system target
        /// </summary>
        public Guid Id
        {
            get { return GetProperty(IdProperty); }
            set { SetProperty(IdProperty, value); }
        }

        public static readonly PropertyInfo<int> RevisionProperty = RegisterProperty<int>(p => p.Revision, "Revision");
        /// <summary>
        /// revision number for the systemtarget
        /// </summary>
        public int Revision
        {
            get { return GetProperty(RevisionProperty); }
            set { SetProperty(RevisionProperty, value); }
        }

        /// <summary>
        /// Name  of the system target
        /// </summary>
        public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(p => p.Name, "Name");
        public string Name
        {
           get { return GetProperty(NameProperty); }
           set { SetProperty(NameProperty, value); }
        }

        /// <summary>
        /// Organization to which this system belongs 
        /// </summary>
        public static readonly PropertyInfo<string> OrganizationProperty = RegisterProperty<string>(p => p.Organization, "Organization");
        public string Organization
        {
            get { return GetProperty(OrganizationProperty); }
            set { SetProperty(OrganizationProperty, value); }
        }

        /// <summary>
        /// one or more ip addresses separated by comma for identification of the target machine
        /// </summary>
        public static readonly PropertyInfo<string> IpAddressListProperty = RegisterProperty<string>(p => p.IpAddressList, "Ip Address List");
        /// <summary>
        /// The value is stored and sent to the database as one string, and nothing here splits or
        /// checks the comma-separated entries.
        /// </summary>
        public string IpAddressList
        {
            get { return GetProperty(IpAddressListProperty); }
            set { SetProperty(IpAddressListProperty, value); }
        }

        /// <summary>
        /// User Definable description
        /// </summary>
        public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(p => p.Description, "Description");
        public string Description
        {
            get { return GetProperty(DescriptionProperty); }
            set { SetProperty(DescriptionProperty, value); }
        }

        /// <summary>
        /// Language column applying for the fields with null values in English
        /// </summary>
        public static readonly PropertyInfo<string> DescriptionLangProperty = RegisterProperty<string>(p => p.DescriptionLang, "Description Lang");
        public string DescriptionLang
        {
            get { return GetProperty(DescriptionLangProperty); }
            set { SetProperty(DescriptionLangProperty, value); }
        }

        #region Factory Methods
        /// <summary>
        /// CreateChild runs Child_Create below, so a new target starts with a fresh Guid and takes
        /// the insert path on the next save.
        /// </summary>
        internal static SystemTarget NewSystemTarget()
        {
            return DataPortal.CreateChild<SystemTarget>();

        }
        /// <summary>
        /// Builds a target from the reader's current row, so the caller must already have called
        /// Read. Fetch loads values without dirtying the object, MarkOld then clears the new and
        /// dirty flags so a later save takes the update path instead of insert, and CheckRules runs
        /// last because LoadProperty skips rule checks.
        /// </summary>
        internal static SystemTarget GetSystemTarget(SafeDataReader dr)
        {
            SystemTarget systemTarget = new SystemTarget();
            systemTarget.MarkAsChild();
            systemTarget.Fetch(dr);
            systemTarget.MarkOld();
            systemTarget.BusinessRules.CheckRules();
            return systemTarget;
        }
        #endregion

        #region Constructors
        private SystemTarget()
        {
            /* require use of factory methods */
            MarkAsChild();
        }
        #endregion

        #region Data Access

        /// <summary>
        /// RunLocal keeps creation on the calling side instead of going through a remote data
        /// portal, and no database is touched. Revision, Name and IpAddressList stay at their
        /// registered defaults.
        /// </summary>
        [RunLocal]
        protected override void Child_Create()
        {
            LoadProperty(IdProperty, Guid.NewGuid());
            LoadProperty(OrganizationProperty, null);
            LoadProperty(DescriptionProperty, null);
            LoadProperty(DescriptionLangProperty, null);
            DataPortalHookArgs args = new DataPortalHookArgs();
            // The base call completes creation, which in CSLA includes running the business rules
            // on the new values.
            base.Child_Create();
        }

        /// <summary>
        /// SafeDataReader returns empty values instead of nulls. The IsDBNull checks are what keep
        /// Organization, Description and DescriptionLang null when their column is NULL.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            LoadProperty(IdProperty, dr.GetGuid("Id"));
            LoadProperty(RevisionProperty, dr.GetInt32("Revision"));
            LoadProperty(NameProperty, dr.GetString("Name"));
            LoadProperty(OrganizationProperty, !dr.IsDBNull("Organization") ? dr.GetString("Organization") : null);
            LoadProperty(IpAddressListProperty, dr.GetString("IpAddressList"));
            LoadProperty(DescriptionProperty, !dr.IsDBNull("Description") ? dr.GetString("Description") : null);
            LoadProperty(DescriptionLangProperty, !dr.IsDBNull("DescriptionLang") ? dr.GetString("DescriptionLang") : null);
            var args = new DataPortalHookArgs(dr);
        }

        private void Child_Insert()
        {
            // SqlConnectionManager shares one open connection per connection string.
            // SystemTargetList.DataPortal_Update opens one before saving its children, so each
            // child's manager here reuses that connection.
            using (SqlConnectionManager mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.AddSystemTarget", mgr.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@Revision", ReadProperty(RevisionProperty)).DbType = DbType.Int32;
                    cmd.Parameters.AddWithValue("@Name", ReadProperty(NameProperty)).DbType = DbType.String;
                    // ADO.NET treats a parameter whose value is null as not supplied, so null
                    // strings are turned into DBNull.Value to send SQL NULL instead.
                    cmd.Parameters.AddWithValue("@Organization", ReadProperty(OrganizationProperty) != null ? ReadProperty(OrganizationProperty) : (object)DBNull.Value).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@IpAddressList", ReadProperty(IpAddressListProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Description", ReadProperty(DescriptionProperty) != null ? ReadProperty(DescriptionProperty) : (object)DBNull.Value).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@DescriptionLang", ReadProperty(DescriptionLangProperty) != null ? ReadProperty(DescriptionLangProperty) :( object) DBNull.Value).DbType = DbType.String;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd); 
                    cmd.ExecuteNonQuery();
                }	
            }	
        }

        /// <summary>
        /// Sends the same seven values as Child_Insert to the update procedure. Revision is passed
        /// exactly as currently held, and nothing here changes it.
        /// </summary>
        private void Child_Update()
        {
            using (SqlConnectionManager mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.UpdateSystemTarget", mgr.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@Revision", ReadProperty(RevisionProperty)).DbType = DbType.Int32;
                    cmd.Parameters.AddWithValue("@Name", ReadProperty(NameProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Organization", ReadProperty(OrganizationProperty) != null ? ReadProperty(OrganizationProperty) : (object)DBNull.Value).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@IpAddressList", ReadProperty(IpAddressListProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Description", ReadProperty(DescriptionProperty) != null ? ReadProperty(DescriptionProperty) : (object)DBNull.Value).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@DescriptionLang", ReadProperty(DescriptionLangProperty) != null ? ReadProperty(DescriptionLangProperty) : (object)DBNull.Value).DbType = DbType.String;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Runs when the object has been removed from its list and the list is saved.
        /// </summary>
        private void Child_DeleteSelf()
        {
            using (SqlConnectionManager mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.DeleteSystemTarget", mgr.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // An Id of Guid.Empty is sent as SQL NULL instead of as a Guid value.
                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty).Equals(Guid.Empty) ? (object)DBNull.Value : ReadProperty(IdProperty)).DbType = DbType.Guid;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }
        #endregion
    }
}
