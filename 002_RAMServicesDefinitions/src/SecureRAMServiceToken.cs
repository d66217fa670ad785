/*
 * Carries a user's identity, permission level, encrypted token text and IP address, along with a
 * success flag and error message.
 */
using System;
using System.ServiceModel;

namespace RAMServices.Definitions
{
    [Serializable(), DataContractFormat()]
    public class SecureRAMServiceToken
    {
        /// <summary>
        /// Starts as a failed, empty token: Guid.Empty, UserPermissions.NonExist, IPAddress
        /// "localhost", null UserName and EncryptedToken, and empty strings elsewhere.
        /// </summary>
        public SecureRAMServiceToken()
        {
            this.UNUSED = string.Empty;
            this.ErrorMessage = string.Empty;
            this.IsSuccessful = false;
            this.UserGUID = Guid.Empty;
            this.UserName = null;
            this.UserLevel = UserPermissions.NonExist;
            this.EncryptedToken = null;
            this.IPAddress = "localhost";
        }

        /// <summary>
        /// Chains to the parameterless constructor, so every field not passed keeps those defaults.
        /// </summary>
        public SecureRAMServiceToken(bool IsSuccessful, string ErrorMessage) : this()
        {
            this.IsSuccessful = IsSuccessful;
            this.ErrorMessage = ErrorMessage;
        }

        public string UNUSED;

        public string ErrorMessage;

        public bool IsSuccessful;

        public Guid UserGUID;

        public string UserName;

        public UserPermissions UserLevel;

        public string EncryptedToken;

        public string IPAddress;
    }
}
