/*
 * Reads the installed IIS version from the registry into a static instance. That version chooses
 * between the IIS 6 metabase, reached through DirectoryEntry ADSI paths, and
 * Microsoft.Web.Administration's ServerManager for IIS 7. Two tasks use the choice: turning off
 * 32-bit mode on an application pool, and adding the SSL-required bit to an application's access
 * flags. ConfigureBitnessForAppPool refreshes the version on every call; ForceSSL refreshes only
 * when Instance is null. A major version other than 6 or 7, including 0 after a failed read,
 * matches neither branch, so nothing is done.
 */
using System;
using System.DirectoryServices;
using Microsoft.Web.Administration;
using CSI.Core;
using Microsoft.Win32;
using Alvovio.CSM.Web.ADSI;

namespace AM.Activities
{
    public class IISConfiguration
    {
        public const int IISMajorVersion6 = 6;
        public const int IISMajorVersion7 = 7;
        /// <summary>
        /// Null until RefreshIISConfiguration first runs; each refresh replaces it with a new
        /// object rather than updating the old one.
        /// </summary>
        private static IISConfiguration instance;
        /// <summary>
        /// Registry Read
        /// </summary>
        private static readonly string IISVersionRegistryKey = @"SOFTWARE\Microsoft\InetStp";
        /// <summary>
        /// Value names read under HKLM\SOFTWARE\Microsoft\InetStp; each is cast directly to int.
        /// </summary>
        private static readonly string IISMajorVersionKey = "MajorVersion";
        private static readonly string IISMinorVersionKey = "MinorVersion";

        public static IISConfiguration Instance {
            get 
            {
                return instance;
            }
            private set 
            {
                instance = value;
            }
        }

        public bool IsIISInstalled { get; private set; }

        public int IISMajorVersion { get; private set; }

        public int IISMinorVersion { get; private set; }

        /// <summary>
        /// read IIS version from registry to determine IIS version
        /// </summary>
        public static void RefreshIISConfiguration()
        {
            // The new instance is published before the registry is read, so if the key is missing
            // or any read throws, callers see version 0 and IsIISInstalled false; the empty catch
            // swallows every exception.
            Instance = new IISConfiguration();
            try
            {
                using (RegistryKey iisRegistry = Registry.LocalMachine.OpenSubKey(IISVersionRegistryKey))
                {
                    // OpenSubKey returns null for a missing key, so this message is logged even
                    // when nothing was found; the null check below guards the reads.
                    Log.Message("Successfully read registry key '{0}'.", IISVersionRegistryKey);
                    if (null != iisRegistry)
                    {
                        //read the version key of IIS.
                        if (iisRegistry.GetValue(IISMajorVersionKey) != null)
                            Instance.IISMajorVersion = (int)iisRegistry.GetValue(IISMajorVersionKey);
                        if (iisRegistry.GetValue(IISMinorVersionKey) != null)
                            Instance.IISMinorVersion = (int)iisRegistry.GetValue(IISMinorVersionKey);
                        // IIS counts as installed only when both values exist; either value alone
                        // still sets its own version field.
                        if (iisRegistry.GetValue(IISMajorVersionKey) != null && iisRegistry.GetValue(IISMinorVersionKey) != null)
                            Instance.IsIISInstalled = true;
                        else
                            Instance.IsIISInstalled = false;

                        Log.Message("IIS Major Version : {0}, IIS Minor Version : {1}", Instance.IISMajorVersion, Instance.IISMinorVersion);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public static void ConfigureBitnessForIIS6AppPool(string appPoolName, bool enable64Bit)
        {
            Log.Verbose("Entering IISManagement.ConfigureBitnessForApplicationPool"); 
            using (System.DirectoryServices.DirectoryEntry appPool =
               new System.DirectoryServices.DirectoryEntry(string.Format("IIS://localhost/W3SVC/AppPools/{0}", appPoolName)))
            {
                Log.Verbose("Entering using");
                // Enable32BitAppOnWin64 is the inverse of the 64-bit request, so passing true
                // writes false.
                bool enable32Bit = !enable64Bit;

                // The only way in IIS to turn off IIS_WPg is to turn off 32bit support
                // and the only way to turn off 32bit support is to set this property
                // to false
                Log.Verbose("Before setting property");
                // If the pool entry lacks the property, nothing is written, but CommitChanges
                // still runs.
                if (!appPool.Properties.Contains("Enable32BitAppOnWin64"))
                {
                    Log.Verbose("Not found property");
                }
                else
                {
                    Log.Verbose("found property");
                    appPool.Properties["Enable32BitAppOnWin64"].Value = enable32Bit;
                }
                Log.Verbose("setting property");
                appPool.CommitChanges();
                Log.Verbose("after commiting");
            }
        }

        public static void ConfigureBitnessForIIS7AppPool(string applicationPoolName, bool enable64Bit)
        {
            using (ServerManager serverManager = new ServerManager())
            {
                // An unknown pool name changes nothing; CommitChanges is called in both cases.
                if (serverManager.ApplicationPools[applicationPoolName] != null)
                {
                    ApplicationPool appPool = serverManager.ApplicationPools[applicationPoolName];
                    appPool.Enable32BitAppOnWin64 = !enable64Bit;
                    
                }
                // Changes are only saved when ServerManager.CommitChanges is called
                serverManager.CommitChanges();
            }
        }

        /// <summary>
        /// Configures the bitness for an application pool
        /// </summary>
        /// <param name="appPoolName">Application pool name.</param>
        public static void ConfigureBitnessForAppPool(string appPoolName)
        {
            //refresh iis version
            RefreshIISConfiguration();
            // Always requests 64-bit, so either branch sets Enable32BitAppOnWin64 to false.
            if (Instance.IISMajorVersion == IISMajorVersion6)
                ConfigureBitnessForIIS6AppPool(appPoolName, true);
            else if (Instance.IISMajorVersion == IISMajorVersion7)
                ConfigureBitnessForIIS7AppPool(appPoolName, true);
            return;
        }

        public static void ForceSSL(string websiteName, string applicationName)
        {
            // Blank names throw ArgumentException to the caller before the try; every later error,
            // including a missing site ID in ForceSSLonIIS6, is only logged.
            if (string.IsNullOrWhiteSpace(websiteName) || string.IsNullOrWhiteSpace(applicationName))
                throw new ArgumentException("Invalid website or application name");
            try
            {
                if (Instance == null)
                    RefreshIISConfiguration();
                if (Instance.IISMajorVersion == IISMajorVersion6)
                    ForceSSLonIIS6(websiteName, applicationName);
                else if (Instance.IISMajorVersion == IISMajorVersion7)
                    ForceSSLonIIS7(websiteName, applicationName);
            }
            catch (Exception ex)
            {
                Log.Error("Error while making SSL required on IIS, website: {0}  & application: {1}",websiteName,applicationName);
                Log.Error(ex);
            }
        }

        public static void ForceSSLonIIS7(string websiteName, string applicationName)
        {
            // Both names are trimmed and joined as a location path, so Default Web Site and app
            // give Default Web Site/app for the access section.
            string path = string.Format("{0}/{1}", websiteName.Trim(), applicationName.Trim());
            using (ServerManager serverManager = new ServerManager())
            {
                var config = serverManager.GetApplicationHostConfiguration();
                // Gets a reference to the access section.
                var section = config.GetSection("system.webServer/security/access", path);
                int sslFlags = (Int32)section["sslFlags"];
                int flagForSSL = (int)SSLAccessFlags.Ssl;
                // Existing bits are kept: flags 0x20 (SslNegotiateCert) fail the test against 0x08
                // and are rewritten as 0x28; flags that already include 0x08 are left alone and
                // nothing is committed.
                if ((sslFlags & flagForSSL) == flagForSSL)
                    Log.Verbose("SSL is already enabled.");
                else
                {
                    section["sslFlags"] = sslFlags | flagForSSL;
                    serverManager.CommitChanges();//Saved to applicationHost.config
                }

            }
        }

        public static void ForceSSLonIIS6(string websiteName, string applicationName)
        {
            var siteID = IISManagement.GetSiteID("IIS://localhost/W3SVC", websiteName);
            if (string.IsNullOrWhiteSpace(siteID))
                throw new ApplicationException("Could not infer web site ID from the web site name: " + websiteName);
            var ApplicationPath = string.Format("IIS://localhost/W3SVC/{0}/root/{1}", siteID.Trim(), applicationName.Trim());
            using (System.DirectoryServices.DirectoryEntry appPool =
               new System.DirectoryServices.DirectoryEntry(ApplicationPath))
            {
                int sslFlags = (Int32)appPool.Properties["AccessSSLFlags"].Value;
                int flagForSSL = (int)SSLAccessFlags.Ssl;
                if ((sslFlags & flagForSSL) == flagForSSL)
                    Log.Verbose("SSL is already enabled.");
                else
                {
                    appPool.Properties["AccessSSLFlags"].Value = sslFlags | flagForSSL;
                    appPool.CommitChanges();
                }
            }
        }

        /// <summary>
        /// Bit flags combined with | in both ForceSSL paths; only Ssl is set here.
        /// </summary>
        public enum SSLAccessFlags
        {
            None = 0,
            Ssl = 0x0008,
            SslNegotiateCert = 0x0020,
            SslRequireCert = 0x0040,
            SslMapCert = 0x0080,
            Ssl128 = 0x0100
        }
    }
}
