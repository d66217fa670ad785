using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Web.Administration;

namespace Alvovio.AM.Util
{
    /// <summary>
    /// IIS 7 and later, through Microsoft.Web.Administration. A virtual directory is an
    /// application of the site, or a virtual directory of its root application.
    /// </summary>
    public class IISMgmtMWA : IISManagement
    {
        public override string[] EnumerateSites()
        {
            try
            {
                using (ServerManager serverManager = new ServerManager())
                {
                    return serverManager.Sites.Select(s => s.Name).ToArray();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                return null;
            }
        }

        public override bool IsVirtualDirectoryExists(string siteName, string virtualDirectory)
        {
            string path = "/" + virtualDirectory.Trim('/');
            using (ServerManager serverManager = new ServerManager())
            {
                Site site = serverManager.Sites[siteName];
                if (site == null)
                {
                    return false;
                }

                Application root = site.Applications["/"];
                return site.Applications[path] != null || (root != null && root.VirtualDirectories[path] != null);
            }
        }

        protected override List<SiteBinding> GetBindings(string siteName)
        {
            using (ServerManager serverManager = new ServerManager())
            {
                // Only http and https bindings carry an IP address, port and host header; a site's
                // net.tcp or net.pipe bindings (such as "808:*") don't.
                return serverManager.Sites[siteName].Bindings.Where(b => b.Protocol == "http" || b.Protocol == "https").Select(b => new SiteBinding
                {
                    Protocol = b.Protocol,
                    Address = b.BindingInformation.Split(':')[0],
                    Port = b.EndPoint.Port,
                    Host = b.Host
                }).ToList();
            }
        }
    }
}
