using System;

namespace RAMServices.Definitions
{
    /// <summary>
    /// One RAM user or group account. A value type: a look-up that finds nothing gives an empty
    /// UserGUID and a null Username.
    /// </summary>
    [Serializable()]
    public struct UserAccountType
    {
        public Guid UserGUID;
        public string Username;
        public string UserSID;
        public string EmailAddress;
        public bool IsGroup;
        public UserPermissions UserLevel;
    }
}
