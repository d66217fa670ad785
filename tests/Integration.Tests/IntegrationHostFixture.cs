/*
 * Builds a throwaway install tree, runs the integration host from it as a child process and gives
 * tests WCF clients bound to it. The constructor writes several things under Root: the copied
 * binaries, a web.config, a group file, Mono registry values, an applicationHost.config, two
 * questionnaire files and an accounts file. It then picks a free loopback port and launches the
 * host through unshare, so that the private group file is bind-mounted over /etc/group in a new
 * mount namespace. It blocks until the host prints "ready" or exits, after which Channel<T> builds
 * clients for that port. Dispose closes the host's standard input, waits up to 20 seconds and then
 * kills it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;

namespace RAM.Tests
{
    /// <summary>
    /// The integration services' host example, started as the README starts it, in a folder laid
    /// out as an install (Application Server beside webclient). Mono's registry, the IIS stand-in's
    /// file (the default site, and the portal's site with a net.tcp binding beside its https one),
    /// the questionnaires and accounts the RAM server stand-in holds and the Windows groups (a private
    /// /etc/group in which this user is a RAM power user, or not) are the test's own.
    /// </summary>
    public class IntegrationHost : IDisposable
    {
        /// <summary>
        /// The host process started by the constructor; Dispose stops it.
        /// </summary>
        readonly Process _process;
        /// <summary>
        /// Folder from Run.TempDir under which the constructor lays out the whole install tree.
        /// </summary>
        public readonly string Root = Run.TempDir();
        /// <summary>
        /// Loopback port handed to the host as its last argument; every address Channel builds uses
        /// it.
        /// </summary>
        public readonly int Port;
        /// <summary>
        /// Fixed IDs written into the questionnaire and account files, so tests can compare service
        /// results with them.
        /// </summary>
        public static readonly Guid PasswordPolicy = new Guid("11111111-2222-3333-4444-555555555555");
        public static readonly Guid PhysicalSecurity = new Guid("66666666-7777-8888-9999-000000000000");
        public static readonly Guid JDoe = new Guid("aaaaaaaa-0000-0000-0000-000000000001");
        public static readonly Guid ASmith = new Guid("aaaaaaaa-0000-0000-0000-000000000002");

        /// <summary>
        /// Written by the constructor with one unrelated setting, then read back by tests after the
        /// host edits it.
        /// </summary>
        public string WebConfig
        {
            get { return Path.Combine(Root, "webclient", "web.config"); }
        }

        public IntegrationHost(bool powerUser)
        {
            // Copies every file beside the test assembly into "Application Server"; the host is
            // later started from this copy, not from the build folder.
            string appServer = Path.Combine(Root, "Application Server");
            Directory.CreateDirectory(appServer);
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                File.Copy(file, Path.Combine(appServer, Path.GetFileName(file)));

            Directory.CreateDirectory(Path.Combine(Root, "webclient"));
            // The "Other" key lets a test check that the host's edits keep settings they don't
            // touch.
            File.WriteAllText(WebConfig, "<configuration><appSettings><add key='Other' value='kept'/></appSettings></configuration>");

            string groups = Path.Combine(Root, "group");
            // Appends a RAM_PowerUsers group line only when powerUser is true; for user u the
            // added line is "RAM_PowerUsers:x:4990:u".
            File.WriteAllText(groups, File.ReadAllText("/etc/group") + (powerUser ? "RAM_PowerUsers:x:4990:" + Environment.UserName + "\n" : ""));

            // Mono's file registry layout: each key is a folder, and its values sit in that
            // folder's values.xml, which Value writes.
            string registry = Path.Combine(Root, "registry", "LocalMachine", "software");
            Value(Path.Combine(registry, "microsoft", "inetstp"), "<value name=\"MajorVersion\"\ntype=\"int\">10</value>\n<value name=\"MinorVersion\"\ntype=\"int\">0</value>");
            Value(Path.Combine(registry, "alvovio", "responseassessmentserver", "ramserver"), "<value name=\"Name\"\ntype=\"string\">RA_portal</value>\n<value name=\"AdminName\"\ntype=\"string\">AM_admin</value>");
            string iis = Path.Combine(Root, "applicationHost.config");
            // Two sites: the default one on http port 80, and site 1 with /RA_portal and /AM_admin
            // applications, bound to net.tcp and to https on 8443 with host header
            // am.example.test; the URI tests expect addresses built from that https binding.
            File.WriteAllText(iis, "<configuration><system.applicationHost><sites><site name='Default Web Site' id='2'><application path='/'/><bindings><binding protocol='http' bindingInformation='*:80:'/></bindings></site><site name='AM' id='1'><application path='/'><virtualDirectory path='/RA_portal'/></application>" +
                "<application path='/AM_admin'/><bindings><binding protocol='net.tcp' bindingInformation='808:*'/><binding protocol='https' bindingInformation='*:8443:am.example.test'/></bindings></site></sites></system.applicationHost></configuration>");

            string questionnaires = Path.Combine(Root, "questionnaires");
            Directory.CreateDirectory(questionnaires);
            // Each questionnaire has an Owner property, which the property search test queries.
            File.WriteAllText(Path.Combine(questionnaires, "password.xml"), "<assessment.module guid='" + PasswordPolicy + "' text='Password policy' version='1'><Property Name='Owner' Value='IT'/><group guid='g1' text='Passwords'/></assessment.module>");
            File.WriteAllText(Path.Combine(questionnaires, "physical.xml"), "<assessment.module guid='" + PhysicalSecurity + "' text='Physical security' version='1'><Property Name='Owner' Value='Facilities'/><group guid='g2' text='Doors'/></assessment.module>");

            string accounts = Path.Combine(Root, "accounts.xml");
            // Account guids are the fixed JDoe and ASmith values, so user look-up tests can match
            // them.
            File.WriteAllText(accounts, "<accounts><account guid='" + JDoe + "' name='EXAMPLE\\jdoe' email='jdoe@example.test'/><account guid='" + ASmith + "' name='EXAMPLE\\asmith' email='asmith@example.test' group='false'/></accounts>");

            // Port 0 makes the OS pick a free port; the listener is stopped at once so the host
            // can take that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // unshare -m runs sh in a new mount namespace, where sh binds the group file ($0) over
            // /etc/group and then execs mono with the host path and port ($@), so only the host
            // sees the altered groups.
            var psi = new ProcessStartInfo("unshare", string.Format("-m sh -c 'mount --bind \"$0\" /etc/group && exec mono \"$@\"' \"{0}\" \"{1}\" {2}", groups, Path.Combine(appServer, "IntegrationHost.exe"), Port))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // These variables point the host at the test's own registry folder, IIS config,
            // questionnaire folder and accounts file.
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Root, "registry");
            psi.EnvironmentVariables["APPLICATIONHOST_CONFIG"] = iis;
            psi.EnvironmentVariables["RAM_XMLQ_FOLDER"] = questionnaires;
            psi.EnvironmentVariables["RAM_ACCOUNTS_FILE"] = accounts;
            var ready = new System.Threading.ManualResetEventSlim();
            var output = new System.Text.StringBuilder();
            _process = new Process { StartInfo = psi };
            // Stdout and stderr lines are collected under a lock because the two handlers can run
            // on different threads; a stdout line of exactly "ready" releases the wait.
            _process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); if (e.Data == "ready") ready.Set(); };
            _process.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            // An exit also releases the wait, so a host that dies at start-up fails at once
            // instead of after the 60 s timeout; HasExited below tells the two cases apart.
            _process.Exited += (s, e) => ready.Set();
            _process.EnableRaisingEvents = true;
            _process.Start();
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            // Throws with everything the host printed if it neither signalled ready within 60 s
            // nor stayed running.
            if (!ready.Wait(60000) || _process.HasExited)
                throw new InvalidOperationException("The host did not start: " + output);
        }

        /// <summary>
        /// Writes one registry key as a folder whose values.xml wraps the given &lt;value&gt;
        /// elements.
        /// </summary>
        static void Value(string key, string values)
        {
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"), "<values>\n" + values + "\n</values>\n");
        }

        public T Channel<T>(string protocol)
        {
            var address = string.Format("http://127.0.0.1:{0}/RAMServices/{1}", Port, protocol);
            return new ChannelFactory<T>(new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue }, address).CreateChannel();
        }

        public void Dispose()
        {
            // Closing standard input and waiting up to 20 s gives the host time to end on its own;
            // Kill runs only if it hasn't.
            _process.StandardInput.Close();
            if (!_process.WaitForExit(20000))
                _process.Kill();
        }
    }

    /// <summary>
    /// Fixture type that starts the host with the current user in RAM_PowerUsers; xUnit needs a
    /// parameterless constructor for a class fixture.
    /// </summary>
    public sealed class PowerUserHost : IntegrationHost
    {
        public PowerUserHost() : base(true) { }
    }
}
