/*
 * Works out which property keys, validation sequence name and XML property belong to a product
 * database, then turns the stored XML into a typed parameter object. A DatabaseParameters is built
 * either from a database type or from an activity manifest, and both paths end in
 * InitializeDatabase, which fills the PropertyNames key set and the other names. GetDBParamsInfo
 * reads the XML stored under XmlPropertyName from an execution context and passes it to
 * XmlSerializer, which calls DBParamsXML.ReadXml to fill fields from attributes of the DBParams
 * element. The result is cached per instance, so the first context read is the one every later
 * call returns.
 */
using System;
using System.Linq;

using CSI.Core.Activities;
using CSI.Core;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.IO;
using AM.Activities;

namespace AM.Activities
{
    /// <summary>
    /// Holds the names used to find a database's settings, not the settings themselves; the values
    /// come later from GetDBParamsInfo.
    /// </summary>
    public class DatabaseParameters
    {
        private DatabaseType _databaseType;

        /// <summary>
        /// Returns the live PropertyNames object rather than a copy, and its setters are public, so
        /// a caller can change the keys this instance hands out.
        /// </summary>
        public PropertyNames PropertyKeys
        {
            get { return _properties; }
        }

        public DatabaseType Type
        {
            get { return _databaseType; }
            private set { _databaseType = value; }
        }

        public string DatabaseName
        {
            get { return _databaseName; }
            private set { _databaseName = value; }
        }

        private string _xmlPropertyName;
        public string XmlPropertyName
        {
            get { return _xmlPropertyName; }
            private set { _xmlPropertyName = value; }
        }

        /// <summary>
        /// Comes from resources and is the same for every database type.
        /// </summary>
        public string DefaultMessage
        {
            get { return Resources.DEFAULT_DBVALIDATION_FAILURE_MESSAGE; }
        }

        private string _sequenceName;
        public string SequenceName
        {
            get { return _sequenceName; }
            private set { _sequenceName = value; }
        }
        
        /// <summary>
        /// Created by the field initializer before any constructor body runs, so InitializeDatabase
        /// can write keys into it straight away.
        /// </summary>
        private PropertyNames _properties = new PropertyNames();
        /// <summary>
        /// Stays empty unless InitializeDatabase reaches a known database type.
        /// </summary>
        private string _databaseName = string.Empty;

        /// <summary>
        /// Takes the type directly and skips the manifest lookup.
        /// </summary>
        public DatabaseParameters(DatabaseType DBType)
        {
            InitializeDatabase(DBType);
        }

        public DatabaseParameters(IActivityManifest Manifest)
        {
            // AMDatabse is the fallback: the switch below keeps it for the one known component and
            // also leaves it in place for unknown names, so this constructor ends up with
            // AMDatabse in every case.
            DatabaseType dbType = DatabaseType.AMDatabse;
            // Used as is when the manifest lacks the component property, after the error is
            // logged.
            string componentName = "CSM.Components.AM";

            // get property name
            if (Manifest.Properties.ContainsKey("CSM.ComponentPropertyName"))
            {
                componentName = Manifest.Properties["CSM.ComponentPropertyName"];
            }
            else
                Log.Error("Property not found."); // should not end up here in any case

            // select DB type
            switch (componentName)
            {
                // Only this component name is mapped; any other value logs an error and keeps the
                // fallback type.
                case "CSM.Components.AM":
                    dbType = DatabaseType.AMDatabse;
                    break;
                default:
                    Log.Error(string.Format("{0}: {1}", "Unknown component name", componentName));
                    break;
            }

            // Runs whether or not the lookups above logged errors, so construction never fails
            // here.
            InitializeDatabase(dbType);
        }

        /// <summary>
        /// Sets Type first, because the switch reads the property rather than the parameter.
        /// </summary>
        private void InitializeDatabase(DatabaseType DatabaseType)
        {
            this.Type = DatabaseType;
            switch (Type)
            {
                case DatabaseType.AMDatabse:
                    this.PropertyKeys.DatabaseName = "CSI.AM.DBParams.DatabaseName";
                    this.PropertyKeys.UserAccount = "CSI.AM.DBParams.UserAccount";
                    // The password and connection string keys carry a leading asterisk that the
                    // other keys lack, so any lookup on these two keys must use the prefixed form.
                    this.PropertyKeys.Password = "*" + "CSI.AM.DBParams.Password";
                    this.PropertyKeys.Server = "CSI.AM.DBParams.Server";
                    this.PropertyKeys.ServerRestored = "CSI.AM.DBParams.Server.Restored";
                    this.PropertyKeys.ConnectionString = "*" + "CSI.AM.DBParams.ConnectionString";
                    this.PropertyKeys.AuthenticationType = "CSI.AM.DBParams.AuthenticationType";
                    this.PropertyKeys.ConnectionStringToDisplay = "CSI.AM.DBParams.ConnectionStringToDisplay";
                    this.PropertyKeys.UseExistingDatabase = "CSI.AM.DBParams.UseExistingDatabase";
                    this.PropertyKeys.UseSSL = "CSI.AM.DBParams.UseSSL";
                    this.SequenceName = "CSI.Anchor.DoValidationOnDBParameters";
                    this.XmlPropertyName = "CSI.CSM.AM.DBParams";

                    // The database name is read from the process-wide property bag at construction
                    // time, so later changes to that default do not reach an existing instance.
                    this.DatabaseName = PropertyBag.Instance.Properties["CSI.Defaults.DBParams.AM.DatabaseName"];
                    break;
                // An unknown type leaves every key, the sequence name and the XML property name at
                // their initial values and only logs.
                default:
                    Log.Error("Unknown database type.");
                    break;
            }
        }

        /// <summary>
        /// Null until the first GetDBParamsInfo call, then holds the parsed result for the life of
        /// the instance.
        /// </summary>
        private DBParamsXML _dbParamsXML = null;

        /// <summary>
        /// Parses only on the first call; later calls return the cached object even when given a
        /// different context.
        /// </summary>
        public DBParamsXML GetDBParamsInfo(IActivityExecutionContext context)
        {
            if (_dbParamsXML == null)
            {
                string xmlString;
                // The boolean result of the lookup is not checked, so whatever the out value holds
                // goes straight to the reader.
                context.Properties.TryGetXmlPropertyValue(this.XmlPropertyName, out xmlString);
                TextReader tr = new StringReader(xmlString);

                // Because DBParamsXML implements IXmlSerializable, the serializer hands parsing to
                // its ReadXml rather than mapping the public properties.
                XmlSerializer ser = new XmlSerializer(typeof(DBParamsXML));
                _dbParamsXML = (DBParamsXML)ser.Deserialize(tr);
            }

            return _dbParamsXML;
        }

        /// <summary>
        /// Builds a new instance on every call, so this overload never shares the per-instance
        /// cache and parses the XML each time.
        /// </summary>
        public static DBParamsXML GetDBParamsInfo(DatabaseType DBType, IActivityExecutionContext Context)
        {
            DatabaseParameters dbParams = new DatabaseParameters(DBType);
            return dbParams.GetDBParamsInfo(Context);
        }

        #region Embedded Classes

        /// <summary>
        /// Holds property-key strings for one database; every key starts empty and is set only by
        /// InitializeDatabase.
        /// </summary>
        public class PropertyNames
        {
            private string _server = string.Empty;
            private string _serverRestored = string.Empty;
            private string _databaseName = string.Empty;
            private string _userAccount = string.Empty;
            private string _password = string.Empty;
            private string _connectionString = string.Empty;
            private string _authenticationType = string.Empty;
            private string _connectionStringToDisplay = string.Empty;
            private string _useExistingDatabase = string.Empty;
            private string _useSSL = string.Empty;

            /// <summary>
            /// Has no matching field in DBParamsXML, so this key is not filled from the XML
            /// parameters.
            /// </summary>
            public string ServerRestored
            {
                get { return _serverRestored; }
                set { _serverRestored = value; }
            }

            public string UseSSL
            {
                get { return _useSSL; }
                set { _useSSL = value; }
            }

            public string UseExistingDatabase
            {
                get { return _useExistingDatabase; }
                set { _useExistingDatabase = value; }
            }

            public string Server
            {
                get { return _server; }
                set { _server = value; }
            }

            public string DatabaseName
            {
                get { return _databaseName; }
                set { _databaseName = value; }
            }

            public string UserAccount
            {
                get { return _userAccount; }
                set { _userAccount = value; }
            }

            public string Password
            {
                get { return _password; }
                set { _password = value; }
            }

            public string ConnectionString
            {
                get { return _connectionString; }
                set { _connectionString = value; }
            }

            public string AuthenticationType
            {
                get { return _authenticationType; }
                set { _authenticationType = value; }
            }

            public string ConnectionStringToDisplay
            {
                get { return _connectionStringToDisplay; }
                set { _connectionStringToDisplay = value; }
            }
        }

        #endregion
    }

    #region Embedded Classes

    /// <summary>
    /// The XmlRoot name matches the element ReadXml checks for, so XML stored under another root
    /// name fails there.
    /// </summary>
    [XmlRoot(ElementName = "DBParams")]
    public class DBParamsXML : IXmlSerializable
    {
        #region Private Data
        /// <summary>
        /// Filled from the "UseSSL" attribute text and false whenever that text does not parse as a
        /// boolean.
        /// </summary>
        private bool _useSSL;
        private bool _useExistingDatabase;
        private string _server;
        private string _databaseName;
        private string _userAccount;
        private string _password;
        private string _authenticationType;
        private string _connectionString;
        private string _connectionStringToDisplay;
        #endregion

        #region Public Properties
        public bool UseSSL
        {
            get { return _useSSL; }
            set { _useSSL = value; }
        }

        public bool UseExistingDatabase
        {
            get { return _useExistingDatabase; }
            set { _useExistingDatabase = value; }
        }

        public string Server
        {
            get { return _server; }
            set { _server = value; }
        }

        public string DatabaseName
        {
            get { return _databaseName; }
            set { _databaseName = value; }
        }

        public string UserAccount
        {
            get { return _userAccount; }
            set { _userAccount = value; }
        }

        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        public string AuthenticationType
        {
            get { return _authenticationType; }
            set { _authenticationType = value; }
        }

        public string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }

        public string ConnectionStringToDisplay
        {
            get { return _connectionStringToDisplay; }
            set { _connectionStringToDisplay = value; }
        }

        #endregion

        #region IXmlSerializable Members

        /// <summary>
        /// Reads every value from attributes of the current element and never moves into child
        /// elements.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // Rejects input whose current element is not DBParams and names the element found, so
            // the caller can see what was stored instead.
            if (!XmlUtil.IsStartElement(reader, "DBParams"))
            {
                throw new InvalidOperationException(
                    string.Format("Unable to deserialize object from Xml: current element is not <{0}>. The current element is <{1}>",
                                  "DBParams",
                                  reader.Name));
            }

            Log.Verbose(reader.Name);

            // The string fields keep whatever XmlUtil returns for each attribute, with no trimming
            // or checking here.
            _server = XmlUtil.GetXmlPropertyAttributeValue(reader, "Server");
            _databaseName = XmlUtil.GetXmlPropertyAttributeValue(reader, "DatabaseName");
            _userAccount = XmlUtil.GetXmlPropertyAttributeValue(reader, "UserAccount");
            _password = XmlUtil.GetXmlPropertyAttributeValue(reader, "Password");
            _authenticationType = XmlUtil.GetXmlPropertyAttributeValue(reader, "AuthenticationType");
            _connectionString = XmlUtil.GetXmlPropertyAttributeValue(reader, "ConnectionString");
            _connectionStringToDisplay = XmlUtil.GetXmlPropertyAttributeValue(reader, "ConnectionStringToDisplay");
            
            // Read as text first so a bad value can be mapped to false instead of aborting the
            // whole read.
            string useExistingDatabase = XmlUtil.GetXmlPropertyAttributeValue(reader, "UseExistingDatabase");

            /*
             * Used to convert string to bool
             */
            try
            {
                // Convert.ToBoolean accepts "true" or "false" in any letter case and returns false
                // for a null string; text such as "yes" or "1" throws FormatException, which the
                // catch below turns into false.
                _useExistingDatabase = Convert.ToBoolean(useExistingDatabase);
            }
            catch
            {
                _useExistingDatabase = false;
            }

            // Goes through the same text-to-boolean mapping as UseExistingDatabase, so "True"
            // gives true and "on" gives false.
            string useSSL = XmlUtil.GetXmlPropertyAttributeValue(reader, "UseSSL");

            /*
             * Used to convert string to bool
             */
            try
            {
                _useSSL = Convert.ToBoolean(useSSL);
            }
            catch
            {
                _useSSL = false;
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public XmlSchema GetSchema()
        {
            throw new Exception("The method or operation is not implemented.");
        }
        #endregion
    }
    #endregion
}
