/*
 * Implements IWebURIProviderService by forwarding each member to another IWebURIProviderService
 * obtained from RAMObjectFactory on every call. Portal URIs, the admin base URL and host details
 * come back unchanged, and the class keeps no state of its own.
 */
using RAM.IntegrationServices.Interfaces;
using RAM.IntegrationServices.Interfaces.DataContracts;
using RAM.IntegrationServices.Interfaces.Interfaces;
using RAM.IntegrationServices.Common;

namespace RAM.IntegrationServices.Services
{
    public class WebURIProviderService : IWebURIProviderService
    {
        public string GetCCSAMEndUserWebPortalURI()
        {
            IWebURIProviderService svc = RAMObjectFactory.GetWebURIProviderManager();
            return svc.GetCCSAMEndUserWebPortalURI();
        }

        public string GetCCSAMAdminWebPortalURI()
        {
            IWebURIProviderService svc = RAMObjectFactory.GetWebURIProviderManager();
            return svc.GetCCSAMAdminWebPortalURI();
        }

        /// <summary>
        /// The method returns nothing, so the caller only learns of a failure if the manager
        /// throws.
        /// </summary>
        public void RegisterTrustedHost(HostInfo trustedHost)
        {
            IWebURIProviderService svc = RAMObjectFactory.GetWebURIProviderManager();
            svc.RegisterTrustedHost(trustedHost);
        }

        public HostInfo GetHostInfo()
        {
            IWebURIProviderService svc = RAMObjectFactory.GetWebURIProviderManager();
            return svc.GetHostInfo();
        }

        public string GetCCSAMAdminBaseUrl()
        {
            IWebURIProviderService svc = RAMObjectFactory.GetWebURIProviderManager();
            return svc.GetCCSAMAdminBaseUrl();
        }
    }
}
