/*
 * Each test writes a minimal config under a temp install folder, runs updateconfig.exe with one
 * mode's argument shape, and reloads the file to check it by XPath. The arguments select the mode:
 * the server config name with install details, the word upgrade or updatelogging, the integration
 * services config name, or any other file path. Attr throws when a node or attribute is missing,
 * so a write that didn't happen fails the test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Xunit;

namespace RAM.Tests
{
    /// <summary>updateconfig's five modes, each on config files shaped like the ones the installer hands it.</summary>
    public class UpdateConfigTests
    {
        /// <summary>
        /// The old .NET 2.0 configuration namespace, used to build upgrade input and to query a
        /// config that keeps it.
        /// </summary>
        const string V2 = "http://schemas.microsoft.com/.NetConfiguration/v2.0";

        /// <summary>
        /// Creates and returns the "Application Server" folder where the tests place the server
        /// configs.
        /// </summary>
        static string AppServer(string install)
        {
            string dir = Path.Combine(install, "Application Server");
            Directory.CreateDirectory(dir);
            return dir;
        }

        static XmlDocument Load(string path)
        {
            var doc = new XmlDocument();
            doc.Load(path);
            return doc;
        }

        static string Attr(XmlDocument doc, string xpath, string name)
        {
            // Throws if the node or the attribute is absent, since neither lookup result is
            // checked for null.
            return doc.SelectSingleNode(xpath).Attributes[name].Value;
        }

        [Fact]
        public void FreshInstallWritesConnectionEmailAndPathsIntoBothConfigs()
        {
            string install = Run.TempDir();
            File.WriteAllText(Path.Combine(AppServer(install), "RAMServer.exe.config"),
                "<configuration><appSettings><add key='StartTime' value=''/><add key='Interval' value=''/><add key='ConnectionString' value=''/>" +
                "<add key='Hostname' value=''/><add key='EmailServiceType' value=''/><add key='EmailServiceInfo' value=''/><add key='SMTPServerPort' value=''/></appSettings>" +
                "<connectionStrings><add name='RAMDBConnection' connectionString=''/></connectionStrings><ConfigurationSettings Location=''/></configuration>");
            Directory.CreateDirectory(Path.Combine(install, "webclient"));
            File.WriteAllText(Path.Combine(install, "webclient", "web.config"),
                "<configuration><appSettings><add key='RepositoryPath' value=''/><add key='ContentImagesPath' value=''/></appSettings>" +
                "<connectionStrings><add name='RAMDBConnection' connectionString=''/></connectionStrings><system.web/>" +
                "<system.serviceModel><bindings><webHttpBinding><binding/></webHttpBinding></bindings></system.serviceModel></configuration>");

            var run = Run.Start("updateconfig.exe", install, null, "RAMServer.exe.config", install, "SQLBOX\\INST1", "RAM_DB", "True", "SMTP", "mail.example.test", "25", "False", "True");

            Assert.Equal(0, run.ExitCode);
            // The connection string built from the instance, the database and the two flags, plus
            // fixed pool settings; both the appSettings key and the connectionStrings entry
            // receive it.
            const string cs = "Data Source=SQLBOX\\INST1;Initial Catalog=RAM_DB;Integrated Security=True;Encrypt=False;Max Pool Size=500;Pooling=True;";
            var ram = Load(Path.Combine(install, "Application Server", "RAMServer.exe.config"));
            Assert.Equal(cs, Attr(ram, "configuration/appSettings/add[@key='ConnectionString']", "value"));
            Assert.Equal(cs, Attr(ram, "configuration/connectionStrings/add[@name='RAMDBConnection']", "connectionString"));
            // Interval becomes 1440 and Hostname this machine's name, although neither value was
            // passed.
            Assert.Equal("1440", Attr(ram, "configuration/appSettings/add[@key='Interval']", "value"));
            Assert.Equal(Environment.MachineName, Attr(ram, "configuration/appSettings/add[@key='Hostname']", "value"));
            Assert.Equal("mail.example.test", Attr(ram, "configuration/appSettings/add[@key='EmailServiceInfo']", "value"));
            Assert.Equal("25", Attr(ram, "configuration/appSettings/add[@key='SMTPServerPort']", "value"));
            // Location points at the integration services config inside "Application Server".
            Assert.Equal(Path.Combine(install, "Application Server", "RAMIntegrationServicesConfig.xml"), Attr(ram, "configuration/ConfigurationSettings", "Location"));
            var web = Load(Path.Combine(install, "webclient", "web.config"));
            Assert.Equal(cs, Attr(web, "configuration/connectionStrings/add[@name='RAMDBConnection']", "connectionString"));
            // In web.config the repository path is the install folder plus Repository, cookies
            // gain requireSSL, and the binding gains Windows transport credentials.
            Assert.Equal(Path.Combine(install, "Repository"), Attr(web, "configuration/appSettings/add[@key='RepositoryPath']", "value"));
            Assert.Equal("true", Attr(web, "configuration/system.web/httpCookies", "requireSSL"));
            Assert.Equal("Windows", Attr(web, "//binding/security/transport", "clientCredentialType"));
        }

        [Fact]
        public void UpgradeDropsTheOldNamespaceAndAddsTheNewSections()
        {
            string install = Run.TempDir();
            string file = Path.Combine(AppServer(install), "RAMServer.exe.config");
            // An old-namespace config with an unrelated section and setting, as an older install
            // would have it.
            File.WriteAllText(file, "<?xml version=\"1.0\"?>\n<configuration xmlns=\"" + V2 + "\">\n<configSections><section name='old' type='X'/></configSections>\n<appSettings><add key='A' value='1'/></appSettings>\n</configuration>\n");

            Run.Start("updateconfig.exe", install, null, "RAMServer.exe.config", "upgrade", install);

            var doc = Load(file);
            // After the upgrade the root has no namespace, so the unprefixed XPaths below match.
            Assert.Equal("", doc.DocumentElement.NamespaceURI);
            Assert.NotNull(doc.SelectSingleNode("configuration/configSections/section[@name='ConfigurationSettings']"));
            Assert.NotNull(doc.SelectSingleNode("configuration/system.directoryservices/DirectorySearcher"));
            Assert.Equal(Path.Combine(install, "Application Server", "RAMIntegrationServicesConfig.xml"), Attr(doc, "configuration/ConfigurationSettings", "Location"));
            Assert.Equal("/RAMServices", Attr(doc, "configuration/appSettings/add[@key='RootUriPath']", "value"));
        }

        [Fact]
        public void UpdateLoggingSetsTheFileLoggerSeverity()
        {
            string install = Run.TempDir();
            string file = Path.Combine(AppServer(install), "RAMServer.exe.config");
            File.WriteAllText(file, "<configuration><logging><add key='Log.FileLogger.Severity' value='1'/></logging></configuration>");

            // The severity written is the number argument, 4.
            Run.Start("updateconfig.exe", install, null, "RAMServer.exe.config", "updatelogging", install, "Verbose", "4");

            Assert.Equal("4", Attr(Load(file), "configuration/logging/add[@key='Log.FileLogger.Severity']", "value"));
        }

        [Fact]
        public void IntegrationServicesConfigGetsBridgePathPortAndHost()
        {
            string install = Run.TempDir();
            string dir = AppServer(install);
            string file = Path.Combine(dir, "RAMIntegrationServicesConfig.xml");
            File.WriteAllText(file, "<Alvovio><Configuration><Hosts><Host Name='old'/><Host Name='other'/></Hosts><Components>" +
                "<Component Uri='http://www.alvovio.com/CSM/Components/Infrastructure/RAMServer/IntegrationBridges/RAMServices'><Properties><Property Key='IntegrationBridge' Value='RAM.IntegrationServices.dll'/></Properties></Component>" +
                "<Component Uri='http://www.alvovio.com/CSM/Components/Infrastructure/RAMServer/IntegrationServices/BridgeManager/Protocols/HTTPS'><Properties><Property Key='Port' Value='443'/></Properties></Component>" +
                "</Components></Configuration></Alvovio>");

            // Running twice with different ports leaves the later port, and the bridge path still
            // carries the folder only once.
            Run.Start("updateconfig.exe", install, null, "RAMIntegrationServicesConfig.xml", install, "8443");
            Run.Start("updateconfig.exe", install, null, "RAMIntegrationServicesConfig.xml", install, "9443");

            var doc = Load(file);
            // The bridge path is the folder joined to the DLL name with a backslash.
            Assert.Equal(dir + "\\RAM.IntegrationServices.dll", Attr(doc, "//Property[@Key='IntegrationBridge']", "Value"));
            Assert.Equal("9443", Attr(doc, "//Property[@Key='Port']", "Value"));
            // Only the first Host is renamed to this machine; the second keeps its name.
            Assert.Equal(Environment.MachineName, Attr(doc, "//Hosts/Host[1]", "Name"));
            Assert.Equal("other", Attr(doc, "//Hosts/Host[2]", "Name"));
        }

        [Fact]
        public void AnyOtherConfigGetsTheAjaxSectionsAndTheSqlInstanceInTheRegistry()
        {
            string dir = Run.TempDir();
            string registry = Path.Combine(dir, "registry");
            string key = Path.Combine(registry, "LocalMachine", "software", "alvovio", "responseassessmentserver", "ramserver");
            Directory.CreateDirectory(key);
            // An empty ramserver key for the program to write SQLInstance into.
            File.WriteAllText(Path.Combine(key, "values.xml"), "<values>\n</values>\n");
            string file = Path.Combine(dir, "web.config");
            File.WriteAllText(file, "<configuration xmlns=\"" + V2 + "\"><configSections/><appSettings><add key='ConnectionString' value='Data Source=SQLBOX\\INST1;Initial Catalog=RAM_DB'/></appSettings>" +
                "<system.web><customErrors mode='Off'/></system.web></configuration>");
            // The file is read-only, yet the run must still succeed and update it.
            File.SetAttributes(file, FileAttributes.ReadOnly);

            var run = Run.Start("updateconfig.exe", dir, new Dictionary<string, string> { { "MONO_REGISTRY_PATH", registry } }, file);

            Assert.Equal(0, run.ExitCode);
            var doc = Load(file);
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("c", V2);
            // Elements the program adds stay in the root's v2 namespace, so the queries use the c
            // prefix.
            Assert.Equal("On", doc.SelectSingleNode("//c:customErrors", ns).Attributes["mode"].Value);
            Assert.NotNull(doc.SelectSingleNode("//c:globalization[@culture='auto']", ns));
            Assert.NotNull(doc.SelectSingleNode("//c:machineKey", ns));
            Assert.NotNull(doc.SelectSingleNode("//c:configSections/c:sectionGroup[@name='system.web.extensions']", ns));
            Assert.NotNull(doc.SelectSingleNode("c:configuration/c:system.webServer", ns));
            // The part of Data Source after the backslash, INST1, is stored as the SQLInstance
            // value.
            Assert.Contains("<value name=\"SQLInstance\"", File.ReadAllText(Path.Combine(key, "values.xml")));
            Assert.Contains(">INST1<", File.ReadAllText(Path.Combine(key, "values.xml")));

            // A path to a file that doesn't exist still exits 0.
            Assert.Equal(0, Run.Start("updateconfig.exe", dir, null, Path.Combine(dir, "missing.config")).ExitCode);
        }
    }
}
