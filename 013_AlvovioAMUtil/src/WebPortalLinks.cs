/*
 * Resolves the web portal URLs and host information for the end-user and admin sites hosted in
 * IIS. Site names come from the product's registry key with hard-coded fallbacks, and the IIS
 * version comes from the InetStp key, unless the caller supplies the admin site name or version
 * numbers. An IIS major version of 7 or above selects IISMgmtMWA, and anything lower selects
 * IISMgmtADSI. GetUrl scans the enumerated sites for the first one holding a virtual directory
 * with the portal name, then asks the backend for that site's portal URL. GetAMHostInfo runs the
 * same scan for the admin name and returns host info instead.
 */
using System;
using System.Linq;
using System.ServiceModel;
using Microsoft.Win32;
using System.DirectoryServices;
using System.Collections.Generic;
using RAM.IntegrationServices.Interfaces.DataContracts;

namespace Alvovio.AM.Util
{
    public class WebPortalLinks
    {
        private static readonly string IISVersionRegistryKey = @"SOFTWARE\Microsoft\InetStp";
        private static readonly string IISMajorVersionKey = @"MajorVersion";
        private static readonly string IISMinorVersionKey = @"MinorVersion";
        /// <summary>
        /// Stay 0 on a fresh instance until LoadIISConfiguration or a caller-supplied version sets
        /// them, so a missing InetStp key leads GetUrl to the ADSI backend. Values persist between
        /// calls on the same instance.
        /// </summary>
        private int _IISMajorVersion;
        private int _IISMinorVersion;

        /// <summary>
        /// These names are static, so a registry read by any instance changes them for all
        /// instances. The same literals are restored below whenever the registry gives nothing.
        /// </summary>
        private static string _endUserWebSiteName = "RA_webclient";
        private static string _adminWebSiteName = "CCSAM_Web";
        /// <summary>
        /// Hold the last URL computed by any instance and are overwritten on every call.
        /// </summary>
        private static string _endUserWebURI = string.Empty;
        private static string _adminWebURI = string.Empty;
        private string _webPortalURL;
        private string _hostHeader;
        private List<String> _requiredSpns;

        public string WebPortalURL
        {
            get { return _webPortalURL; }
            set { _webPortalURL = value; }
        }

        public List<string> RequiredSpns
        {
            get { return _requiredSpns; }
            set { _requiredSpns = value; }
        }

        public string HostHeader
        {
            get { return _hostHeader; }
            set { _hostHeader = value; }
        }

        public Int32 IISMinorVersion { get { return _IISMinorVersion; } set { _IISMinorVersion = value; } }
        public Int32 IISMajorVersion { get { return _IISMajorVersion; } set { _IISMajorVersion = value; } }

        private void InitialiseComponents()
        {
            string registryKey = @"SOFTWARE\Alvovio\ResponseAssessmentServer\RAMServer";

            using (RegistryKey keyRAServer = Registry.LocalMachine.OpenSubKey(registryKey))
            {
                if (keyRAServer != null)
                {
                    // GetValue returns null for an absent value, and the checks below turn that
                    // null back into the default name.
                    _endUserWebSiteName = (String)keyRAServer.GetValue("Name");
                    _adminWebSiteName = (String)keyRAServer.GetValue("AdminName");

                    Logger.Instance.Message("End User Web Site Name: " + _endUserWebSiteName + " Admin web site name: " + _adminWebSiteName);
                }
            }

            if (String.IsNullOrEmpty(_endUserWebSiteName))
            {
                _endUserWebSiteName = "RA_webclient";
            }

            if (String.IsNullOrEmpty(_adminWebSiteName))
            {
                _adminWebSiteName = "CCSAM_Web";
            }
        }

        private void LoadIISConfiguration()
        {
            Logger.Instance.Message("Opening IIS registry key , {0}", IISVersionRegistryKey);
            using (RegistryKey keyIISVersion = Registry.LocalMachine.OpenSubKey(IISVersionRegistryKey))
            {
                if (keyIISVersion != null)
                {
                    // If the key is absent, neither field is touched and earlier values remain.
                    _IISMajorVersion = (Int32)keyIISVersion.GetValue(IISMajorVersionKey);
                    _IISMinorVersion = (Int32)keyIISVersion.GetValue(IISMinorVersionKey);
                    Logger.Instance.Message("IIS version {0}.{1}", _IISMajorVersion, _IISMinorVersion);
                }
            }
        }

        /// <summary>
        /// Re-reads the site names from the registry on every call, then resolves with the IIS
        /// version from the registry.
        /// </summary>
        public string GetEndUserWebPortalURI()
        {
            InitialiseComponents();
            _endUserWebURI = GetUrl(_endUserWebSiteName);
            return _endUserWebURI;
        }

        /// <summary>
        /// Passing -1 for iisMajVer reads the version from the registry, and iisMinVer is used only
        /// when iisMajVer is given. The base URL X is returned as X/admin.
        /// </summary>
        public string GetAdminWebPortalURI(string adminWebSite = null, int iisMinVer = -1, int iisMajVer = -1)
        {
            _adminWebURI = GetUrl(GetAdminWebSiteName(adminWebSite), iisMinVer, iisMajVer);
            _adminWebURI = string.Format("{0}/admin", _adminWebURI);
            return _adminWebURI;
        }

        /// <summary>
        /// Same lookup as GetAdminWebPortalURI but without the /admin suffix.
        /// </summary>
        public string GetAdminBaseUrl(string adminWebSite = null, int iisMinVer = -1, int iisMajVer = -1)
        {
            return GetUrl(GetAdminWebSiteName(adminWebSite), iisMinVer, iisMajVer);
        }
        
        /// <summary>
        /// A null or empty argument falls back to the registry name (or its default). Any other
        /// value is used as given and the registry is not read.
        /// </summary>
        private string GetAdminWebSiteName(string adminWebSite)
        {
            var webSiteName = string.Empty;

            if (string.IsNullOrEmpty(adminWebSite))
            {
                InitialiseComponents();
                webSiteName = _adminWebSiteName;
            }
            else
            {
                webSiteName = adminWebSite;
            }

            return webSiteName;
        }

        private string GetUrl(string webSiteName, int iisMinVer = -1, int iisMajVer = -1)
        {
            var url = string.Empty;

            // Only the major version is tested for the -1 sentinel, so giving a major version with
            // minor -1 stores -1 as the minor version.
            if (iisMajVer == -1)
            {
                Logger.Instance.Message("Loading IIS configuration");
                LoadIISConfiguration();
            }
            else
            {
                _IISMajorVersion = iisMajVer;
                _IISMinorVersion = iisMinVer;
            }

            IISManagement iisMgmt = null;
            if (_IISMajorVersion >= 7)
            {
                Logger.Instance.Message("Using Microsoft Web Administration");
                iisMgmt = new IISMgmtMWA();
            }
            else
            {
                Logger.Instance.Message("Using ADSI");
                iisMgmt = new IISMgmtADSI();
            }

            if (iisMgmt == null)
            {
                return null;
            }

            string siteName = string.Empty;
            string[] webSites = iisMgmt.EnumerateSites();

            if (webSites == null)
            {
                Exception noSitesInIIS = new Exception("Unable to enumerate sites from IIS");
                Logger.Instance.Error(noSitesInIIS);
                throw noSitesInIIS;
            }
            else
            {
                // The first site in enumeration order that contains the named virtual directory
                // wins, and later sites are not checked.
                foreach (String webSite in webSites)
                {
                    if (iisMgmt.IsVirtualDirectoryExists(webSite, webSiteName))
                    {
                        siteName = webSite;
                        break;
                    }
                }
            }

            // No site holds the virtual directory, so there is no site to ask for a URL.
            if (string.IsNullOrEmpty(siteName) || string.IsNullOrWhiteSpace(siteName))
            {
                Exception virtualDirNotInBaseWebsite = new Exception("Unable to find virtual directory in any of the base sites");
                Logger.Instance.Error(virtualDirNotInBaseWebsite);
                throw virtualDirNotInBaseWebsite;
            }
            
            WebPortalURLInformation webPortalURLInfo = iisMgmt.GetCCSAMWebPortalURL(siteName, webSiteName);
            url = webPortalURLInfo.WebPortalURL;

            return url;
        }
        
        /// <summary>
        /// Always reloads the names and IIS version from the registry, with no caller overrides,
        /// and searches for the admin site name. The lst list is handed unchanged to the backend's
        /// GetHostInfo.
        /// </summary>
        public HostInfo GetAMHostInfo(List<string> lst)
        {
            InitialiseComponents();

            Logger.Instance.Message("Loading IIS configuration");
            LoadIISConfiguration();

            IISManagement iisMgmt = null;

            if (_IISMajorVersion >= 7)
            {
                iisMgmt = new IISMgmtMWA();
            }
            else
            {
                iisMgmt = new IISMgmtADSI();
            }

            string siteName = string.Empty;
            string[] webSites = iisMgmt.EnumerateSites();

            foreach (String webSite in webSites)
            {
                if (iisMgmt.IsVirtualDirectoryExists(webSite, _adminWebSiteName))
                {
                    siteName = webSite;
                    break;
                }
            }

            // Throws ApplicationException here, unlike the plain Exception thrown by GetUrl, and
            // nothing is logged.
            if (string.IsNullOrWhiteSpace(siteName))
            {
                throw new ApplicationException("Website could not be found.");
            }

            return iisMgmt.GetHostInfo(siteName, lst);
        }
    }
}
