/*
 * Exposes user lookups and creation by forwarding each call to an IUserServiceManager requested
 * from RAMObjectFactory. Results come back unchanged, and the class keeps no state between calls.
 */
using System;
using RAM.IntegrationServices.Common;
using RAM.IntegrationServices.Interfaces.DataContracts;
using RAM.IntegrationServices.Interfaces;
using RAM.IntegrationServices.Interfaces.Interfaces;

namespace RAM.IntegrationServices.Services
{
    public class RAMUserService : IRAMUserService
    {
        #region IRAMUserManager Members

        public bool DoesUserExist(string SAMAccountName)
        {
			IUserServiceManager userServiceManager = RAMObjectFactory.GetUserManager();
			return userServiceManager.DoesUserExist(SAMAccountName);
        }

        /// <summary>
        /// The returned Guid is whatever the manager assigns for the added account.
        /// </summary>
        public Guid AddUser(ADAccountInfo accountInfo)
        {
			IUserServiceManager userServiceManager = RAMObjectFactory.GetUserManager();
			return userServiceManager.AddUser(accountInfo);
        }

        public Guid GetUserID(string samAccountName)
        {
			IUserServiceManager userServiceManager = RAMObjectFactory.GetUserManager();
			return userServiceManager.GetUserID(samAccountName);
        }

        #endregion
    }
}
