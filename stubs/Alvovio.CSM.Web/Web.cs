// Stand-in for the maker's IIS helpers (Alvovio.CSM.Web): with only the members the installer
// activities call. The IIS 7+ helpers (MWA) work over Microsoft.Web.Administration, here its
// stand-in; the IIS 6 helpers (ADSI, over the IIS metabase) are plain stand-ins, IIS 6 being a
// Windows host.
using System;
using System.Diagnostics;
using Microsoft.Web.Administration;
using Microsoft.Win32;

namespace Alvovio.CSM.Web.MWA
{
    /// <summary>The installed IIS, from HKLM\SOFTWARE\Microsoft\InetStp (0 when IIS is not installed).</summary>
    public class IISConfiguration
    {
        public static IISConfiguration Instance
        {
            get { return new IISConfiguration(); }
        }

        public int IISMajorVersion
        {
            get
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\InetStp"))
                {
                    return key == null ? 0 : Convert.ToInt32(key.GetValue("MajorVersion", 0));
                }
            }
        }
    }

    /// <summary>The web portal's applications and their application pools.</summary>
    public class CCSWebPortal
    {
        /// <summary>
        /// Creates (or updates) the application pool with its identity and memory limits, and the
        /// site's application at the physical path in that pool.
        /// </summary>
        public void CreateApplication(string siteName, string identityType, string identity, string password, string applicationPoolName,
            string virtualDirectory, string physicalPath, long periodicRestartMemory, long periodicRestartPrivateMemory)
        {
            using (var serverManager = new ServerManager())
            {
                Site site = serverManager.Sites[siteName];
                if (site == null)
                    throw new ArgumentException("There is no web site " + siteName + ".", "siteName");

                ApplicationPool pool = serverManager.ApplicationPools[applicationPoolName] ?? serverManager.ApplicationPools.Add(applicationPoolName);
                ConfigurationElement processModel = pool.GetChildElement("processModel");
                processModel["identityType"] = identityType;
                if (!string.IsNullOrEmpty(identity))
                {
                    processModel["userName"] = identity;
                    processModel["password"] = password;
                }
                ConfigurationElement periodicRestart = pool.GetChildElement("recycling").GetChildElement("periodicRestart");
                periodicRestart["memory"] = periodicRestartMemory;
                periodicRestart["privateMemory"] = periodicRestartPrivateMemory;

                string path = "/" + virtualDirectory.Trim('/');
                Application application = site.Applications[path] ?? site.Applications.Add(path, physicalPath);
                application.ApplicationPoolName = applicationPoolName;
                serverManager.CommitChanges();
            }
        }

        public void DeleteApplication(string siteName, string virtualDirectory)
        {
            using (var serverManager = new ServerManager())
            {
                Site site = serverManager.Sites[siteName];
                Application application = site == null ? null : site.Applications["/" + virtualDirectory.Trim('/')];
                if (application != null)
                {
                    site.Applications.Remove(application);
                    serverManager.CommitChanges();
                }
            }
        }

        public void DeleteApplicationPool(string applicationPoolName)
        {
            using (var serverManager = new ServerManager())
            {
                ApplicationPool pool = serverManager.ApplicationPools[applicationPoolName];
                if (pool != null)
                {
                    serverManager.ApplicationPools.Remove(pool);
                    serverManager.CommitChanges();
                }
            }
        }
    }
}

namespace Alvovio.CSM.Web.ADSI
{
    /// <summary>IIS 6 (metabase over ADSI): not on this machine, so nothing is changed and no site is found.</summary>
    public static class IISManagement
    {
        public static void CreateVirtualDirectory(string siteName, string physicalPath, string domain, string user, string password, string identityType,
            string applicationPoolName, string virtualDirectory, long periodicRestartMemory, long periodicRestartPrivateMemory)
        {
            Trace.WriteLine("IIS 6 is not available here: virtual directory " + virtualDirectory + " not created.");
        }

        public static void DeleteVirtualDirectory(string siteName, string virtualDirectory)
        {
            Trace.WriteLine("IIS 6 is not available here: virtual directory " + virtualDirectory + " not deleted.");
        }

        public static void DeleteApplicationPool(string applicationPoolName)
        {
            Trace.WriteLine("IIS 6 is not available here: application pool " + applicationPoolName + " not deleted.");
        }

        public static string GetSiteID(string metabasePath, string siteName)
        {
            return null;
        }
    }
}
