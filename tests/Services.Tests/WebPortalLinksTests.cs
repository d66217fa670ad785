/*
 * Runs WebPortalLinks against a Mono registry and an IIS site description that the tests write
 * themselves. The static constructor points Mono at a fresh registry folder. It stores an IIS
 * version there and the names of the end-user directory and the admin application. Each test then
 * writes an applicationHost.config with DescribeIIS and calls WebPortalLinks. The results show how
 * it picks the site that holds those names and reads its bindings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Alvovio.AM.Util;
using Microsoft.Win32;
using Xunit;

namespace RAM.Tests
{
    /// <summary>
    /// WebPortalLinks against Mono's registry (in a folder of the test's own) and a site described
    /// to the IIS stand-in. Registry and IIS file are process-wide, so these tests run one at a time.
    /// </summary>
    [Collection("registry")]
    public class WebPortalLinksTests
    {
        /// <summary>
        /// A new folder per test process, so no stored keys leak in from an earlier run.
        /// </summary>
        static readonly string Registry = Path.Combine(Path.GetTempPath(), "ramtest-registry-" + Guid.NewGuid().ToString("N"));

        static WebPortalLinksTests()
        {
            // Set before the first registry access so Mono opens this folder; it stays set for the
            // whole process.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Registry);
            using (var iis = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\InetStp"))
            {
                iis.SetValue("MajorVersion", 10, RegistryValueKind.DWord);
                iis.SetValue("MinorVersion", 0, RegistryValueKind.DWord);
            }
            using (var ram = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Alvovio\ResponseAssessmentServer\RAMServer"))
            {
                // These two values match the /RA_portal directory and the /AM_admin application in
                // Sites below.
                ram.SetValue("Name", "RA_portal");
                ram.SetValue("AdminName", "AM_admin");
            }
        }

        /// <summary>
        /// Each call writes to a new temp folder and repoints APPLICATIONHOST_CONFIG, so the last
        /// call in a test decides what WebPortalLinks reads.
        /// </summary>
        static void DescribeIIS(string sites)
        {
            string file = Path.Combine(Run.TempDir(), "applicationHost.config");
            File.WriteAllText(file, "<configuration><system.applicationHost><sites>" + sites + "</sites></system.applicationHost></configuration>");
            Environment.SetEnvironmentVariable("APPLICATIONHOST_CONFIG", file);
        }

        /// <summary>
        /// Only the site "AM" holds both names. Its https binding has an explicit address, and its
        /// http binding has a wildcard address.
        /// </summary>
        const string Sites =
            "<site name='Default Web Site' id='1'><application path='/'><virtualDirectory path='/'/></application>" +
            "<bindings><binding protocol='http' bindingInformation='*:80:'/></bindings></site>" +
            "<site name='AM' id='2'><application path='/'><virtualDirectory path='/'/><virtualDirectory path='/RA_portal'/></application>" +
            "<application path='/AM_admin'/>" +
            "<bindings><binding protocol='http' bindingInformation='*:8080:am.example.test'/><binding protocol='https' bindingInformation='10.1.2.3:8443:am.example.test'/></bindings></site>";

        [Fact]
        public void AnExplicitSiteNameAndVersionSkipTheRegistry()
        {
            DescribeIIS("<site name='S' id='1'><application path='/Other'/><bindings><binding protocol='http' bindingInformation='*:80:portal.example.test'/></bindings></site>");

            // The expected URL has no port, since the only binding uses port 80.
            Assert.Equal("http://portal.example.test/Other", new WebPortalLinks().GetAdminBaseUrl("Other", 5, 8));
        }

        [Fact]
        public void HostInfoListsTheAdminSiteBindingsOfTheProtocolsAsked()
        {
            DescribeIIS(Sites);

            var info = new WebPortalLinks().GetAMHostInfo(new List<string> { "https" });

            Assert.Equal(Environment.MachineName, info.Name);
            Assert.Equal(Dns.GetHostEntry(Dns.GetHostName()).HostName, info.FQDN);
            Assert.Equal(new List<string> { "10.1.2.3" }, info.IPAddresses);
            Assert.Equal(new List<string> { "am.example.test" }, info.HostHeaders);
        }

        [Fact]
        public void NoSiteWithTheDirectoryAndNoIISAreErrors()
        {
            // The only site has neither the directory nor the application, so both lookups fail.
            DescribeIIS("<site name='Default Web Site' id='1'><application path='/'/><bindings><binding protocol='http' bindingInformation='*:80:'/></bindings></site>");
            Assert.Equal("Unable to find virtual directory in any of the base sites", Assert.Throws<Exception>(() => new WebPortalLinks().GetEndUserWebPortalURI()).Message);
            Assert.Equal("Website could not be found.", Assert.Throws<ApplicationException>(() => new WebPortalLinks().GetAMHostInfo(new List<string>())).Message);

            // A file that does not exist makes enumerating sites itself fail.
            Environment.SetEnvironmentVariable("APPLICATIONHOST_CONFIG", Path.Combine(Run.TempDir(), "missing.config"));
            Assert.Equal("Unable to enumerate sites from IIS", Assert.Throws<Exception>(() => new WebPortalLinks().GetAdminBaseUrl()).Message);
        }
    }
}
