/*
 * Loads and saves configuration name/value records, and loads read-only counts of delegated
 * assessments per status, using CSLA business objects over SQL Server stored procedures.
 * ConfigurationList is the root object: its fetch reads every row of RAM.GetConfigurationList into
 * Configuration children. Its save opens the "RAMDBConnection" manager, and CSLA then sends each
 * new, changed or removed child to Child_Insert, Child_Update or Child_DeleteSelf. Because the
 * children ask for a manager by the same name, they reuse that open connection.
 * DelegatedAssessmentSummaryList is fetched for one user SID after the current user is checked,
 * and it is locked read-only once filled.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Csla;
using Csla.Data;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// Summary description for Configuration.
    /// </summary>
    [Serializable]
    public class Configuration : BusinessBase<Configuration>
    {
        #region Business Methods

        /// <summary>
        /// Key of a configuration record. Remove, Contains and ContainsDeleted match on it, and it
        /// is the only parameter sent to RAM.DeleteConfiguration.
        /// </summary>
        public static readonly PropertyInfo<Guid> ConfigGUIDProperty = RegisterProperty<Guid>(p => p.ConfigGUID, "Config GUID");

        public Guid ConfigGUID
        {
            get { return GetProperty(ConfigGUIDProperty); }
            // The setter is public, so assigning a new GUID changes which row insert, update and
            // delete address and how the list lookups match.
            set { SetProperty(ConfigGUIDProperty, value); }
        }

        public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(p => p.Name, "Name");

        public string Name
        {
            get { return GetProperty(NameProperty); }
            set { SetProperty(NameProperty, value); }
        }

        /// <summary>
        /// Always held as text whatever DataType says. GetConfigurationValue returns it
        /// unconverted.
        /// </summary>
        public static readonly PropertyInfo<string> ValueProperty = RegisterProperty<string>(p => p.Value, "Value");

        public string Value
        {
            get { return GetProperty(ValueProperty); }
            set { SetProperty(ValueProperty, value); }
        }

        public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(p => p.Description, "Description");

        public string Description
        {
            get { return GetProperty(DescriptionProperty); }
            set { SetProperty(DescriptionProperty, value); }
        }

        public static readonly PropertyInfo<string> DataTypeProperty = RegisterProperty<string>(p => p.DataType, "Data Type");

        public string DataType
        {
            get { return GetProperty(DataTypeProperty); }
            set { SetProperty(DataTypeProperty, value); }
        }

        public static readonly PropertyInfo<string> ModifiedByProperty = RegisterProperty<string>(p => p.ModifiedBy, "Modified By");

        public string ModifiedBy
        {
            get { return GetProperty(ModifiedByProperty); }
            set { SetProperty(ModifiedByProperty, value); }
        }

        /// <summary>
        /// The backing value is a SmartDate, but the public property below exposes it as a string.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> ModifiedDateProperty = RegisterProperty<SmartDate>(p => p.ModifiedDate, "Modified Date");

        public string ModifiedDate
        {
            // Callers read and assign text. The conversion to and from SmartDate happens on every
            // get and set.
            get { return GetPropertyConvert<SmartDate, string>(ModifiedDateProperty); }
            set { SetPropertyConvert<SmartDate, string>(ModifiedDateProperty, value); }
        }

        #endregion

        #region Factory Methods

        internal static Configuration NewConfiguration()
        {
            // Runs Child_Create through the data portal. Because Child_Create is marked RunLocal,
            // it never crosses to a remote server.
            return DataPortal.CreateChild<Configuration>();
        }

        /// <summary>
        /// Called once per reader row by ConfigurationList.Fetch. LoadProperty skips rules and
        /// dirty tracking, so the order matters. MarkOld makes a later save call Child_Update
        /// instead of Child_Insert. CheckRules then validates the loaded values, because loading
        /// did not run the rules.
        /// </summary>
        internal static Configuration GetConfiguration(SafeDataReader dr)
        {
            Configuration objConfiguration = new Configuration();
            objConfiguration.MarkAsChild();
            objConfiguration.Fetch(dr);
            objConfiguration.MarkOld();
            objConfiguration.BusinessRules.CheckRules();
            return objConfiguration;
        }

        /// <summary>
        /// Private, so instances come only from the two factories. Marking the object as a child
        /// means it is saved only through its parent list, never on its own.
        /// </summary>
        private Configuration()
        {
            MarkAsChild();
        }

        #endregion

        #region Data Access Operations

        #region Create
        /// <summary>
        /// Initialize new Configuration
        /// </summary>
        [RunLocal]
        protected override void Child_Create()
        {
            // The key is generated here on the client, so RAM.AddConfiguration receives a
            // ready-made @ConfigGUID. Name and Value are not set and keep their defaults until a
            // caller assigns them.
            LoadProperty(ConfigGUIDProperty, Guid.NewGuid());
            LoadProperty(DescriptionProperty, null);
            LoadProperty(DataTypeProperty, null);
            LoadProperty(ModifiedByProperty, null);
            LoadProperty(ModifiedDateProperty, null);
            DataPortalHookArgs args = new DataPortalHookArgs();
            base.Child_Create();
        }
        #endregion

        #region Fetch

        /// <summary>
        /// Load Configuration Data to the object
        /// </summary>
        /// <param name="dr"></param>
        private void Fetch(SafeDataReader dr)
        {
            // Name and Value are read with no DBNull check. Nullable columns such as Description
            // are mapped to null, so a Fetch then Update round trip sends DBNull back for them.
            LoadProperty(ConfigGUIDProperty, dr.GetGuid("ConfigGUID"));
            LoadProperty(NameProperty, dr.GetString("Name"));
            LoadProperty(ValueProperty, dr.GetString("Value"));
            LoadProperty(DescriptionProperty, (dr.IsDBNull("Description") ? (string)null : dr.GetString("Description")));
            LoadProperty(DataTypeProperty, (dr.IsDBNull("DataType") ? (string)null : dr.GetString("DataType")));
            LoadProperty(ModifiedByProperty, (dr.IsDBNull("ModifiedBy") ? (string)null : dr.GetString("ModifiedBy")));
            // A non-null date is read with minIsEmpty set to true, so the minimum date value
            // becomes an empty SmartDate.
            LoadProperty(ModifiedDateProperty, (dr.IsDBNull("ModifiedDate") ? (SmartDate)null : dr.GetSmartDate("ModifiedDate", true)));
            DataPortalHookArgs args = new DataPortalHookArgs(dr);
        }

        #endregion

        #region Insert
        /// <summary>
        /// Insert a Configuration
        /// </summary>
        [Transactional(TransactionalTypes.TransactionScope)]
        private void Child_Insert()
        {

            // The manager is looked up by name. During a list save it returns the connection
            // already opened by ConfigurationList.DataPortal_Update instead of opening a second
            // one.
            using (var mgr = ConnectionManager<SqlConnection>.GetManager("RAMDBConnection"))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.AddConfiguration", mgr.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@ConfigGUID", ReadProperty(ConfigGUIDProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@Name", ReadProperty(NameProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Value", ReadProperty(ValueProperty)).DbType = DbType.String;
                    // A null string is turned into DBNull.Value. SqlClient treats a parameter
                    // whose Value is null as not supplied at all, rather than as SQL NULL.
                    cmd.Parameters.AddWithValue("@Description", ReadProperty(DescriptionProperty) == null ? DBNull.Value : (object)ReadProperty(DescriptionProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@DataType", ReadProperty(DataTypeProperty) == null ? DBNull.Value : (object)ReadProperty(DataTypeProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@ModifiedBy", ReadProperty(ModifiedByProperty) == null ? DBNull.Value : (object)ReadProperty(ModifiedByProperty)).DbType = DbType.String;
                    // DBValue yields DBNull for an empty SmartDate, so no null check is needed
                    // here.
                    cmd.Parameters.AddWithValue("@ModifiedDate", ReadProperty(ModifiedDateProperty).DBValue).DbType = DbType.DateTime;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region Update
        /// <summary>
        /// Update a Configuration
        /// </summary>
        [Transactional(TransactionalTypes.TransactionScope)]
        private void Child_Update()
        {

            // Sends the same seven parameters as Child_Insert. @ConfigGUID identifies the row that
            // RAM.UpdateConfiguration changes.
            using (var mgr = ConnectionManager<SqlConnection>.GetManager("RAMDBConnection"))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.UpdateConfiguration", mgr.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@ConfigGUID", ReadProperty(ConfigGUIDProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@Name", ReadProperty(NameProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Value", ReadProperty(ValueProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Description", ReadProperty(DescriptionProperty) == null ? DBNull.Value : (object)ReadProperty(DescriptionProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@DataType", ReadProperty(DataTypeProperty) == null ? DBNull.Value : (object)ReadProperty(DataTypeProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@ModifiedBy", ReadProperty(ModifiedByProperty) == null ? DBNull.Value : (object)ReadProperty(ModifiedByProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@ModifiedDate", ReadProperty(ModifiedDateProperty).DBValue).DbType = DbType.DateTime;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region Self Delete
        /// <summary>
        /// Self Delete Configuration
        /// </summary>
        [Transactional(TransactionalTypes.TransactionScope)]
        private void Child_DeleteSelf()
        {

            using (var mgr = ConnectionManager<SqlConnection>.GetManager("RAMDBConnection"))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.DeleteConfiguration", mgr.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // An empty GUID key is sent as DBNull rather than as the all-zero GUID.
                    cmd.Parameters.AddWithValue("@ConfigGUID", ReadProperty(ConfigGUIDProperty).Equals(Guid.Empty) ? DBNull.Value : (object)ReadProperty(ConfigGUIDProperty)).DbType = DbType.Guid;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// Summary description for ConfigurationList.
    /// </summary>
    [Serializable]
    public class ConfigurationList : BusinessListBase<ConfigurationList, Configuration>
    {
        #region Business Methods
        /// <summary>
        /// Remove Configuration by Key
        /// </summary>
        /// <param name="configGUID"></param>
        public void Remove(Guid configGUID)
        {
            // Stops after the first match. Removing an item while the foreach is still enumerating
            // would throw. In BusinessListBase, a removed item that is not new moves to
            // DeletedList and is deleted on the next save.
            foreach (Configuration objConfiguration in this)
            {
                if (objConfiguration.ConfigGUID == configGUID)
                {
                    Remove(objConfiguration);
                    break;
                }
            }
        }

        /// <summary>
        /// Check if the collection contains Configuration by Key
        /// </summary>
        /// <param name="configGUID"></param>
        /// <returns></returns>
        public bool Contains(Guid configGUID)
        {
            // Linear scan over active items only. Items already removed are in DeletedList and are
            // checked by ContainsDeleted.
            foreach (Configuration objConfiguration in this)
            {
                if (objConfiguration.ConfigGUID == configGUID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Check if the collection deleted items contains Configuration by Key
        /// </summary>
        /// <param name="configGUID"></param>
        /// <returns></returns>
        public bool ContainsDeleted(Guid configGUID)
        {
            // DeletedList holds removed items until the next save sends each one to
            // Child_DeleteSelf.
            foreach (Configuration objConfiguration in DeletedList)
            {
                if (objConfiguration.ConfigGUID == configGUID)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Factory Methods

        /// <summary>
        /// Create New Configuration List
        /// </summary>
        /// <returns>Configuration list object</returns>
        public static ConfigurationList NewConfigurationList()
        {
            // Creates an empty root list through the data portal. It is filled only by adding
            // children from NewConfiguration.
            return DataPortal.Create<ConfigurationList>();
        }

        /// <summary>
        /// Fetch the Configuration List
        /// </summary>
        /// <returns>Configuration List object</returns>
        public static ConfigurationList GetConfigurationList()
        {
            // Runs DataPortal_Fetch below, which loads every configuration row.
            return DataPortal.Fetch<ConfigurationList>();
        }
        private ConfigurationList()
        {
            // use factory methods and do not use direct creation.
            bool cachedRaiseListChangedEvents = this.RaiseListChangedEvents;
            // ListChanged events are switched off while the Allow flags are set, then restored to
            // their earlier value so bound controls are not notified.
            RaiseListChangedEvents = false;
            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;
            RaiseListChangedEvents = cachedRaiseListChangedEvents;
        }
        #endregion
        #region Data Access Operations

        #region Fetch

        /// <summary>
        /// Load Configuration List Collection from the database
        /// </summary>
        protected void DataPortal_Fetch()
        {

            // Opens the named connection. The command inside it runs on mgr.Connection.
            using (var mgr = ConnectionManager<SqlConnection>.GetManager("RAMDBConnection"))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetConfigurationList", mgr.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    // Executes the procedure and fills this list. This must happen while the
                    // manager and command are still open.
                    LoadCollection(cmd);
                }
            }
        }

        /// <summary>
        /// Load collection
        /// </summary>
        /// <param name="cmd"></param>
        private void LoadCollection(SqlCommand cmd)
        {
            // The reader is wrapped in SafeDataReader so that Configuration.Fetch can read columns
            // by name. It is disposed once every row has been read.
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                Fetch(dr);
            }
        }

        /// <summary>
        /// Create a collection from the the data reader data.
        /// </summary>
        /// <param name="dr"></param>
        private void Fetch(SafeDataReader dr)
        {
            // ListChanged is suppressed for each Add, so loading N rows raises no per-row events.
            // The earlier setting is restored afterwards.
            bool cachedRaiseListChangedEvents = this.RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                // Each row becomes a child already marked old and validated, so a later save
                // updates it rather than inserting it.
                Add(Configuration.GetConfiguration(dr));
            }
            RaiseListChangedEvents = cachedRaiseListChangedEvents;
        }
        #endregion

        #region Update
        /// <summary>
        /// Save Configuration List to the database
        /// </summary>
        [Transactional(TransactionalTypes.TransactionScope)]
        protected override void DataPortal_Update()
        {

            // Keeping this manager open makes the whole Child_Update pass share one connection
            // inside the transaction scope. CSLA's Child_Update deletes the items in DeletedList
            // first, then inserts or updates the dirty children.
            using (var mgr = ConnectionManager<SqlConnection>.GetManager("RAMDBConnection"))
            {
                Child_Update();
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Returns the string value for the Configuration
        /// corresponding to the key
        /// </summary>
        /// <param name="keyName"></param>
        /// <returns></returns>
        public string GetConfigurationValue(string keyName)
        {
            // Compares names case-insensitively, so "MaxItems" matches a stored "maxitems". The
            // first match in list order wins. When nothing matches it returns an empty string,
            // which looks the same as a key whose value is empty.
            foreach (Configuration objConfiguration in this)
            {
                if (String.Compare(objConfiguration.Name, keyName, true) == 0)
                {
                    return objConfiguration.Value;
                }
            }
            return string.Empty;
        }
    }
}

namespace Alvovio.AM.Business
{
	/// <summary>
	/// Summary description for DelegatedAssessmentSummary.
	/// </summary>
	[Serializable]
	public class DelegatedAssessmentSummary : ReadOnlyBase<DelegatedAssessmentSummary>
	{
		#region Business Methods
        /// <summary>
        /// Set only by Fetch. The private setter keeps the object read-only for callers.
        /// </summary>
        public int Count
        {
            get; private set;
        }
        /// <summary>
        /// Read from a smallint column with GetInt16. A column of any other type would make Fetch
        /// fail.
        /// </summary>
        public short AssessmentStatus
        {
            get; private set;
        }
		#endregion
		#region Factory Methods   
        /// <summary>
        /// Builds one summary from the current reader row. Read-only objects need no child or old
        /// marking, unlike Configuration.GetConfiguration.
        /// </summary>
        internal static DelegatedAssessmentSummary GetDelegatedAssessmentSummary(SafeDataReader dr)
		{
            DelegatedAssessmentSummary objDelegatedAssessmentSummary = new DelegatedAssessmentSummary();
            objDelegatedAssessmentSummary.Fetch(dr);
            return objDelegatedAssessmentSummary;
		}
		
        private DelegatedAssessmentSummary()
		{}
		#endregion
		#region Data Access Operations

        private void Fetch(SafeDataReader dr)
        {
            Count = dr.GetInt32("Count");
            AssessmentStatus = dr.GetInt16("AssessmentStatus");

            DataPortalHookArgs dataPortalHookArgs = new DataPortalHookArgs(dr);
        }

		#endregion

	}
}
namespace Alvovio.AM.Business
{
	/// <summary>
	/// Summary description for DelegatedAssessmentSummaryList.
	/// </summary>
	[Serializable]
	public class DelegatedAssessmentSummaryList : ReadOnlyListBase<DelegatedAssessmentSummaryList, DelegatedAssessmentSummary>
	{
		#region Business Methods
		public bool Contains()
		{
			return false;
		} 
		#endregion
		#region Factory Methods
        /// <summary>
        /// UserSid is passed as the fetch criteria and reaches DataPortal_Fetch(string) unchanged.
        /// </summary>
        public static DelegatedAssessmentSummaryList GetDelegatedAssessmentSummaryList(string UserSid)
		{
            return DataPortal.Fetch<DelegatedAssessmentSummaryList>(UserSid);
		}
		
		private DelegatedAssessmentSummaryList()
		{
			// use factory methods and do not use direct creation.
			bool cachedRaiseListChangedEvents = this.RaiseListChangedEvents;
			// As in ConfigurationList, events are paused while the flags are set. Here adding,
			// editing and removing are all denied.
			RaiseListChangedEvents = false;
			AllowNew	 = false;
			AllowEdit	 = false;
			AllowRemove = false; 
			RaiseListChangedEvents = cachedRaiseListChangedEvents;
		}
		#endregion
		#region Data Access Operations


		/// <summary>
		/// Load Delegated Assessment Summary List from the database
		/// </summary>
        protected void DataPortal_Fetch(string UserSid)
		{

            // Runs before any database work, so the user check happens before a connection is
            // opened.
            ValidateHelper.ValidateCurrentUser(UserSid);
            // Gets its connection string from SQLHelper through SqlConnectionManager, not from the
            // named "RAMDBConnection" manager used by ConfigurationList.
            using (var mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetDelegatedAssessmentSummaryForUser", mgr.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // AddWithValue infers the parameter type from the string argument.
                    cmd.Parameters.AddWithValue("@UserSid", UserSid);
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
		}

		/// <summary>
		/// Load collection
		/// </summary>
		/// <param name="cmd">SQL Command Object</param>
        private void LoadCollection(SqlCommand cmd)
		{
			using (var dr = new SafeDataReader(cmd.ExecuteReader()))
			{
				Fetch(dr);
			}
		}

		/// <summary>
		/// Create a collection from the the data reader data.
		/// </summary>
		/// <param name="dr"></param>
        private void Fetch(SafeDataReader dr)
		{
			// A ReadOnlyListBase rejects Add while IsReadOnly is true. It is lifted only for this
			// loop and set back to true after the last row.
			IsReadOnly = false;
			bool cachedRaiseListChangedEvents = this.RaiseListChangedEvents;
			RaiseListChangedEvents = false;
			while (dr.Read())
			{
                // Each reader row becomes one summary carrying its Count and AssessmentStatus.
                Add(DelegatedAssessmentSummary.GetDelegatedAssessmentSummary(dr));
			}
			RaiseListChangedEvents = cachedRaiseListChangedEvents;
			IsReadOnly = true;
		}

		#endregion

	}
}
