/*
 * Rewrites configuration files at install time, choosing the work from the first command-line
 * argument. When args[0] is one of the two bare file names in the constants below, the remaining
 * arguments are positional values that the Update methods write through ConfigFileManager, with
 * nested branches for an upgrade and a logging-level change. Any other args[0] is treated as the
 * path of a web or app config whose elements live in the .NET configuration v2.0 namespace. Main
 * stores that path in wcfile and a prefix mapping in xnm, then calls a chain of helpers that each
 * reload the file, add a section if it is missing and save, so each helper sees what the previous
 * one wrote. Progress and caught exceptions go to LogMessage.
 */
using System;
using System.Data.Sql;
using System.Data.Common;
using Microsoft.Win32;
using System.Xml;
using System.IO;
using System.Configuration;
using System.Net;
using System.Globalization;


namespace updateconfig
{
    class Program
    {
        /// <summary>
        /// These file-name constants also act as command selectors: Main compares args[0] against
        /// the first and third without regard to case, and WEB_CONFIG decides whether the web-only
        /// edits run.
        /// </summary>
        private const string RAMSERVER_CONFIG_FILE = "RAMServer.exe.config"; //This is the updated RAM configuration file
        private const string WEB_CONFIG = "web.config"; //This is the User Portal configuration file name
        private const string RAMSERVER_ISS_CONFIG_FILE = "RAMIntegrationServicesConfig.xml"; //This is the updated RAM integration bridge config file

        /// <summary>
        /// The folder constants are joined to the install directory with Path.Combine; for install
        /// directory C:\Inst the server folder becomes C:\Inst\Application Server and the image
        /// folder becomes C:\Inst\webclient\Content\images.
        /// </summary>
        private const string APP_SERVER = "Application Server"; //Sub folder of the RAM install folder for RAM server files
        private const string REPOSITORY = "Repository"; //Sub folder of the RAM install folder for the RAM Image and Video repository
        
        private const string USER_PORTAL = "webclient"; //Sub folder of the RAM install folder for RAM web portal files
        private const string CONTENT_IMAGES = "Content\\images"; //Sub folder of the User Portal folder for temporarily storing tasks images/video files

        //Template for the connection string
        private const string CONNECTION_STRING = "Data Source={0};Initial Catalog={1};Integrated Security={2};Encrypt={3};Max Pool Size=500;Pooling=True;";

        /// <summary>
        /// Reads args[0] before any other check, so at least one argument is required.
        /// </summary>
        static void Main(string[] args)
        {
            LogMessage("Argument 0 - " + args[0]);

            // Calling ToLower on both sides makes the match case-insensitive. Only the bare file
            // name matches: a full path ending in that name falls through to the generic config
            // branch below.
            if (args[0].ToLower().Equals(RAMSERVER_CONFIG_FILE.ToLower()))
            {
                UpdateRAMServerAndWebPortalConfig(args);
                return;
            }

            if (args[0].ToLower().Equals(RAMSERVER_ISS_CONFIG_FILE.ToLower()))
            {
                UpdateRAMServerISSConfig(args);
                return;
            }


            // Any other first argument is taken as the path of a config file. wcfile is the static
            // field that every helper below reloads from.
            wcfile = args[0];

            // A missing file ends the run quietly; only the argument logged above is recorded.
            if (File.Exists(wcfile) == false)
            {
                return;
            }
            
            // Setting the attributes to exactly Archive replaces all others, including ReadOnly,
            // so the repeated Save calls below can overwrite the file.
            File.SetAttributes(wcfile, FileAttributes.Archive);

            XmlDocument doc = new XmlDocument();
            doc.Load(wcfile);
            // The prefix configuration is bound to the .NET configuration v2.0 namespace. Every
            // //configuration:name query matches only elements in that namespace, so in a file
            // whose root declares no such default namespace these queries find nothing.
            xnm = new XmlNamespaceManager(doc.NameTable);
            xnm.AddNamespace("configuration", "http://schemas.microsoft.com/.NetConfiguration/v2.0");

            //Get the values passed in for the database connection string
            ExtractConnectionString();

            //determine if the file is web or app conf file
            string filename = Path.GetFileName(wcfile);

            // The comparison looks only at the file name and ignores case, so any path ending in
            // Web.Config gets the customErrors, globalization and machineKey edits. Other file
            // names go straight to the shared section additions.
            if(filename.Equals(WEB_CONFIG, StringComparison.CurrentCultureIgnoreCase))
            {
                //Update the customErrors section
                XmlNode customErrorsNode = doc.DocumentElement.SelectSingleNode("//configuration:customErrors", xnm);

                // customErrors is rewritten only when mode is Off and the element has no content.
                // After one run mode is On, so a second run does not add the entries again.
                if (customErrorsNode != null)
                {
                    string mode = customErrorsNode.Attributes["mode"].Value;
                    string innerXML = customErrorsNode.InnerXml;

                    if (mode.Equals("Off", StringComparison.CurrentCultureIgnoreCase) && String.IsNullOrEmpty(innerXML))
                    {
                        //Set the mode to On
                        customErrorsNode.Attributes["mode"].Value = "On";

                        //Set the defaultRedirect attribute
                        XmlAttribute defaultRedirectAttribute = doc.CreateAttribute("defaultRedirect");
                        defaultRedirectAttribute.Value = "~/accessdenied.aspx";
                        customErrorsNode.Attributes.Append(defaultRedirectAttribute);

                        //Add the inner error nodes for permission denied (code=403) and code 999
                        string customErrorTemplate = "<error statusCode=\"403\" redirect=\"~/AccessDenied.htm\"/>" +
                                                     "<error statusCode=\"999\" redirect=\"~/accessdenied.aspx\"/>";
                        
                        // The two error entries go in front of any existing inner markup; innerXML
                        // is empty in this branch, so the result is just the template.
                        customErrorsNode.InnerXml = customErrorTemplate + innerXML;

                        // This save must come before the helpers below run. Each of them reloads
                        // wcfile from disk, so an unsaved edit here would be lost when the first
                        // of them saves its own copy.
                        doc.Save(wcfile);
                    }
                }

                //Update the globalization section
                XmlNode globalizationNode = doc.DocumentElement.SelectSingleNode("//configuration:globalization", xnm);

                // globalization is searched for anywhere in the document. Only when none exists is
                // a culture="auto" entry inserted as the first child of system.web.
                if (globalizationNode == null)
                {
                    XmlNode systemWebNode = doc.DocumentElement.SelectSingleNode("//configuration:system.web", xnm);

                    string innerXML = systemWebNode.InnerXml;
                    string globalizationTemplate = "<globalization culture=\"auto\" uiCulture=\"auto\" />";

                    systemWebNode.InnerXml = globalizationTemplate + innerXML;

                    doc.Save(wcfile);
                }

                // AddFIPSNode reloads the file, so it sees both edits saved above.
                AddFIPSNode();
            }

            // These calls run for web and app configs alike and come in pairs. Each Add...Node
            // call creates an empty element only when it is missing, and the following
            // AddInnerXML... call fills an element only when it is completely empty. A newly
            // created element therefore gets its default content, while an existing populated one
            // is left untouched.
            AddNodeToConfigSection("sectionGroup", "system.web.extensions", "System.Web.Configuration.SystemWebExtensionsSectionGroup, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
            AddInnerXMLToConfigSectionNode("system.web.extensions");
            AddNodeToConfiguration("system.webServer");
            AddInnerXMLToConfiguration("system.webServer");
            AddNodeToConfiguration("system.web.extensions");
            AddInnerXMLToConfiguration("system.web.extensions");
            // These three helpers check for pages, assemblies and httpHandlers independently, and
            // each one loads and saves the file on its own.
            AddInnerXMLToSystemWeb();
            AddInnerXMLToAssemblies();
            AddInnerXMLToHTTPHandlers();
        }

        /// <summary>
        /// Extract the instance name from the passed in data source (i.e. localhost\Instance or machine name\Instance) and write the value to the registry
        /// </summary>
        static void ExtractConnectionString()
        {
            // The file is loaded fresh here but only read; this method never saves it.
            XmlDocument doc = new XmlDocument();
            doc.Load(wcfile);

            //Get the value of the connection string from the configuration file that was passed in
            XmlNode connectionStringNode = doc.DocumentElement.SelectSingleNode("//configuration:add[@key='ConnectionString']", xnm);

            // The value attribute of the first add element with key ConnectionString, at any
            // depth, is used. Without such an element the registry is not touched.
            if (connectionStringNode != null)
            {
                string connectionString = connectionStringNode.Attributes["value"].Value;

                DbConnectionStringBuilder connBuilder = new DbConnectionStringBuilder();
                // DbConnectionStringBuilder parses the key=value pairs and looks keys up without
                // regard to case, so a Data Source entry in the file matches the lowercase key
                // used here.
                connBuilder.ConnectionString = connectionString;

                string dataSource = (string)connBuilder["data source"];

                // Splitting on the backslash separates host and instance: "DBHOST\INST1" gives
                // ["DBHOST", "INST1"], while a plain "DBHOST" gives a single element.
                string[] dataSourceNodes = dataSource.Split('\\');

                //Write the extracted bits into the registry
                RegistryKey rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Alvovio\\ResponseAssessmentServer\\RAMServer", true);    

                // OpenSubKey returns null when the key does not exist, and then nothing is
                // written. The key is opened for writing under HKEY_LOCAL_MACHINE, so the caller
                // needs rights to change it.
                if (rk != null)
                {
                    try
                    {
                        // Only a data source with exactly one backslash writes SQLInstance;
                        // "DBHOST" and "A\B\C" write nothing.
                        if (dataSourceNodes.Length == 2)
                        {
                            rk.SetValue("SQLInstance", dataSourceNodes[1]);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed registry write is reported on the console, not through
                        // LogMessage, and does not stop Main.
                        Console.WriteLine(ex.Message);
                    }
                    finally
                    {
                        // Close runs on both paths, so the handle is released even after a failed
                        // write.
                        rk.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Registers the asp tag prefix for the System.Web.Extensions controls only when the file
        /// has no pages element anywhere. An existing pages element stops the insertion, even if it
        /// lacks that registration.
        /// </summary>
        static void AddInnerXMLToSystemWeb()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(wcfile);

            XmlNode pages = doc.DocumentElement.SelectSingleNode("//configuration:pages", xnm);

            if (pages == null)
            {
                XmlNode systemWeb = doc.DocumentElement.SelectSingleNode("//configuration:system.web", xnm);
                string systemWebInnerXML = systemWeb.InnerXml;

                string pagesNodesInnerXML = "<pages>" +
                                            "<controls>" +
                                            "<add tagPrefix=\"asp\" namespace=\"System.Web.UI\" assembly=\"System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35\"/>" +
                                            "</controls>" +
                                            "</pages>";
                // The new pages block becomes the first child of system.web, ahead of the existing
                // children.
                systemWeb.InnerXml = pagesNodesInnerXML + systemWebInnerXML;
                doc.Save(wcfile);
            }
        }

        /// <summary>
        /// Works only on an existing assemblies element; when there is none, nothing is created.
        /// </summary>
        static void AddInnerXMLToAssemblies()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(wcfile);

            XmlNode assemblies = doc.DocumentElement.SelectSingleNode("//configuration:assemblies", xnm);

            if (assemblies != null)
            {
                XmlNode addAssemblyNode = doc.DocumentElement.SelectSingleNode("//configuration:assemblies", xnm);
                string addAssemblyNodeInnerXML = addAssemblyNode.InnerXml;

                // The check is a plain substring test on the inner markup. Any existing reference
                // containing System.Web.Extensions, including the Design assembly, counts as
                // present and stops both entries from being appended.
                if (!addAssemblyNodeInnerXML.Contains("System.Web.Extensions"))
                {
                    string addAssemblyNodeTemplate = "<add assembly=\"System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31BF3856AD364E35\"/>" +
                                                     "<add assembly=\"System.Web.Extensions.Design, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31BF3856AD364E35\"/>";
                    addAssemblyNode.InnerXml = addAssemblyNodeInnerXML + addAssemblyNodeTemplate;
                    doc.Save(wcfile);
                }
            }
        }

        /// <summary>
        /// An absent httpHandlers element triggers adding both httpHandlers and httpModules. If
        /// httpHandlers already exists, httpModules is not added here, even when it is missing.
        /// </summary>
        static void AddInnerXMLToHTTPHandlers()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(wcfile);

            XmlNode httpHandlers = doc.DocumentElement.SelectSingleNode("//configuration:httpHandlers", xnm);

            if (httpHandlers == null)
            {
                XmlNode systemWeb = doc.DocumentElement.SelectSingleNode("//configuration:system.web", xnm);
                string systemWebInnerXML = systemWeb.InnerXml;

                string httpHandlersNodesInnerXML = "<httpHandlers>" +
                                                   "<remove verb=\"*\" path=\"*.asmx\"/>" +
                                                   "<add verb=\"*\" path=\"*.asmx\" validate=\"false\" type=\"System.Web.Script.Services.ScriptHandlerFactory, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35\"/>" +
                                                   "<add verb=\"*\" path=\"*_AppService.axd\" validate=\"false\" type=\"System.Web.Script.Services.ScriptHandlerFactory, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35\"/>" +
                                                   "<add verb=\"GET,HEAD\" path=\"ScriptResource.axd\" type=\"System.Web.Handlers.ScriptResourceHandler, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35\" validate=\"false\"/>" +
                                                   "</httpHandlers>" +
                                                   "<httpModules>" +
                                                   "<add name=\"ScriptModule\" type=\"System.Web.Handlers.ScriptModule, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35\" />" +
                                                   "</httpModules>";
                // Unlike the pages and globalization blocks, these blocks are appended after the
                // existing system.web content.
                systemWeb.InnerXml = systemWebInnerXML + httpHandlersNodesInnerXML;
                doc.Save(wcfile);
            }
        }

        /// <summary>
        /// Builds its own namespace manager with the same prefix mapping as xnm, so its queries
        /// match the same elements. A machineKey element is appended to system.web only when none
        /// exists anywhere in the file.
        /// </summary>
        static void AddFIPSNode()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(wcfile);

            XmlNamespaceManager namespaceManager = new XmlNamespaceManager(doc.NameTable);
            namespaceManager.AddNamespace("configuration", "http://schemas.microsoft.com/.NetConfiguration/v2.0");

            XmlNode machineKey = doc.DocumentElement.SelectSingleNode("//configuration:machineKey", namespaceManager);

            if (machineKey == null)
            {
                XmlNode systemWeb = doc.DocumentElement.SelectSingleNode("//configuration:system.web", namespaceManager);
                string systemWebInnerXML = systemWeb.InnerXml;

                string machineKeyNode = "<machineKey validationKey=\"AutoGenerate,IsolateApps\" decryptionKey=\"AutoGenerate,IsolateApps\" validation=\"3DES\" decryption=\"3DES\"/>";
              
                systemWeb.InnerXml = systemWebInnerXML + machineKeyNode;
                doc.Save(wcfile);
            }
        }

        /// <summary>
        /// Presence is tested by looking for a sectionGroup with the given name, whatever nodeType
        /// is passed. nodeName is placed between single quotes in the XPath.
        /// </summary>
        static void AddNodeToConfigSection(String nodeType, String nodeName, String nodeValue)
        {
            string xpath = "//configuration:sectionGroup[@name='" + nodeName + "']";

            XmlDocument doc = new XmlDocument();
            doc.Load(wcfile);

            XmlNode systemWebExtensions = doc.DocumentElement.SelectSingleNode(xpath, xnm);

            if (systemWebExtensions == null)
            {
                XmlNode configSections = doc.DocumentElement.SelectSingleNode("//configuration:configSections", xnm);

                // The element is created in the configuration v2.0 namespace, so the
                // //configuration: queries, including the one in AddInnerXMLToConfigSectionNode,
                // can find it afterwards.
                XmlNode newElement = doc.CreateNode("element", nodeType, "http://schemas.microsoft.com/.NetConfiguration/v2.0");

                XmlAttribute name = doc.CreateAttribute("name");
                name.Value = nodeName;
                newElement.Attributes.Append(name);

                XmlAttribute type = doc.CreateAttribute("type");
                type.Value = nodeValue;
                newElement.Attributes.Append(type);

                // The new declaration becomes the last child of the first configSections element.
                configSections.AppendChild(newElement);

                doc.Save(wcfile);
            }
        }

        /// <summary>
        /// Fills the named sectionGroup with the scripting and webServices section declarations.
        /// </summary>
        static void AddInnerXMLToConfigSectionNode(String nodeName)
        {
            string xpath = "//configuration:sectionGroup[@name='" + nodeName + "']";

            XmlDocument doc = new XmlDocument();
            doc.Load(wcfile);

            XmlNode systemWebExtensions = doc.DocumentElement.SelectSingleNode(xpath, xnm);

            if (systemWebExtensions != null)
            {
                string systemWebExtensionsInnerXML = systemWebExtensions.InnerXml;

                // A length of zero means no children, text or whitespace at all. A group just
                // created by AddNodeToConfigSection qualifies, while any existing content, even a
                // comment, leaves the group untouched.
                if (systemWebExtensionsInnerXML.Length == 0)
                {
                    string innerXML = "<sectionGroup name=\"scripting\" type=\"System.Web.Configuration.ScriptingSectionGroup, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35\">" +
                                        "<section name=\"scriptResourceHandler\" type=\"System.Web.Configuration.ScriptingScriptResourceHandlerSection, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35\" requirePermission=\"false\" />" +
                                        "<sectionGroup name=\"webServices\" type=\"System.Web.Configuration.ScriptingWebServicesSectionGroup, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31BF3856AD364E35\">" +
                                        "<section name=\"jsonSerialization\" type=\"System.Web.Configuration.ScriptingJsonSerializationSection, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31BF3856AD364E35\" requirePermission=\"false\" />" +
                                        "<section name=\"authenticationService\" type=\"System.Web.Configuration.ScriptingAuthenticationServiceSection, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31BF3856AD364E35\" requirePermission=\"false\" />" +
                                        "</sectionGroup>" +
                                        "</sectionGroup>";

                    systemWebExtensions.InnerXml = innerXML + systemWebExtensionsInnerXML;

                    doc.Save(wcfile);
                }
            }
        }

        /// <summary>
        /// The // query matches the element at any depth, not only directly under the root. When
        /// none is found, an empty element in the configuration namespace is appended as the last
        /// child of the root.
        /// </summary>
        static void AddNodeToConfiguration(String nodeName)
        {
            string xpath = "//configuration:" + nodeName;

            XmlDocument doc = new XmlDocument();
            doc.Load(wcfile);

            XmlNode node = doc.DocumentElement.SelectSingleNode(xpath, xnm);

            if (node == null)
            {
                XmlNode newElement = doc.CreateNode("element", nodeName, "http://schemas.microsoft.com/.NetConfiguration/v2.0");

                doc.DocumentElement.AppendChild(newElement);

                doc.Save(wcfile);
            }

        }
        
        /// <summary>
        /// Uses the same emptiness rule as AddInnerXMLToConfigSectionNode: only an element whose
        /// inner markup has zero length is filled.
        /// </summary>
        static void AddInnerXMLToConfiguration(String nodeName)
        {
            string xpath = "//configuration:" + nodeName;

            XmlDocument doc = new XmlDocument();
            doc.Load(wcfile);

            XmlNode systemWebServer = doc.DocumentElement.SelectSingleNode(xpath, xnm);

            if (systemWebServer != null)
            {
                string systemWebServerInnerXML = systemWebServer.InnerXml;

                if (systemWebServerInnerXML.Length == 0)
                {
                    String innerXML;

                    // The comparison is exact and case-sensitive. Every other name, which in Main
                    // means system.web.extensions, receives the scripting block instead.
                    if (nodeName.Equals("system.webServer"))
                    {
                        innerXML = "<validation validateIntegratedModeConfiguration=\"false\" /><modules>" +
                            "<add name=\"ScriptModule\" preCondition=\"integratedMode\" type=\"System.Web.Handlers.ScriptModule, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35\" />" +
                            "</modules>" +
                            "<handlers>" +
                            "<remove name=\"WebServiceHandlerFactory-Integrated\" />" +
                            "<add name=\"ScriptHandlerFactory\" verb=\"*\" path=\"*.asmx\" preCondition=\"integratedMode\" type=\"System.Web.Script.Services.ScriptHandlerFactory, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35\" />" +
                            "<add name=\"ScriptHandlerFactoryAppServices\" verb=\"*\" path=\"*_AppService.axd\" preCondition=\"integratedMode\" type=\"System.Web.Script.Services.ScriptHandlerFactory, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35\" />" +
                            "<add name=\"ScriptResource\" preCondition=\"integratedMode\" verb=\"GET,HEAD\" path=\"ScriptResource.axd\" type=\"System.Web.Handlers.ScriptResourceHandler, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35\" />" +
                            "</handlers>";
                        
                    }
                    else
                    {
                        innerXML = @"<scripting><webServices><authenticationService enabled=""true"" /><jsonSerialization maxJsonLength=""5000000"">" +
                            @"</jsonSerialization></webServices><scriptResourceHandler enableCompression=""true"" enableCaching=""true"" /></scripting>";
                    }
                    // The template goes in front of the existing content, which is empty in this
                    // branch, so the element ends up holding only the template.
                    systemWebServer.InnerXml = innerXML + systemWebServerInnerXML;

                    doc.Save(wcfile);
                }
            }
        }

        /// <summary>
        /// Appends each message to a log file whose name carries the current UTC time to the
        /// second. Calls within the same second share one file, and later calls start new files;
        /// each line is stamped with local time. Any failure, such as a missing folder, is
        /// swallowed, so logging never interrupts the caller.
        /// </summary>
        static void LogMessage(string message)
        {
            try
            {
                StreamWriter writer = new StreamWriter(@"C:\Documents and Settings\All Users\Application Data\Alvovio.CSM\Logs\CCSAMInstallerLog." + DateTime.UtcNow.ToString("yyyyMMddHHmmss") + ".csv", true);
                writer.WriteLine(DateTime.Now + " - " + message);
                writer.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// After the file name, args[1] is either the word upgrade or updatelogging, which hands
        /// off to another method, or the install directory. In the install case args[2] to args[9]
        /// hold data source, catalog, integrated security, email type, email server, SMTP port,
        /// database SSL flag and website SSL flag.
        /// </summary>
        static void UpdateRAMServerAndWebPortalConfig(String[] args)
        {
            // Every failure below, including too few arguments, a missing file or an unparsable
            // flag, is caught and only logged. Changes already saved stay on disk.
            try
            {
                if (args[1].ToLower().Equals("upgrade"))
                {
                    UpdateRAMServerConfigUpgrade(args);
                    return; //done with the upgrade
                }

                if (args[1].ToLower().Equals("updatelogging"))
                {
                    UpdateRAMServerConfigLogger(args);
                    return; //done with the logging update
                }

                string installDir = args[1];
                string dataSource = args[2];
                string initialCatalog = args[3];
                string integratedSecurity = args[4];
                string emailType = args[5];
                string emailServer = args[6];
                string serverPort = args[7];
                string DBUseSSL = args[8];
                string WebSiteUseSSL = args[9];

                LogMessage(String.Format("UpdateRAMServerConfig - installDir: {0} datasource: {1} initialCatalog: {2} integratedSecurity: {3} emailType: {4} emailServer: {5} emailPort: {6} DBUseSSL: {7} WebSiteUseSSL: {8}", installDir, dataSource, initialCatalog, integratedSecurity, emailType, emailServer, serverPort, DBUseSSL, WebSiteUseSSL));

                string RAM_SERVER_DIR = Path.Combine(installDir, APP_SERVER);
                string USER_POARTAL_DIR = Path.Combine(installDir, USER_PORTAL);
                string REPOSITORY_DIR = Path.Combine(installDir, REPOSITORY);
                string USER_POARTAL_CONTENT_IMAGES_DIR = Path.Combine(USER_POARTAL_DIR, CONTENT_IMAGES);

                // Both files are loaded here, before any edit. ConfigFileManager saves after each
                // call, so each UpdateAttribute below is written to disk at once.
                ConfigFileManager ram_config = new ConfigFileManager(Path.Combine(RAM_SERVER_DIR, RAMSERVER_CONFIG_FILE));
                ConfigFileManager web_config = new ConfigFileManager(Path.Combine(USER_POARTAL_DIR, WEB_CONFIG));

                string integrationBridgeDirectory = Path.Combine(RAM_SERVER_DIR, RAMSERVER_ISS_CONFIG_FILE);

                // For evidence polling interval
                string tmpEvidenceStartTimeSeed = "12:00 AM";
                string cultureShortTimePattern = CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
                // The seed is parsed with the current culture into today's midnight, then
                // formatted with that culture's short time pattern. Under en-US, for example, the
                // stored value stays 12:00 AM.
                DateTime tmpStartTime = DateTime.Parse(tmpEvidenceStartTimeSeed);
                string evidenceStartTime = tmpStartTime.ToString(cultureShortTimePattern);
                string evidenceInterval = "1440";

                // UpdateAttribute changes only an attribute that already exists on the selected
                // node. These XPaths have no prefix, so they match only elements without a
                // namespace.
                ram_config.UpdateAttribute("configuration/appSettings/add[@key='StartTime']", "value", evidenceStartTime);
                ram_config.UpdateAttribute("configuration/appSettings/add[@key='Interval']", "value", evidenceInterval);

                //Update the Integration Bridge data file physical location in the RAM config file
                ram_config.UpdateAttribute("configuration/ConfigurationSettings", "Location", integrationBridgeDirectory);

                //Update the database connection string
                string connectionString = String.Format(CONNECTION_STRING, dataSource, initialCatalog, integratedSecurity, DBUseSSL);
                // With data source DBHOST\INST1, catalog AppDb, integrated security True and SSL
                // False, the template gives "Data Source=DBHOST\INST1;Initial
                // Catalog=AppDb;Integrated Security=True;Encrypt=False;Max Pool
                // Size=500;Pooling=True;". That string is written to both the appSettings key and
                // the named connection string.
                ram_config.UpdateAttribute("configuration/appSettings/add[@key='ConnectionString']", "value", connectionString);
                ram_config.UpdateAttribute("configuration/connectionStrings/add[@name='RAMDBConnection']", "connectionString", connectionString);

                // Hostname receives the NetBIOS name of the local computer, taken from
                // Environment.MachineName.
                ram_config.UpdateAttribute("configuration/appSettings/add[@key='Hostname']", "value", GetMachineName());

                //Update the email settings
                ram_config.UpdateAttribute("configuration/appSettings/add[@key='EmailServiceType']", "value", emailType);
                ram_config.UpdateAttribute("configuration/appSettings/add[@key='EmailServiceInfo']", "value", emailServer);
                ram_config.UpdateAttribute("configuration/appSettings/add[@key='SMTPServerPort']", "value", serverPort);

                LogMessage("UpdateRAMServerConfig - Updated the file: RAMServer.exe.config");
                LogMessage("UpdateRAMServerConfig - Updated the file: web.config");
                LogMessage("Repository Path: " + REPOSITORY_DIR);
                LogMessage("User portal content image path: " + USER_POARTAL_CONTENT_IMAGES_DIR);

                //Update the web.config of the User Portal
                web_config.UpdateAttribute("configuration/connectionStrings/add[@name='RAMDBConnection']", "connectionString", connectionString);
                // The web config receives the same connection string as the server config, plus
                // the repository and image folder paths derived above.
                web_config.UpdateAttribute("configuration/appSettings/add[@key='RepositoryPath']", "value", REPOSITORY_DIR);
                web_config.UpdateAttribute("configuration/appSettings/add[@key='ContentImagesPath']", "value", USER_POARTAL_CONTENT_IMAGES_DIR);


                //In the case of SSL being activated, update the User Portal web config
                if (bool.Parse(WebSiteUseSSL))
                {
                    // bool.Parse accepts only true or false, in any letter case. Other text throws
                    // and lands in the catch, after the updates above have already been saved.
                    LogMessage("Updating webconfig for SSL requirement of website");
                    // Each element is appended before its attribute is set, because AddAttribute
                    // finds the node by path. AddElement appends unconditionally, while
                    // AddAttribute leaves an attribute that already exists untouched; each path
                    // resolves to the first matching node.
                    web_config.AddElement("configuration/system.web", "httpCookies");
                    web_config.AddAttribute("configuration/system.web/httpCookies", "requireSSL", "true");
                    web_config.AddElement("configuration/system.serviceModel/bindings/webHttpBinding/binding", "security");
                    web_config.AddAttribute("configuration/system.serviceModel/bindings/webHttpBinding/binding/security", "mode", "Transport");
                    web_config.AddElement("configuration/system.serviceModel/bindings/webHttpBinding/binding/security", "transport");
                    web_config.AddAttribute("configuration/system.serviceModel/bindings/webHttpBinding/binding/security/transport", "clientCredentialType", "Windows");
                }
            }
            catch (Exception ex)
            {
                LogMessage("Exception in UpdateRAMServerConfig: " + ex);
            }
        }

        /// <summary>
        /// Expects args[1] to be updatelogging, args[2] the install directory, args[3] a severity
        /// name that is only logged, and args[4] the value written to the fixed
        /// Log.FileLogger.Severity key.
        /// </summary>
        static void UpdateRAMServerConfigLogger(String[] args)
        {
            try
            {
                string installDir = args[2];
                string logFileLoggerSeverityName = args[3];
                string logFileLoggerSeverityValue = args[4];
                
                LogMessage(String.Format("UpdateRAMServerConfigLogger - installDir: {0}, Log.FileLogger.Severity Name: {1}, LogFileLoggerSeverityLevel: {2}", installDir, logFileLoggerSeverityName, logFileLoggerSeverityValue));

     
                string RAM_SERVER_DIR = Path.Combine(installDir, APP_SERVER);


                ConfigFileManager ram_config = new ConfigFileManager(Path.Combine(RAM_SERVER_DIR, RAMSERVER_CONFIG_FILE));

                ram_config.UpdateAttribute("configuration/logging/add[@key='Log.FileLogger.Severity']", "value", logFileLoggerSeverityValue);

                LogMessage("UpdateRAMServerConfigLogger - Updated the file: RAMServer.exe.config");
            }
            catch (Exception ex)
            {
                LogMessage("Exception in UpdateRAMServerConfigLogger: " + ex);
            }
            
        }

        /// <summary>
        /// Expects args[1] to be upgrade and args[2] the install directory.
        /// </summary>
        static void UpdateRAMServerConfigUpgrade(String[] args)
        {
            try
            {
                string installDir = args[2];

                LogMessage(String.Format("UpdateRAMServerConfigUpgrade - installDir: {0}", installDir));

                string RAM_SERVER_DIR = Path.Combine(installDir, APP_SERVER);

                string ramConfigFile = Path.Combine(RAM_SERVER_DIR, RAMSERVER_CONFIG_FILE);
                // DeleteNameSpace rewrites the file before anything else. The additions below run
                // only when the namespaced root tag was found, so a file already converted by an
                // earlier run is left as it is.
                bool hasTheNameSpaceInTheConfigFile = DeleteNameSpace(ramConfigFile);

                string ISS_CONFIG_FILE = Path.Combine(RAM_SERVER_DIR, RAMSERVER_ISS_CONFIG_FILE);

                if (hasTheNameSpaceInTheConfigFile)
                {

                    XmlDocument doc = new XmlDocument();
                    doc.Load(ramConfigFile);

                    // With the namespace removed, plain XPaths without a prefix match the
                    // elements.
                    XmlNode node = doc.DocumentElement.SelectSingleNode("//configuration/configSections");
                    string nodeInnerXML = node.InnerXml;
                    string elementToAdd = "<section name=\"ConfigurationSettings\" type=\"Alvovio.CCS.Configuration.SettingsConfigSection, Alvovio.CCS.Configuration\" />" +
                                          "<section name=\"system.directoryservices\" type=\"System.DirectoryServices.SearchWaitHandler, System.DirectoryServices, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a\" />";

                    // The two section declarations are placed ahead of the existing ones inside
                    // configSections and saved immediately, so the file on disk reflects each
                    // step.
                    node.InnerXml = elementToAdd + nodeInnerXML;
                    doc.Save(ramConfigFile);

                    node = doc.DocumentElement.SelectSingleNode("configuration/system.directoryservices");

                    // When the lookup returns nothing, a system.directoryservices block that turns
                    // on waiting for paged search data is appended at the end of the root.
                    if (node == null)
                    {
                        node = doc.DocumentElement.SelectSingleNode("//configuration");

                        nodeInnerXML = node.InnerXml;
                        elementToAdd = "<system.directoryservices><DirectorySearcher waitForPagedSearchData=\"true\" /></system.directoryservices>";

                        node.InnerXml = nodeInnerXML + elementToAdd;

                        doc.Save(ramConfigFile);
                    }

                    node = doc.DocumentElement.SelectSingleNode("configuration/ConfigurationSettings");

                    if (node == null)
                    {
                        node = doc.DocumentElement.SelectSingleNode("//configuration");

                        nodeInnerXML = node.InnerXml;
                        // Location is the file named by RAMSERVER_ISS_CONFIG_FILE inside the
                        // server folder, for example C:\Inst\Application Server\ followed by that
                        // name for install directory C:\Inst.
                        elementToAdd = "<ConfigurationSettings Store=\"XmlFile\" Location=\"" + ISS_CONFIG_FILE + "\" />";

                        node.InnerXml = nodeInnerXML + elementToAdd;

                        doc.Save(ramConfigFile);
                    }

                    node = doc.DocumentElement.SelectSingleNode("//configuration/appSettings");
                    nodeInnerXML = node.InnerXml;

                    // Six fixed appSettings entries and one holding the current machine name are
                    // appended after the existing entries.
                    elementToAdd = "<add key=\"MaxImageFileSizeInMB\" value=\"1.0\" />" +
                                    "<add key=\"MaxVideoFileSizeInMB\" value=\"10.0\" />" +
                                    "<add key=\"PurgeIntervalNonPublishedImages\" value=\"30\" />" +
                                    "<add key=\"PurgeIntervalNotUsedImages\" value=\"1\" />" +
                                    "<add key=\"RootUriPath\" value=\"/RAMServices\" />" +
                                    "<add key=\"ServerSPN\" value=\"Alvovio.CSM.RAMServer\" />" +
                                    "<add key=\"Hostname\" value=\"" + GetMachineName() + "\" />";

                    node.InnerXml = nodeInnerXML + elementToAdd;

                    doc.Save(ramConfigFile);

                    // ConfigFileManager is created only after the save above, so it loads the
                    // updated file. The two comments are appended in this order at the end of
                    // appSettings, and each is followed by a save.
                    ConfigFileManager ram_config = new ConfigFileManager(ramConfigFile);
                    ram_config.AddComment("configuration/appSettings", "Entries for when and how frequent to trigger: Evidence Generation and Purge");
                    ram_config.AddComment("configuration/appSettings", "In Minutes");
                }
            }
            catch (Exception ex)
            {
                LogMessage("Exception in UpdateRAMServerConfig: " + ex);
            }
        }

        /// <summary>
        /// Copies the file line by line to a .Temp sibling, then deletes the original and renames
        /// the copy into its place, so the file is rewritten even when nothing changes. Returns
        /// true when any line contained the root tag with the .NET configuration v2.0 default
        /// namespace.
        /// </summary>
        static bool DeleteNameSpace(string configFileName)
        {
            bool hasTheNameSpaceInTheConfigFile = false;

            StreamReader reader = new StreamReader(configFileName);
            StreamWriter writer = new StreamWriter(configFileName + ".Temp");

            string line = string.Empty;
            
            while ((line = reader.ReadLine()) != null)
            {
                // The match is literal: the exact attribute text in double quotes, with no other
                // attributes on the tag. A matching line is replaced whole by a bare
                // <configuration>, dropping anything else on that line.
                if (line.Contains("<configuration xmlns=\"http://schemas.microsoft.com/.NetConfiguration/v2.0\">"))
                {
                    writer.WriteLine("<configuration>");
                    hasTheNameSpaceInTheConfigFile = true;
                }
                else
                {
                    writer.WriteLine(line);
                } 
            }

            // Both streams are closed before the delete and move, since an open handle on either
            // file would block those calls.
            reader.Close();
            writer.Close();

            File.Delete(configFileName);
            // File.Move fails when the target already exists, which is why the original is deleted
            // first.
            File.Move(configFileName + ".Temp", configFileName);

            return hasTheNameSpaceInTheConfigFile;
        }

        /// <summary>
        /// Expects args[1] to be the install directory and args[2] the port written to the HTTPS
        /// protocol entry of the integration services file.
        /// </summary>
        static void UpdateRAMServerISSConfig(String[] args)
        {
            try
            {
                string installDir = args[1];
                string certificatePort = args[2];

                LogMessage(String.Format("UpdateRAMServerISSConfig - installDir: {0}, certificatePort: {1}", installDir, certificatePort));

                string RAM_SERVER_DIR = Path.Combine(installDir, APP_SERVER);

                ConfigFileManager ram_iss_config = new ConfigFileManager(Path.Combine(RAM_SERVER_DIR, RAMSERVER_ISS_CONFIG_FILE));

                // The bridge folder gets a trailing backslash, as in C:\Inst\Application Server\.
                // UpdateAttributeMerge prepends it only when the existing Value does not already
                // contain the folder; an empty Value becomes exactly this string. A Value that
                // already names the folder stays unchanged, so repeated runs do not add it twice.
                string integrationBridgeDirectory = RAM_SERVER_DIR + @"\";

                //Update the Integration Bridge path
                ram_iss_config.UpdateAttributeMerge("Alvovio/Configuration/Components/Component[@Uri='http://www.alvovio.com/CSM/Components/Infrastructure/RAMServer/IntegrationBridges/RAMServices']/Properties/Property[@Key='IntegrationBridge']", "Value", integrationBridgeDirectory, RAM_SERVER_DIR);

                //Update the certificate port value
                ram_iss_config.UpdateAttribute("Alvovio/Configuration/Components/Component[@Uri='http://www.alvovio.com/CSM/Components/Infrastructure/RAMServer/IntegrationServices/BridgeManager/Protocols/HTTPS']/Properties/Property[@Key='Port']", "Value", certificatePort);

                // Sets Name only on the first Host element the path matches.
                ram_iss_config.UpdateAttribute("Alvovio/Configuration/Hosts/Host", "Name", GetMachineName());

                LogMessage("UpdateRAMServerISSConfig - Updated the file: RAMIntegrationServicesConfig.xml");
            }
            catch (Exception ex)
            {
                LogMessage("Exception in UpdateRAMServerISSConfig: " + ex);
            }
        }

        /// <summary>
        /// Returns the NetBIOS name of the local computer.
        /// </summary>
        static string GetMachineName()
        {
            return Environment.MachineName;
        }

        /// <summary>
        /// Resolves the local host name through DNS and returns the first address in the order the
        /// resolver lists them, which may be IPv4 or IPv6. Returns an empty string when the list is
        /// empty; a resolution failure throws to the caller.
        /// </summary>
        static string GetMachineIPAddress()
        {
            string ipAddress = string.Empty;
            string hostIPAddress = string.Empty;

            ipAddress = Dns.GetHostName();

            IPHostEntry ipHostEntries = Dns.GetHostEntry(ipAddress);

            IPAddress[] ipAddresses = ipHostEntries.AddressList;

            if (ipAddresses != null && ipAddresses.Length > 0)
            {
                hostIPAddress = ipAddresses[0].ToString();
            }

            return hostIPAddress;
        }

        /// <summary>
        /// Main assigns this path before calling any helper. Every web and app config helper
        /// reloads and saves it, so none of them may run before Main sets it.
        /// </summary>
        static string wcfile;
        /// <summary>
        /// Bound to the configuration prefix in Main and used for the //configuration: queries of
        /// every helper except AddFIPSNode, which builds its own manager.
        /// </summary>
        static XmlNamespaceManager xnm;
    }
}
