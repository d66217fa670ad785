/*
 * Reads database connection settings from an XML property of the control file and publishes them
 * into the shared PropertyBag under keys that DatabaseParameters derives from a database type. Run
 * first picks the type from the manifest's component property and builds DatabaseParameters for
 * it. It then seeds all eight keys with defaults, deserializes the XML into DBParamsXML and
 * overwrites each key with the value read. Any exception along this path marks the status fatal
 * and makes Run return Failure.
 */
#region Namespaces

using System;
using System.IO;
using System.Xml.Serialization;
using CSI.Core;
using CSI.Core.Activities;
#endregion

namespace AM.Activities
{
    /// <summary>
    /// Used to read the Database parameters from the Control file.
    /// </summary>    
	public class SetDatabaseParametersProperties : ActivityInstance
    {

        /// <summary>
        /// Initial type, which also stays in effect when the component name is unrecognised,
        /// because the default switch branch only logs.
        /// </summary>
        private DatabaseType _databaseType = DatabaseType.AMDatabse;
        /// <summary>
        /// Null until Run assigns it, so GetDefaultXmlPropertyName throws NullReferenceException if
        /// called before Run reaches that assignment.
        /// </summary>
        private DatabaseParameters _databaseParameters = null;

        protected override string GetDefaultXmlPropertyName()
        {
            // The XML property name comes from the DatabaseParameters built for the chosen type,
            // so different types can read different control-file properties.
            return _databaseParameters.XmlPropertyName;
        }

        ///<summary>
        /// Determines the database type to use based on the component name and puts the database parameters
        /// in the PropertyBag.
        ///</summary>
        ///<param name="context"></param>
        ///<returns></returns>
        public override IActivityResult Run(IActivityExecutionContext context)
        {
            // Starts as Success and only the catch block changes it, so the logged errors for a
            // missing property or an unknown component do not fail the activity.
            IActivityResult result = ActivityResult.Success;
            using (ScopeLogger scopeLogger = new ScopeLogger("Running SetDatabaseParametersProperties"))
            {
                try
                {
                    // Fallback used when the manifest has no component property; that case is
                    // logged as an error but processing continues with this name.
                    string componentName = "CSM.Components.AM";

                    // set the db type based on the component name
                    if (Manifest.Properties.ContainsKey("CSM.ComponentPropertyName"))
                    {
                        componentName = Manifest.Properties["CSM.ComponentPropertyName"];
                    }
                    else
                    {
                        Log.Error("Property not found.");
                    }

                    // Only one name is recognised; for any other name the error is logged and
                    // _databaseType keeps its current value, so the AM keys are still used.
                    switch (componentName)
                    {
                        case "CSM.Components.AM":
                            _databaseType = DatabaseType.AMDatabse;
                            break;
                        default:
                            Log.Error(string.Format("{0}: {1}", "Unknown component name", componentName));
                            break;
                    }

                    //create a databaseparameters object here, so that it can be used for making keys
                    _databaseParameters = new DatabaseParameters(_databaseType);

                    // set the key values in the Property Bag
                    PropertyBag.Instance.Properties.Add(_databaseParameters.PropertyKeys.AuthenticationType, string.Empty);
                    PropertyBag.Instance.Properties.Add(_databaseParameters.PropertyKeys.ConnectionString, string.Empty);
                    PropertyBag.Instance.Properties.Add(_databaseParameters.PropertyKeys.DatabaseName, string.Empty);
                    PropertyBag.Instance.Properties.Add(_databaseParameters.PropertyKeys.Password, string.Empty);
                    PropertyBag.Instance.Properties.Add(_databaseParameters.PropertyKeys.Server, string.Empty);
                    PropertyBag.Instance.Properties.Add(_databaseParameters.PropertyKeys.UserAccount, string.Empty);
                    // Boolean defaults are stored as the text "False" from bool.ToString, matching
                    // the string form used for all bag values.
                    PropertyBag.Instance.Properties.Add(_databaseParameters.PropertyKeys.UseExistingDatabase, (false).ToString());
                    PropertyBag.Instance.Properties.Add(_databaseParameters.PropertyKeys.UseSSL, (false).ToString());

                    // get the properties from the Control File
                    context.Properties.TryGetXmlPropertyValue(this.GetXmlPropertyName(), out IPropertyValue pv);

                    // use the XML serializer to get the Db params from the xml file
                    using (TextReader reader = new StringReader(pv.Value))
                    {
                        // The control-file text must match the DBParamsXML shape or Deserialize
                        // throws InvalidOperationException, which the catch below turns into a
                        // fatal error.
                        XmlSerializer _xmlSerializer = new XmlSerializer(typeof(DBParamsXML));
                        DBParamsXML xmlDBParams = (DBParamsXML)_xmlSerializer.Deserialize(reader);

                        // The values read are logged here and then stored in the bag over the
                        // empty defaults seeded above.
                        Log.Verbose("AuthenticationType: {0}", xmlDBParams.AuthenticationType);
                        // A non-empty connection string is logged as eight asterisks and an empty
                        // one as empty text, so the secret never reaches the verbose log; the
                        // password line below does the same.
                        Log.Verbose("ConnectionString: {0}", string.IsNullOrEmpty(xmlDBParams.ConnectionString) ? string.Empty : "********");
                        Log.Verbose("DatabaseName: {0}", xmlDBParams.DatabaseName);
                        Log.Verbose("Password: {0}", string.IsNullOrEmpty(xmlDBParams.Password) ? string.Empty : "********");
                        Log.Verbose("Server: {0}", xmlDBParams.Server);
                        Log.Verbose("UserAccount: {0}", xmlDBParams.UserAccount);
                        Log.Verbose("UseExistingDatabase: {0}", xmlDBParams.UseExistingDatabase);
                        Log.Verbose("UseSSL: {0}", xmlDBParams.UseSSL);

                        // Indexer assignment replaces the defaults seeded above, so after this
                        // block each of the eight keys holds the value read from the XML.
                        PropertyBag.Instance.Properties[_databaseParameters.PropertyKeys.AuthenticationType] = Convert.ToString(xmlDBParams.AuthenticationType);
                        PropertyBag.Instance.Properties[_databaseParameters.PropertyKeys.ConnectionString] = Convert.ToString(xmlDBParams.ConnectionString);
                        PropertyBag.Instance.Properties[_databaseParameters.PropertyKeys.DatabaseName] = Convert.ToString(xmlDBParams.DatabaseName);
                        PropertyBag.Instance.Properties[_databaseParameters.PropertyKeys.Password] = Convert.ToString(xmlDBParams.Password);
                        PropertyBag.Instance.Properties[_databaseParameters.PropertyKeys.Server] = Convert.ToString(xmlDBParams.Server);
                        PropertyBag.Instance.Properties[_databaseParameters.PropertyKeys.UserAccount] = Convert.ToString(xmlDBParams.UserAccount);
                        PropertyBag.Instance.Properties[_databaseParameters.PropertyKeys.UseExistingDatabase] = Convert.ToString(xmlDBParams.UseExistingDatabase);
                        PropertyBag.Instance.Properties[_databaseParameters.PropertyKeys.UseSSL] = Convert.ToString(xmlDBParams.UseSSL);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Error in executing SetDatabaseParametersProperties");
                    Log.Error(ex);
                    // Besides returning Failure, the shared status is set to FatalError so the
                    // failure is visible beyond this activity's result.
                    Status.Status = CSI.Core.Status.FatalError;
                    result = ActivityResult.Failure;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Indicates the database type.
    /// </summary>
    public enum DatabaseType
    {
        /// <summary>
        /// Sole member, and the value _databaseType starts with.
        /// </summary>
        AMDatabse
    }
}
