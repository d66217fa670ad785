using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using RAM.IntegrationServices.Interfaces.DataContracts;

namespace Alvovio.AM.Util
{
    /// <summary>
    /// What WebPortalLinks asks of IIS, whatever its version: the sites, whether a site holds a
    /// virtual directory, and the site's bindings, from which the portal URL and the host info
    /// are made.
    /// </summary>
    public abstract class IISManagement
    {
        /// <summary>One site binding: protocol, IP address ("*" for all), port and host header.</summary>
        protected class SiteBinding
        {
            public string Protocol;
            public string Address;
            public int Port;
            public string Host;
        }

        /// <summary>The names of all sites, or null when IIS can't be read.</summary>
        public abstract string[] EnumerateSites();

        public abstract bool IsVirtualDirectoryExists(string siteName, string virtualDirectory);

        /// <summary>The site's http and https bindings.</summary>
        protected abstract List<SiteBinding> GetBindings(string siteName);

        /// <summary>
        /// The portal's URL on the site's first HTTPS binding, else its first HTTP one; the host is
        /// the binding's host header, else this machine's full name, and a default port is left out.
        /// </summary>
        public WebPortalURLInformation GetCCSAMWebPortalURL(string siteName, string virtualDirectory)
        {
            List<SiteBinding> bindings = GetBindings(siteName);
            SiteBinding binding = bindings.FirstOrDefault(b => b.Protocol == "https") ?? bindings.FirstOrDefault(b => b.Protocol == "http");
            if (binding == null)
            {
                throw new ApplicationException("The web site " + siteName + " has no http or https binding.");
            }

            string host = string.IsNullOrEmpty(binding.Host) ? GetFQDN() : binding.Host;
            bool defaultPort = (binding.Protocol == "https" && binding.Port == 443) || (binding.Protocol == "http" && binding.Port == 80);
            string url = string.Format("{0}://{1}{2}/{3}", binding.Protocol, host, defaultPort ? string.Empty : ":" + binding.Port, virtualDirectory.Trim('/'));
            Logger.Instance.Message("Web portal URL of {0}/{1}: {2}", siteName, virtualDirectory, url);
            return new WebPortalURLInformation { WebPortalURL = url };
        }

        /// <summary>
        /// This machine's name and full name, with the addresses and host headers of the site's
        /// bindings whose protocol is one of those given; a binding on all addresses gives this
        /// machine's addresses.
        /// </summary>
        public HostInfo GetHostInfo(string siteName, List<string> protocols)
        {
            var bindings = GetBindings(siteName).Where(b => protocols == null || protocols.Contains(b.Protocol, StringComparer.OrdinalIgnoreCase)).ToList();
            var addresses = new List<string>();
            foreach (SiteBinding binding in bindings)
            {
                IEnumerable<string> bound = binding.Address == "*" || string.IsNullOrEmpty(binding.Address)
                    ? Dns.GetHostAddresses(Dns.GetHostName()).Select(a => a.ToString())
                    : new[] { binding.Address };
                addresses.AddRange(bound.Where(a => !addresses.Contains(a)));
            }

            return new HostInfo
            {
                Name = Environment.MachineName,
                FQDN = GetFQDN(),
                IPAddresses = addresses,
                HostHeaders = bindings.Select(b => b.Host).Where(h => !string.IsNullOrEmpty(h)).Distinct(StringComparer.OrdinalIgnoreCase).ToList()
            };
        }

        protected static string GetFQDN()
        {
            return Dns.GetHostEntry(Dns.GetHostName()).HostName;
        }
    }
}
