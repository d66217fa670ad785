/*
 * Starts RAMInstallCommon.exe with one method=argument token and checks its exit code and printed
 * output. A free port comes from a short-lived loopback listener. IIS presence comes from a Mono
 * registry folder passed through MONO_REGISTRY_PATH.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace RAM.Tests
{
    /// <summary>RAMInstallCommon's methods whose paths run here without a modal message box.</summary>
    public class RAMInstallCommonTests
    {
        [Fact]
        public void CheckForValidPortAcceptsAFreePortInRange()
        {
            // Port 0 lets the OS pick a free port, which is released before the program checks it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var run = Run.Start("RAMInstallCommon.exe", Run.TempDir(), null, "CheckForValidPort=" + port);

            Assert.Equal(0, run.ExitCode);
            Assert.Contains("Cmdline= CheckForValidPort Argument=" + port, run.Output);
        }

        [Fact]
        public void CheckForIISReadsTheInetStpMajorVersion()
        {
            string registry = Path.Combine(Run.TempDir(), "registry");
            string key = Path.Combine(registry, "LocalMachine", "software", "microsoft", "inetstp");
            Directory.CreateDirectory(key);
            // Writing only MajorVersion 10 is enough for the "version 6 or greater" message.
            File.WriteAllText(Path.Combine(key, "values.xml"), "<values>\n<value name=\"MajorVersion\"\ntype=\"int\">10</value>\n</values>\n");

            var run = Run.Start("RAMInstallCommon.exe", Run.TempDir(), new Dictionary<string, string> { { "MONO_REGISTRY_PATH", registry } }, "CheckForIIS=");

            Assert.Equal(0, run.ExitCode);
            Assert.Contains("IIS version 6 or greater is installed!!", run.Output);
        }

        [Fact]
        public void ArgumentMistakesAreReportedWithoutACheck()
        {
            string dir = Run.TempDir();
            // Without "=", the program prints its format hint and still exits 0.
            var noEquals = Run.Start("RAMInstallCommon.exe", dir, null, "CheckForValidPort");
            Assert.Equal(0, noEquals.ExitCode);
            Assert.Contains("Invalid entry. format should be <methodtocall>=<cmdline>", noEquals.Output);

            // Method names are matched with case, so the lower-case name exits 255.
            Assert.Equal(255, Run.Start("RAMInstallCommon.exe", dir, null, "checkforvalidport=8080").ExitCode);

            // Three ";"-separated parts are refused as the wrong input format, with exit code 0.
            var badSqlInput = Run.Start("RAMInstallCommon.exe", dir, null, "CheckForSQLConnectionDBPage=a;b;c");
            Assert.Equal(0, badSqlInput.ExitCode);
            Assert.Contains("Input format is wrong!!!", badSqlInput.Output);
        }
    }
}
