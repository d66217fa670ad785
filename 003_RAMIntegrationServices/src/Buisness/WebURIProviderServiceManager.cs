/*
 * Serves web portal addresses and host information through WCF, and records trusted hosts in the
 * web client's configuration file. The end-user URL, the admin URL and the admin base URL are
 * cached in static fields shared by all instances. The admin URL and admin base URL are first
 * fetched in the service's own context; if that throws, they are fetched again while impersonating
 * the WCF caller, using a site name from the registry and the IIS version. Registering a host and
 * reading host info require membership in either of two Windows groups. Failures of those two
 * operations reach the client as FaultExceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.ServiceModel;
using Microsoft.Win32;
using RAM.IntegrationServices.Common;
using RAM.IntegrationServices.Interfaces.DataContracts;
using RAM.IntegrationServices.Interfaces.FaultContracts;
using RAM.IntegrationServices.Interfaces.Interfaces;
using Alvovio.AM.Util;

namespace RAM.IntegrationServices.Buisness
{
    /// <summary>
    /// Holds no per-instance state; all caching lives in the static fields, so every instance sees
    /// the same cached URLs.
    /// </summary>
    internal class WebURIProviderServiceManager : IWebURIProviderServiceManager,
                                                  RAM.IntegrationServices.Interfaces.IWebURIProviderService
    {
        /// <summary>
        /// An empty string means not fetched yet; once one of these holds a non-empty value, its
        /// getter returns it without contacting WebPortalLinks again.
        /// </summary>
        private static string _endUserWebURI = string.Empty;
        private static string _adminWebURI = string.Empty;
        private static string _adminBaseUrl = string.Empty;

        /// <summary>
        /// Fetches the end-user portal URL once and caches it; if WebPortalLinks returns an empty
        /// string, the next call fetches it again.
        /// </summary>
        public string GetCCSAMEndUserWebPortalURI()
        {
            if (!string.IsNullOrEmpty(_endUserWebURI))
            {
                return _endUserWebURI;
            }

            WebPortalLinks webportalLinks = new WebPortalLinks();
            _endUserWebURI = webportalLinks.GetEndUserWebPortalURI();

            Logger.Instance.Message("CCS AM End User Web portal URL : {0}", _endUserWebURI);

            return _endUserWebURI;
        }

        /// <summary>
        /// Fetches and caches the admin portal URL, first in the service's own context and then, if
        /// that throws, under the caller's identity.
        /// </summary>
        public string GetCCSAMAdminWebPortalURI()
        {
            if (!string.IsNullOrEmpty(_adminWebURI))
            {
                return _adminWebURI;
            }

            // Despite its name, this flag becomes true only when the server-context attempt
            // throws, and it is what triggers the client-context retry below.
            bool success = false;

            try
            {
                WebPortalLinks webportalLinks = new WebPortalLinks();
                // A null name and -1 for both version numbers are passed for the first attempt,
                // which runs without the site or version values read from the registry below.
                _adminWebURI = webportalLinks.GetAdminWebPortalURI(null, -1, -1);
                Logger.Instance.Verbose("Successfully fetched URL using server context");
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("Error fetching URL in server context");
                Logger.Instance.Error(ex);
                success = true;
            }

            if (success == true)
            {
                // not able to get the URL using server (system) context, it is okay
                // because this code is the part of IIS server
                // so get the admin server information from the registry and try to get the URL using client user context
                string regKeyPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\ResponseAssessmentServer\RAMServer";

                // Registry.GetValue returns the supplied default when the key exists but the value
                // name is missing, so adminName falls back to CCSAM_Web.
                string adminName = (string)Registry.GetValue(regKeyPath, "AdminName", "CCSAM_Web");

                regKeyPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\InetStp";

                // InetStp holds the installed IIS version; when these values are absent, the call
                // uses 7 and 5 as defaults.
                int adminMajorVersion = (int)Registry.GetValue(regKeyPath, "MajorVersion", 7);
                int adminMinorVersion = (int)Registry.GetValue(regKeyPath, "MinorVersion", 5);

                Logger.Instance.Verbose("Trying to get the URL with client context");

                // Impersonates the WCF caller for the duration of the using block; with
                // DoNotImpersonateIfNoContext, the code runs in the current context instead of
                // failing when there is no caller context.
                using (ClientContext securityContext = new ClientContext(ServiceSecurityContext.Current, DefaultErrorBehavior.DoNotImpersonateIfNoContext))
                {
                    try
                    {
                        // The returned identity is discarded; the call is made only for the token
                        // access it requests, which the existing comment ties to machine key
                        // decryption.
                        WindowsIdentity.GetCurrent(TokenAccessLevels.MaximumAllowed | TokenAccessLevels.AdjustPrivileges);  //Privilege required to enable machine key decryption.
                        Logger.Instance.Verbose("Adjusting security permission successful");

                        WebPortalLinks webportalLinks = new WebPortalLinks();

                        _adminWebURI = webportalLinks.GetAdminWebPortalURI(adminName, adminMinorVersion, adminMajorVersion);

                        Logger.Instance.Verbose("Successfully fetched URL using client context");
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.Error(ex);
                        // The exception is logged and thrown again, so _adminWebURI stays empty
                        // and the next call repeats the whole sequence.
                        throw ex;
                    }
                }
            }

            // Reached when either attempt succeeded; the URL is logged at message level every time
            // it is fetched, but not when it is served from the cache.
            Logger.Instance.Message("CCS AM Admin Web portal URL : {0}", _adminWebURI);

            return _adminWebURI;
        }

        /// <summary>
        /// Adds or updates a trusted host entry, keyed by FQDN, in the trustedHosts section of the
        /// web client's web.config.
        /// </summary>
        public void RegisterTrustedHost(HostInfo trustedHost)
        {
            // Called outside the try block, so its InvalidArgument fault reaches the client
            // directly instead of being rewrapped as UnhandledException.
            ValidateHostInfo(trustedHost);

            try
            {
                CheckAuthorization();
                
                var dir = new System.IO.DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                // The config lives in a sibling folder of the service's base directory: for a base
                // directory C:\Sites\Services the file is C:\Sites\webclient\web.config.
                var configPath = System.IO.Path.Combine(dir.Parent.FullName, "webclient", "web.config");

                Logger.Instance.Verbose("Updating Trusted Hosts in the config file: {0}", configPath);

                var configFileMap = new System.Configuration.ExeConfigurationFileMap
                { ExeConfigFilename = configPath };
                var config = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(
                    configFileMap, System.Configuration.ConfigurationUserLevel.None);
                var hostsSection =
                    config.GetSection("trustedHosts") as TrustedHostsSection;
                // The section is created when the file has no trustedHosts section yet, so the
                // first registration works on a fresh config.
                if (hostsSection == null)
                {
                    hostsSection = new TrustedHostsSection();
                    config.Sections.Add("trustedHosts", hostsSection);
                }
                // The FQDN is matched ignoring case, so Host.Example.com updates an entry stored
                // as host.example.com; if two entries match, SingleOrDefault throws and the
                // generic handler returns UnhandledException.
                var host = hostsSection.Hosts.OfType<HostElement>().SingleOrDefault(
                    item => item.FQDN.Equals(trustedHost.FQDN, StringComparison.InvariantCultureIgnoreCase));

                if (host == null)
                {
                    // The Aliases collection is created only when host headers were supplied;
                    // otherwise the new entry is saved without aliases.
                    var newHost = new HostElement { Name = trustedHost.Name, FQDN = trustedHost.FQDN };
                    if (trustedHost.HostHeaders != null && trustedHost.HostHeaders.Count > 0)
                    {
                        newHost.Aliases = new ConfigurationElementCollection<AliasElement>();
                        trustedHost.HostHeaders.ForEach(alias=>
                                                                    newHost.Aliases.Add(new AliasElement
                                                                    {
                                                                        Value = alias
                                                                    }));
                    }
                    hostsSection.Hosts.Add(newHost);
                }
                else
                {
                    // The name is always overwritten, but the aliases are replaced only when the
                    // request supplies at least one host header; an empty or null list keeps the
                    // stored aliases.
                    host.Name = trustedHost.Name;
                    if (trustedHost.HostHeaders != null && trustedHost.HostHeaders.Count > 0)
                    {
                        host.Aliases = new ConfigurationElementCollection<AliasElement>();
                        trustedHost.HostHeaders.ForEach(alias =>
                                                                    host.Aliases.Add(new AliasElement
                                                                    {
                                                                        Value = alias
                                                                    }));
                    }
                }
                // The changes are written back to the mapped web.config file, and nothing is
                // written if an exception occurred earlier.
                config.Save(System.Configuration.ConfigurationSaveMode.Modified);
            }
            catch (UnauthorizedAccessException)
            {
                Logger.Instance.Error("User is not authorized to register trusted host.");
                // Only the role check raises UnauthorizedAccessException, and the client receives
                // a fresh exception without the original details.
                throw new FaultException<UnauthorizedAccessException>(new UnauthorizedAccessException());
            }
            catch(Exception ex)
            {
                Logger.Instance.Error(ex, "Error while registering trusted host.");
                throw new FaultException<UnhandledException>(

                    new UnhandledException()
                    {
                        ExceptionMessage = ex.Message,
                        StackTrace = ex.StackTrace
                    });
            }
        }

        /// <summary>
        /// Requires the same group membership as RegisterTrustedHost, then asks WebPortalLinks for
        /// host information for the http and https schemes.
        /// </summary>
        public HostInfo GetHostInfo()
        {
            try
            {
                CheckAuthorization();
                var webportalLinks = new WebPortalLinks();
                return webportalLinks.GetAMHostInfo(new List<string> { "http", "https" });
            }
            catch (UnauthorizedAccessException)
            {
                Logger.Instance.Error("User is not authorized to get CCS AM server host information.");
                throw new FaultException<UnauthorizedAccessException>(new UnauthorizedAccessException());
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex, "Error while getting CCS AM server host information");
                throw new FaultException<UnhandledException>(

                    new UnhandledException()
                    {
                        ExceptionMessage = ex.Message,
                        StackTrace = ex.StackTrace
                    });
            }
        }

        /// <summary>
        /// Authorization here checks the two Windows groups directly from the WCF caller's
        /// identity, and throws UnauthorizedAccessException, which each caller turns into a fault.
        /// </summary>
        private static void CheckAuthorization()
        {
            var principal = new WindowsPrincipal(ServiceSecurityContext.Current.WindowsIdentity);
            if (!principal.IsInRole("RAM_Administrators")
                && !principal.IsInRole("RAM_PowerUsers"))
            {
                Logger.Instance.Error("User is not authorized to register CCS Server.");
                throw new UnauthorizedAccessException();
            }
        }

        /// <summary>
        /// A null host and an FQDN that is empty or whitespace are both rejected, because the FQDN
        /// is the key used to find existing entries.
        /// </summary>
        private void ValidateHostInfo(HostInfo trustedHost)
        {
            if (trustedHost == null || string.IsNullOrWhiteSpace(trustedHost.FQDN))
            {
                Logger.Instance.Error("Host information is null or the key host address (FQDN) is not provided.");

                throw new FaultException<InvalidArgument>(
                    new InvalidArgument() { ArgumentName = "trustedHost" }
                    );
            }
        }
        
        /// <summary>
        /// Same two-stage fetch and static caching as GetCCSAMAdminWebPortalURI, but it calls
        /// GetAdminBaseUrl and stores the result in _adminBaseUrl.
        /// </summary>
        public string GetCCSAMAdminBaseUrl()
        {
            if (!string.IsNullOrEmpty(_adminBaseUrl))
            {
                return _adminBaseUrl;
            }

            bool success = false;

            try
            {
                WebPortalLinks webportalLinks = new WebPortalLinks();
                // As with the admin URL, the first attempt passes null and -1, -1, and the
                // registry values are read only if this attempt throws.
                _adminBaseUrl = webportalLinks.GetAdminBaseUrl(null, -1, -1);
                Logger.Instance.Verbose("Successfully fetched CCS AM base URL using server context");
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("Error fetching CCS AM base URL in server context");
                Logger.Instance.Error(ex);
                success = true;
            }

            if (success == true)
            {
                // not able to get the URL using server (system) context, it is okay
                // because this code is the part of IIS server
                // so get the admin server information from the registry and try to get the URL using client user context
                string regKeyPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\ResponseAssessmentServer\RAMServer";

                string adminName = (string)Registry.GetValue(regKeyPath, "AdminName", "CCSAM_Web");

                regKeyPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\InetStp";

                int adminMajorVersion = (int)Registry.GetValue(regKeyPath, "MajorVersion", 7);
                int adminMinorVersion = (int)Registry.GetValue(regKeyPath, "MinorVersion", 5);

                Logger.Instance.Verbose("Trying to get the CCS AM base URL with client context");

                using (ClientContext securityContext = new ClientContext(ServiceSecurityContext.Current, DefaultErrorBehavior.DoNotImpersonateIfNoContext))
                {
                    try
                    {
                        WindowsIdentity.GetCurrent(TokenAccessLevels.MaximumAllowed | TokenAccessLevels.AdjustPrivileges);  //Privilege required to enable machine key decryption.
                        Logger.Instance.Verbose("Adjusting security permission successful");

                        WebPortalLinks webportalLinks = new WebPortalLinks();

                        _adminBaseUrl = webportalLinks.GetAdminBaseUrl(adminName, adminMinorVersion, adminMajorVersion);

                        Logger.Instance.Verbose("Successfully fetched CCS AM base URL using client context");
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.Error(ex);
                        // The admin base URL stays uncached after this failure, so the next call
                        // starts again from the server-context attempt.
                        throw ex;
                    }
                }
            }

            Logger.Instance.Message("CCS AM Admin base URL : {0}", _adminBaseUrl);

            return _adminBaseUrl;
        }
    }
}
