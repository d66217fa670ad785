using System;

namespace RAM.IntegrationServices.Interfaces.Interfaces
{
    /// <summary>
    /// The web URI provider service's business side: the service class hands each operation of IWebURIProviderService to it.
    /// </summary>
    public interface IWebURIProviderServiceManager : IWebURIProviderService
    {
    }
}
