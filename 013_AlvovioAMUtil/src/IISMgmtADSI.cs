/*
 * Reads IIS 6 site data by walking the children of the W3SVC metabase node and keeping only
 * IIsWebServer entries. FindSite matches a site by its ServerComment, ignoring case, and both
 * IsVirtualDirectoryExists and GetBindings rely on it. Bindings come from the multi-valued
 * ServerBindings and SecureBindings properties, and each value is split on colons into address,
 * port and host. EnumerateSites logs any failure and returns null, while the other methods have no
 * catch of their own.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;

namespace Alvovio.AM.Util
{
    /// <summary>
    /// IIS 6, through its metabase over ADSI (IIS://localhost/W3SVC): a site is an IIsWebServer
    /// whose ServerComment is its name, and its ServerBindings and SecureBindings are
    /// "address:port:host header".
    /// </summary>
    public class IISMgmtADSI : IISManagement
    {
        private const string W3SVC = "IIS://localhost/W3SVC";

        public override string[] EnumerateSites()
        {
            try
            {
                var sites = new List<string>();
                using (DirectoryEntry w3svc = new DirectoryEntry(W3SVC))
                {
                    foreach (DirectoryEntry site in w3svc.Children)
                    {
                        if (site.SchemaClassName == "IIsWebServer")
                        {
                            // Convert.ToString turns a missing ServerComment into an empty string,
                            // not null.
                            sites.Add(Convert.ToString(site.Properties["ServerComment"].Value));
                        }
                    }
                }
                return sites.ToArray();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                return null;
            }
        }

        public override bool IsVirtualDirectoryExists(string siteName, string virtualDirectory)
        {
            DirectoryEntry site = FindSite(siteName);
            // This is false when no site matches. A name such as "/app/" is trimmed to "app", so
            // the checked path ends in "/Root/app".
            return site != null && DirectoryEntry.Exists(site.Path + "/Root/" + virtualDirectory.Trim('/'));
        }

        protected override List<SiteBinding> GetBindings(string siteName)
        {
            var bindings = new List<SiteBinding>();
            DirectoryEntry site = FindSite(siteName);
            AddBindings(bindings, "http", site.Properties["ServerBindings"]);
            AddBindings(bindings, "https", site.Properties["SecureBindings"]);
            return bindings;
        }

        private static void AddBindings(List<SiteBinding> bindings, string protocol, PropertyValueCollection values)
        {
            foreach (object value in values)
            {
                string[] parts = Convert.ToString(value).Split(':');
                // The value ":80:" gives Address "", Port 80 and Host "". A value with only two
                // parts gets an empty Host.
                bindings.Add(new SiteBinding { Protocol = protocol, Address = parts[0], Port = int.Parse(parts[1]), Host = parts.Length > 2 ? parts[2] : string.Empty });
            }
        }

        private static DirectoryEntry FindSite(string siteName)
        {
            using (DirectoryEntry w3svc = new DirectoryEntry(W3SVC))
            {
                foreach (DirectoryEntry site in w3svc.Children)
                {
                    // The first matching site is returned, and names that differ only in case
                    // count as equal.
                    if (site.SchemaClassName == "IIsWebServer" && string.Equals(Convert.ToString(site.Properties["ServerComment"].Value), siteName, StringComparison.OrdinalIgnoreCase))
                    {
                        return site;
                    }
                }
            }
            return null;
        }
    }
}
