using System;

namespace RAM.IntegrationServices.Interfaces.Interfaces
{
    /// <summary>
    /// The user service's business side: the service class hands each operation of IRAMUserService to it.
    /// </summary>
    public interface IUserServiceManager : IRAMUserService
    {
    }
}
