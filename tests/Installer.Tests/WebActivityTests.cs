/*
 * Runs the IIS and server configuration activities through InstallerHost.exe against an
 * applicationHost.config and a Mono registry kept in the test's own folder, then reads the files
 * back to check what each activity wrote. The constructor writes the registry version values and a
 * starting site, and keeps the environment that points the host at both. Activity writes
 * activity.xml and starts the host with that environment. Properties builds a section of property
 * elements, and Iis reloads the configuration file on each call. Tests that need other starting
 * data overwrite the file first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Xunit;

namespace RAM.Tests
{
    /// <summary>
    /// The activities that set up IIS and the server's configuration, against the IIS stand-in's
    /// file and Mono's registry (both the test's own).
    /// </summary>
    public class WebActivityTests
    {
        /// <summary>
        /// xUnit constructs the class anew for each test, so each test gets its own folder,
        /// registry and configuration file.
        /// </summary>
        readonly string _dir = Run.TempDir();
        readonly Dictionary<string, string> _env;

        public WebActivityTests()
        {
            // HKLM\SOFTWARE\Microsoft\InetStp in the Mono registry layout, holding integer major
            // and minor version values.
            string key = Path.Combine(_dir, "registry", "LocalMachine", "software", "microsoft", "inetstp");
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"), "<values>\n<value name=\"MajorVersion\"\ntype=\"int\">7</value>\n<value name=\"MinorVersion\"\ntype=\"int\">5</value>\n</values>\n");
            // The file starts with site AM, id 1, whose root application maps to /srv/www and
            // which has an https binding on port 443. IisFile already works here because the _dir
            // initializer runs before the constructor body.
            File.WriteAllText(IisFile, "<configuration><system.applicationHost><applicationPools/><sites><site name='AM' id='1'><application path='/'><virtualDirectory path='/' physicalPath='/srv/www'/></application>" +
                "<bindings><binding protocol='https' bindingInformation='*:443:'/></bindings></site></sites></system.applicationHost></configuration>");
            // Every Activity call passes this environment, and APPLICATIONHOST_CONFIG names the
            // file the activities edit.
            _env = new Dictionary<string, string> { { "MONO_REGISTRY_PATH", Path.Combine(_dir, "registry") }, { "APPLICATIONHOST_CONFIG", IisFile } };
        }

        string IisFile
        {
            get { return Path.Combine(_dir, "applicationHost.config"); }
        }

        Run Activity(string activityClass, string properties)
        {
            string file = Path.Combine(_dir, "activity.xml");
            // The file is overwritten on each call, so a second run in a test reads only its own
            // properties.
            File.WriteAllText(file, "<activity name='" + activityClass + "'>" + properties + "</activity>");
            return Run.Start("InstallerHost.exe", _dir, _env, activityClass, file);
        }

        /// <summary>
        /// Properties("bag", "CSI.AM.Site", "AM") gives &lt;bag&gt;&lt;property name='CSI.AM.Site'
        /// value='AM'/&gt;&lt;/bag&gt;. Names and values are pasted in unescaped.
        /// </summary>
        static string Properties(string section, params string[] nameValues)
        {
            string result = "<" + section + ">";
            for (int i = 0; i < nameValues.Length; i += 2)
                result += "<property name='" + nameValues[i] + "' value='" + nameValues[i + 1] + "'/>";
            return result + "</" + section + ">";
        }

        XmlDocument Iis()
        {
            // The file is loaded fresh on every call, so a read after a run sees what that run
            // saved.
            var document = new XmlDocument();
            document.Load(IisFile);
            return document;
        }

        [Fact]
        public void AVirtualDirectoryIsCreatedWithItsPoolAndDeletedAgain()
        {
            // The manifest names the site, pool, identity, virtual directory, physical folder and
            // two recycling memory limits, and the asserts find each one in the saved file.
            var created = Activity("AM.Activities.CreateVirtualDirActivity", Properties("manifest",
                "WebSiteName", "AM", "ApplicationPoolIdentityType", "NetworkService", "ApplicationPoolName", "AMPool", "VirtualDirectoryName", "AM_admin",
                "PhysicalPath", Path.Combine(_dir, "admin"), "PeriodicRestartMemory", "1024", "PeriodicRestartPrivateMemory", "2048"));

            Assert.Contains("Status: Passed", created.Output);
            var iis = Iis();
            Assert.Equal("AMPool", iis.SelectSingleNode("//site[@name='AM']/application[@path='/AM_admin']/@applicationPool").Value);
            Assert.Equal(Path.Combine(_dir, "admin"), iis.SelectSingleNode("//application[@path='/AM_admin']/virtualDirectory/@physicalPath").Value);
            Assert.Equal("NetworkService", iis.SelectSingleNode("//applicationPools/add[@name='AMPool']/processModel/@identityType").Value);
            Assert.Equal("1024", iis.SelectSingleNode("//add[@name='AMPool']/recycling/periodicRestart/@memory").Value);
            Assert.Equal("2048", iis.SelectSingleNode("//add[@name='AMPool']/recycling/periodicRestart/@privateMemory").Value);

            // Deleting takes the site from CSI.AM.Site in the bag rather than from the manifest,
            // and should remove both the application and its pool.
            var deleted = Activity("AM.Activities.DeleteVirtualDirectoryActivity", Properties("manifest", "VirtualDirectoryName", "AM_admin", "ApplicationPoolName", "AMPool") +
                Properties("bag", "CSI.AM.Site", "AM"));
            Assert.Contains("Status: Passed", deleted.Output);
            Assert.Null(Iis().SelectSingleNode("//application[@path='/AM_admin']"));
            Assert.Null(Iis().SelectSingleNode("//applicationPools/add[@name='AMPool']"));
        }

        [Fact]
        public void ServiceConfigurationRunsTheCertificateAndConfigToolsAndRequiresSsl()
        {
            string support = Path.Combine(_dir, "support");
            Directory.CreateDirectory(support);
            // Copies every file of the test output folder into the support folder, so the tools
            // the activity starts from AM.Expanded.SupportDir are present.
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                File.Copy(file, Path.Combine(support, Path.GetFileName(file)));
            string install = Path.Combine(_dir, "install");
            string appServer = Path.Combine(install, "Application Server");
            Directory.CreateDirectory(appServer);
            Directory.CreateDirectory(Path.Combine(install, "webclient"));
            // The integration services file has its HTTPS port at 443, and the run should change
            // it to the CSM.AM.Service.Port value 18449.
            File.WriteAllText(Path.Combine(appServer, "RAMIntegrationServicesConfig.xml"), "<Alvovio><Configuration><Hosts><Host Name='old'/></Hosts><Components>" +
                "<Component Uri='http://www.alvovio.com/CSM/Components/Infrastructure/RAMServer/IntegrationBridges/RAMServices'><Properties><Property Key='IntegrationBridge' Value='RAM.IntegrationServices.dll'/></Properties></Component>" +
                "<Component Uri='http://www.alvovio.com/CSM/Components/Infrastructure/RAMServer/IntegrationServices/BridgeManager/Protocols/HTTPS'><Properties><Property Key='Port' Value='443'/></Properties></Component>" +
                "</Components></Configuration></Alvovio>");
            // Empty settings for the run to fill, among them ConnectionString and SMTPServerPort.
            File.WriteAllText(Path.Combine(appServer, "RAMServer.exe.config"), "<configuration><appSettings><add key='StartTime' value=''/><add key='Interval' value=''/><add key='ConnectionString' value=''/>" +
                "<add key='Hostname' value=''/><add key='EmailServiceType' value=''/><add key='EmailServiceInfo' value=''/><add key='SMTPServerPort' value=''/></appSettings>" +
                "<connectionStrings><add name='RAMDBConnection' connectionString=''/></connectionStrings><ConfigurationSettings Location=''/></configuration>");
            File.WriteAllText(Path.Combine(install, "webclient", "web.config"), "<configuration><appSettings><add key='RepositoryPath' value=''/><add key='ContentImagesPath' value=''/></appSettings>" +
                "<connectionStrings><add name='RAMDBConnection' connectionString=''/></connectionStrings><system.web/>" +
                "<system.serviceModel><bindings><webHttpBinding><binding/></webHttpBinding></bindings></system.serviceModel></configuration>");
            // An empty folder that the run sees as /etc/mono/certstore.
            string store = Path.Combine(_dir, "certstore");
            Directory.CreateDirectory(store);
            string activity = Path.Combine(_dir, "activity.xml");
            File.WriteAllText(activity, "<activity name='AM.UpdateServiceConfig'>" + Properties("bag", "AM.Expanded.SupportDir", support, "CSM.AM.Service.Port", "18449",
                "CSI.Server.InstallDir", install, "CSI.AM.DBParams.Server", "SQLBOX", "CSI.AM.DBParams.DatabaseName", "RAM", "CSI.AM.DBParams.UseSSL", "False",
                "AM_Email_Profile", "SMTP", "AM_Email_ExchangeProfile", "mail.example.test", "AM_Email_Port", "25", "AM.WebPortal.IsSSLEnabledForSite", "True",
                "CSI.AM.Site", "AM", "CSI.AM.VirtualDirectoryName", "RA_portal", "CSI.AM.Admin.VirtualDirectoryName", "AM_admin") + "</activity>");
            // A copy of the shared environment, plus the file where SSL bindings are recorded.
            var env = new Dictionary<string, string>(_env) { { "SSL_BINDINGS_FILE", Path.Combine(_dir, "sslbindings.txt") } };

            // unshare -m gives the run its own mount namespace, so the bind mount of the empty
            // store over /etc/mono/certstore is seen only by this run. Inside sh -c, $0 is the
            // store folder and $@ holds the remaining arguments, so exec mono runs the host with
            // the class and activity.xml. Activity is not used because of this wrapper.
            var run = Run.Launch("unshare", _dir, env, "-m", "sh", "-c", "mount --bind \"$0\" /etc/mono/certstore && exec mono \"$@\"", store,
                Run.Exe("InstallerHost.exe"), "AM.Activities.UpdateServiceConfig", activity);

            Assert.Contains("Result: Success", run.Output);
            // The recorded binding line begins with all addresses and the service port.
            Assert.StartsWith("0.0.0.0:18449 Root ", File.ReadAllText(Path.Combine(_dir, "sslbindings.txt")));
            var bridge = new XmlDocument();
            bridge.Load(Path.Combine(appServer, "RAMIntegrationServicesConfig.xml"));
            Assert.Equal("18449", bridge.SelectSingleNode("//Property[@Key='Port']/@Value").Value);
            var server = new XmlDocument();
            server.Load(Path.Combine(appServer, "RAMServer.exe.config"));
            Assert.Equal("25", server.SelectSingleNode("//add[@key='SMTPServerPort']/@value").Value);
            // Only the start of the connection string is checked, so any text after Encrypt=False
            // is not compared.
            Assert.StartsWith("Data Source=SQLBOX;Initial Catalog=RAM;Integrated Security=True;Encrypt=False;", server.SelectSingleNode("//add[@key='ConnectionString']/@value").Value);
            var iis = Iis();
            // Each location path joins CSI.AM.Site with one virtual directory name, and both
            // locations are expected to carry the same sslFlags value.
            Assert.Equal("8", iis.SelectSingleNode("//location[@path='AM/RA_portal']/system.webServer/security/access/@sslFlags").Value);
            Assert.Equal("8", iis.SelectSingleNode("//location[@path='AM/AM_admin']/system.webServer/security/access/@sslFlags").Value);
        }

        [Fact]
        public void Enable64bitAppinApplicationpoolTurnsOff32BitForBothPools()
        {
            // Replaces the starting file with three pools, all set to 32-bit. Only the two pools
            // named in the bag should change.
            File.WriteAllText(IisFile, "<configuration><system.applicationHost><applicationPools><add name='AMPool' enable32BitAppOnWin64='true'/><add name='AMAdminPool' enable32BitAppOnWin64='true'/>" +
                "<add name='Other' enable32BitAppOnWin64='true'/></applicationPools><sites/></system.applicationHost></configuration>");
            var run = Activity("AM.Activities.Enable64bitAppinApplicationpool", Properties("bag", "CSI.AM.ApplicationPoolName", "AMPool", "CSI.AM.Admin.ApplicationPoolName", "AMAdminPool"));
            Assert.Contains("Result: Success", run.Output);
            // Reads the attribute of the three pools in a fixed order and joins the values, so one
            // comparison checks all three.
            Assert.Equal("false false true", string.Join(" ", Array.ConvertAll(new[] { "AMPool", "AMAdminPool", "Other" }, pool => Iis().SelectSingleNode("//add[@name='" + pool + "']/@enable32BitAppOnWin64").Value)));
        }

        [Fact]
        public void ShortcutActivityLinksTheAdminConsoleAndUninstallRemovesTheLink()
        {
            // The server's registry key supplies the portal and admin virtual directory names.
            string key = Path.Combine(_dir, "registry", "LocalMachine", "software", "alvovio", "responseassessmentserver", "ramserver");
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"), "<values>\n<value name=\"Name\"\ntype=\"string\">RA_portal</value>\n<value name=\"AdminName\"\ntype=\"string\">AM_admin</value>\n</values>\n");
            // The site's https binding supplies the host name and port for the console URL.
            File.WriteAllText(IisFile, "<configuration><system.applicationHost><sites><site name='AM' id='1'><application path='/'/><application path='/AM_admin'/>" +
                "<bindings><binding protocol='https' bindingInformation='*:8443:am.example.test'/></bindings></site></sites></system.applicationHost></configuration>");
            const string database = "<xml name='CSI.CSM.AM.DBParams'><DBParams Server='127.0.0.1,1' DatabaseName='RAM' AuthenticationType='SQLAuthentication' ConnectionString='Data Source=127.0.0.1,1;User ID=a;Password=b;Connect Timeout=1'/></xml>";

            // The admin base URL can't reach SQL Server here; that is only logged.
            var run = Activity("AM.Activities.ShortcutActivity", Properties("bag", "CSI.InstallMode", "FreshInstall") + database);
            Assert.Contains("Result: Success", run.Output);
            // The URL combines the binding's host and port 8443, the AdminName value AM_admin and
            // a trailing /admin.
            Assert.Contains("Changed: bag AM.AdminWebConsoleURL: https://am.example.test:8443/AM_admin/admin", run.Output);
            // Searches the whole test folder because the activity chooses the link's folder, and
            // Assert.Single requires exactly one link.
            string[] links = Directory.GetFiles(_dir, "*.url", SearchOption.AllDirectories);
            Assert.Equal("[InternetShortcut]\nURL=https://am.example.test:8443/AM_admin/admin\n", File.ReadAllText(Assert.Single(links)));

            // Uninstall mode, given no database section, is expected to remove the link that the
            // first run created.
            Assert.Contains("Result: Success", Activity("AM.Activities.ShortcutActivity", Properties("bag", "CSI.InstallMode", "Uninstall")).Output);
            Assert.False(File.Exists(links[0]));
        }
    }
}
