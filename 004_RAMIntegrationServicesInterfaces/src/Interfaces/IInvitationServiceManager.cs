using System;

namespace RAM.IntegrationServices.Interfaces.Interfaces
{
    /// <summary>
    /// The invitation service's business side: the service class hands each operation of IRAMInvitationService to it.
    /// </summary>
    public interface IInvitationServiceManager : IRAMInvitationService
    {
    }
}
