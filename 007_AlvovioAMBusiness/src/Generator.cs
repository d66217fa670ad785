/*
 * Generator is a business object for one generator record (product name, product version, schema
 * version, timestamp and additional data) kept through stored procedures. Static factories go
 * through the data portal, which calls the create, fetch, insert, update and delete hooks. Two
 * child collections, the user list and the generator-author map, load lazily and are saved by
 * SaveProperties: after the generator row on insert and update, and before the row is removed on
 * delete. Import fills the fields from XML, saves the generator and then imports the authors under
 * its Id. Copy builds an unsaved duplicate with a fresh Id and copies of every user and the links
 * to them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Csla;
using System.Data;
using System.Data.SqlClient;
using Csla.Data;
using Alvovio.AM.Util;
using Alvovio.Logging;
using System.Xml.Linq;
using System.Text;
using System.Reflection;
using System.Globalization;
using System.Reflection.Emit;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// Serializable so the data portal can move instances between client and server; instances come
    /// only from the static factories because the constructor is private.
    /// </summary>
    [Serializable()]
    public class Generator : BusinessBase<Generator>
    {
        #region Business Methods

        public static readonly PropertyInfo<Guid> IdProperty = RegisterProperty<Guid>(p => p.Id, "Id");
        public Guid Id
        {
            get { return GetProperty(IdProperty); }
            set { SetProperty(IdProperty, value); }
        }

        public static readonly PropertyInfo<string> ProductNameProperty = RegisterProperty<string>(p => p.ProductName, "Product Name");
        public string ProductName
        {
            get { return GetProperty(ProductNameProperty); }
            set { SetProperty(ProductNameProperty, value); }
        }

        public static readonly PropertyInfo<string> ProductVersionProperty = RegisterProperty<string>(p => p.ProductVersion, "Product Version");
        public string ProductVersion
        {
            get { return GetProperty(ProductVersionProperty); }
            set { SetProperty(ProductVersionProperty, value); }
        }

        /// <summary>
        /// Nullable: an import with no schema version throws before saving, while a fetched row may
        /// still carry a database null.
        /// </summary>
        public static readonly PropertyInfo<decimal?> SchemaVersionProperty = RegisterProperty<decimal?>(p => p.SchemaVersion, "Schema Version");
        public decimal? SchemaVersion
        {
            get { return GetProperty(SchemaVersionProperty); }
            set { SetProperty(SchemaVersionProperty, value); }
        }

        /// <summary>
        /// Held internally as a SmartDate but exposed as a string, so callers read and assign text
        /// that is converted on each get and set.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> TimestampProperty = RegisterProperty<SmartDate>(p => p.Timestamp, "Timestamp"); 
        public string Timestamp
        {
            get { return GetPropertyConvert<SmartDate, string>(TimestampProperty); }
            set { SetPropertyConvert<SmartDate, string>(TimestampProperty, value); }
        }

        public static readonly PropertyInfo<string> AdditionalDataProperty = RegisterProperty<string>(p => p.AdditionalData, "Additional Data");
        public string AdditionalData
        {
            get { return GetProperty(AdditionalDataProperty); }
            set { SetProperty(AdditionalDataProperty, value); }
        }




        #endregion

        #region Factory Methods

        public static Generator NewGenerator()
        {
            return DataPortal.Create<Generator>();
        }

        public static Generator GetGenerator(Guid id)
        {
            return DataPortal.Fetch<Generator>(id);
        }

        public static void DeleteGenerator(Guid id)
        {
            DataPortal.Delete<Generator>(id);
        }

        private Generator()
        { /* Require use of factory methods */ }

        #endregion

        #region DataPortal Hooks

        /// <summary>
        /// RunLocal makes creation run on the client, because it only assigns defaults and does not
        /// touch the database.
        /// </summary>
        [RunLocal]
        protected override void DataPortal_Create()
        {
            LoadProperty(IdProperty, System.Guid.NewGuid());
            LoadProperty(ProductNameProperty, null);
            LoadProperty(ProductVersionProperty, null);
            // A null date cast to SmartDate gives an empty date, which insert and update later
            // write as a database null through DBValue.
            LoadProperty(TimestampProperty, (SmartDate)(DateTime?)null);
            LoadProperty(AdditionalDataProperty, null);
            var args = new DataPortalHookArgs();
            base.DataPortal_Create();
        }

        /// <summary>
        /// Opens a connection and runs RAM.GetGenerator with the Id; if no row comes back, the
        /// fields keep their defaults.
        /// </summary>
        protected void DataPortal_Fetch(Guid id)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetGenerator", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", id).DbType = DbType.Guid;
                    var args = new DataPortalHookArgs(cmd, id);
                    Fetch(cmd);
                }
            }
            // Rules are checked after loading, because LoadProperty sets values without running
            // validation.
            BusinessRules.CheckRules();
        }

        private void Fetch(SqlCommand cmd)
        {
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                // Only the first row is read; any further rows returned by the procedure are
                // ignored.
                if (dr.Read())
                {
                    Fetch(dr);
                }
            }
        }

        private void Fetch(SafeDataReader dr)
        {
            LoadProperty(IdProperty, dr.GetGuid("Id"));
            LoadProperty(ProductNameProperty, (!dr.IsDBNull("ProductName")) ? dr.GetString("ProductName") : null);
            LoadProperty(ProductVersionProperty, (!dr.IsDBNull("ProductVersion")) ? dr.GetString("ProductVersion") : null);
            // SchemaVersion has no IsDBNull guard, unlike the string and date columns around it.
            LoadProperty(SchemaVersionProperty, (decimal?)dr.GetValue("SchemaVersion"));
            LoadProperty(TimestampProperty, (!dr.IsDBNull("Timestamp")) ? dr.GetSmartDate("Timestamp", true) : (SmartDate)(DateTime?)null);
            LoadProperty(AdditionalDataProperty, (!dr.IsDBNull("AdditionalData")) ? dr.GetString("AdditionalData") : null);
            var args = new DataPortalHookArgs(dr);
        }

        /// <summary>
        /// Deleting an object marked for deletion goes through the same path as deleting by Id,
        /// using this object's own Id.
        /// </summary>
        protected override void DataPortal_DeleteSelf()
        {
            DataPortal_Delete(this.Id);
        }

       protected void DataPortal_Delete(Guid id)
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            // Pending child changes are saved before the generator row is deleted. When called
            // through DeleteGenerator, the children were never loaded, so nothing is saved here.
            SaveProperties();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.DeleteGenerator", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", id).DbType = DbType.Guid;
                    var args = new DataPortalHookArgs(cmd, id);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        #endregion

        #region Child Collections Creation
        private UserList _userList;
        public static readonly PropertyInfo<UserList> UserListProperty = RegisterProperty<UserList>(c => c.UserList);
        /// <summary>
        /// Loaded once on first access: a new generator gets an empty list, and an existing one
        /// fetches its users by generator Id. Once the field exists, later reads return the cached
        /// field.
        /// </summary>
        public UserList UserList
        {
            get
            {
                if (this.IsNew)
                {
                    if (!FieldManager.FieldExists(UserListProperty))
                    {
                        _userList = UserList.NewUserList();
                        LoadProperty(UserListProperty, _userList);
                    }
                }
                else
                {
                    if (!FieldManager.FieldExists(UserListProperty))
                    {
                        _userList = UserList.GetUserListForGeneratorId(this.Id);
                        LoadProperty(UserListProperty, _userList);
                    }
                }
                return _userList;
            }
        }

        private GeneratorAuthorMap _generatorAuthorMap;
        public static readonly PropertyInfo<GeneratorAuthorMap> GeneratorAuthorMapProperty = RegisterProperty<GeneratorAuthorMap>(c => c.GeneratorAuthorMap);
        /// <summary>
        /// Loaded lazily by the same rules as UserList: empty for a new generator, fetched by Id
        /// for an existing one.
        /// </summary>
        public GeneratorAuthorMap GeneratorAuthorMap
        {
            get
            {
                if (this.IsNew)
                {
                    if (!FieldManager.FieldExists(GeneratorAuthorMapProperty))
                    {
                        _generatorAuthorMap = GeneratorAuthorMap.NewGeneratorAuthorMap();
                        LoadProperty(GeneratorAuthorMapProperty, _generatorAuthorMap);
                    }
                }
                else
                {
                    if (!FieldManager.FieldExists(GeneratorAuthorMapProperty))
                    {
                        _generatorAuthorMap = GeneratorAuthorMap.GetGeneratorAuthorMap(this.Id);
                        LoadProperty(GeneratorAuthorMapProperty, _generatorAuthorMap);
                    }
                }
                return _generatorAuthorMap;
            }
        }

        #endregion

        #region Methods affecting Child Collection

        /// <summary>
        /// One user name per line, each ending in a line break; an empty user list gives an empty
        /// string.
        /// </summary>
        public String AuthorNames
        {
            get
            {
                StringBuilder str = new StringBuilder();
                foreach (User auther in UserList)
                {
                    str.AppendLine(auther.Name);
                }
                return str.ToString();
            }
        }

        /// <summary>
        /// Adds the user to the user list and records a link between this generator and the new
        /// user's Id in the author map. Neither is stored until the generator is saved.
        /// </summary>
        public void AddAuthor(string strAuthorName)
        {
            User aUser = this.UserList.AddUser(strAuthorName);
            GeneratorAuthorMap.AddGeneratorAuthorRef(this.Id, aUser.Id);
        }

        public void AddOrgnization(string strAuthorName, string strOrgnizationName)
        {
        }

        public void AddEmail(string strAuthorName, string strEMailId)
        {

        }

        public void AddPosition(string strAuthorName, string strPosition)
        {
        }

        /// <summary>
        /// Each child collection is saved only if it has been loaded. The field is replaced with
        /// the object that Save returns, so later edits go to the saved instance.
        /// </summary>
        private void SaveProperties()
        {
            if (_userList != null)
            {
                _userList = _userList.Save();
            }

            if (_generatorAuthorMap != null)
            {
                _generatorAuthorMap = _generatorAuthorMap.Save();
            }
        }





        #endregion

        /// <summary>
        /// The copy is new and unsaved and gets its own Id from NewGenerator. Each user is copied
        /// with a new user Id and linked to the copy through the author map.
        /// </summary>
        internal Generator Copy()
        {
            Generator generator = Generator.NewGenerator();
            generator.ProductName = this.ProductName;
            generator.ProductVersion = this.ProductVersion;
            generator.SchemaVersion = this.SchemaVersion;
            generator.Timestamp = this.Timestamp;
            generator.AdditionalData = this.AdditionalData;
            

            foreach (User user in this.UserList)
            {
                User newUser = generator.UserList.AddNew() ;
                newUser.Name = user.Name;
                newUser.Revision = user.Revision;
                // The copied user is not tied to any external identity; only its name and revision
                // carry over.
                newUser.UserGUID = Guid.Empty;
                generator.GeneratorAuthorMap.AddGeneratorAuthorRef(generator.Id, newUser.Id);

                foreach (UserDetail uDetail in user.UserDetailList)
                {
                    UserDetail newUDetail = newUser.UserDetailList.AddNew();
                    // Each copied detail takes the new user's Id, so it belongs to the copy rather
                    // than to the source user.
                    newUDetail.Id = newUser.Id;
                    newUDetail.Detail = uDetail.Detail;
                    newUDetail.Type = uDetail.Type;
                }

                // Notes are copied with the new user's Id as a string key.
                newUser.NotesList = user.NotesList.Copy(newUser.Id.ToString());
            }

            return generator;

        }

        /// <summary>
        /// The users are first copied into a separate list, because removing items from UserList
        /// while enumerating it would invalidate the enumerator.
        /// </summary>
        internal void DeleteMe()
        {
            List<User> users = new List<User>();

            foreach (User user in UserList)
            {
                users.Add(user);
            }
            
            foreach (User user in users)
            {
                UserList.Remove(user);
            }

            // This only marks the generator for deletion. On the next Save, DataPortal_Delete
            // first runs SaveProperties, which saves the emptied user list.
            this.Delete();
        }

        /// <summary>
        /// Runs RAM.DeleteGeneratorRelatedData for one product name, product version and schema
        /// version, without loading a Generator.
        /// </summary>
        public static void DeleteGeneratorRelatedData(string  productName, string productVersion, decimal? schemaVersion)
        {

            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.DeleteGeneratorRelatedData", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // A null product name or version is sent as an empty string instead of a
                    // database null.
                    cmd.Parameters.AddWithValue("@ProductName", (productName != null ? productName : String.Empty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@ProductVersion", (productVersion != null ? productVersion : String.Empty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@SchemaVersion", schemaVersion).DbType = DbType.Decimal;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        

        /// <summary>
        /// Reads the "generator" element of the import document, fills the fields, saves the
        /// generator and then imports its authors.
        /// </summary>
        public void Import(ImportParameter importCriteria)
        {
            XElement elementParent = importCriteria.XMLDocumentHelper.GetElement("generator");
            if (elementParent == null)
            {
                // A document with no generator element is ignored: nothing is set or saved.
                return;
            }

            XElement element = importCriteria.XMLDocumentHelper.GetElement(elementParent, "product_name");
            if (element != null)
            {
                this.ProductName = element.Value;
            }

            element = importCriteria.XMLDocumentHelper.GetElement(elementParent, "product_version");
            if (element != null)
            {
                this.ProductVersion = element.Value;
            }

            element = importCriteria.XMLDocumentHelper.GetElement(elementParent, "schema_version");
            if (element != null)
            {
                // Parsed with the invariant culture, so "2.1" becomes 2.1 whatever the machine
                // locale. A value such as "1.5" then fails the check below and throws.
                this.SchemaVersion = Convert.ToDecimal(element.Value, CultureInfo.InvariantCulture) ;
                if (this.SchemaVersion < 2)
                    throw new Exception("Schema version less than 2.0 is not supported.");

            }            
            else
            {
                throw new Exception("Schema version not found");
            }


            element = importCriteria.XMLDocumentHelper.GetElement(elementParent, "timestamp");
            if (element != null)
            {
                // The timestamp is parsed with the current culture and stored as the DateTime's
                // default string form. A missing element throws before anything is saved.
                this.Timestamp = DateTime.Parse(element.Value).ToString();
            }
            else
            {
                throw new Exception("Generator timestamp not found");
            }

            StringBuilder builder = new StringBuilder();
            builder.Clear();
            // Each additional_data element is appended with its own tags and content as XML text,
            // so two such elements give two concatenated fragments.
            IEnumerable<XElement> elements = importCriteria.XMLDocumentHelper.GetElements(elementParent, "additional_data");
            foreach (XElement newElement in elements)
            {
                builder.Append(newElement);
            }

            this.AdditionalData = builder.ToString();

            // The generator row is saved before the authors are imported, so author records can
            // refer to this generator's Id.
            this.Save();

            // Authors go into a separate new list tied to this generator's Id, not into the lazily
            // loaded UserList property.
            UserList userList = UserList.NewUserList();
            userList.ImportAuthor(importCriteria, elementParent, this.Id);

           
        }

        #region Insert Update Delete

        /// <summary>
        /// Checks authorization, inserts the row through RAM.AddGenerator and then saves any loaded
        /// child collections, so the generator exists before its links.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.AddGenerator", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = DbType.Guid;
                    // Null strings become DBNull.Value, because a parameter whose value is null
                    // would not be sent as a database null.
                    cmd.Parameters.AddWithValue("@ProductName", (ReadProperty(ProductNameProperty) != null) ? (object)ReadProperty(ProductNameProperty) : DBNull.Value).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@ProductVersion", (ReadProperty(ProductVersionProperty) != null) ? (object)ReadProperty(ProductVersionProperty) : DBNull.Value).DbType = DbType.String;

                    cmd.Parameters.AddWithValue("@SchemaVersion", (ReadProperty(SchemaVersionProperty) == null ? DBNull.Value : (object)(ReadProperty(SchemaVersionProperty)))).DbType = DbType.Decimal;
                    // DBValue turns an empty SmartDate into a database null, and a filled one into
                    // its date.
                    cmd.Parameters.AddWithValue("@Timestamp", ReadProperty(TimestampProperty).DBValue).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@AdditionalData", (ReadProperty(AdditionalDataProperty) != null) ? (object)ReadProperty(AdditionalDataProperty) : DBNull.Value).DbType = DbType.String;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
            SaveProperties();
        }

        /// <summary>
        /// Same order as insert: the row is updated through RAM.UpdateGenerator, then any loaded
        /// child collections are saved.
        /// </summary>
        protected override void DataPortal_Update()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.UpdateGenerator", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@ProductName", (ReadProperty(ProductNameProperty) != null) ? (object)ReadProperty(ProductNameProperty) : DBNull.Value).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@ProductVersion", (ReadProperty(ProductVersionProperty) != null) ? (object)ReadProperty(ProductVersionProperty) : DBNull.Value).DbType = DbType.String;

                    cmd.Parameters.AddWithValue("@SchemaVersion", (ReadProperty(SchemaVersionProperty) == null ? DBNull.Value : (object)(ReadProperty(SchemaVersionProperty)))).DbType = DbType.Decimal;
                    cmd.Parameters.AddWithValue("@Timestamp", ReadProperty(TimestampProperty).DBValue).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@AdditionalData", (ReadProperty(AdditionalDataProperty) != null) ? (object)ReadProperty(AdditionalDataProperty) : DBNull.Value).DbType = DbType.String;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
            SaveProperties();
        }

        #endregion
    }
}
