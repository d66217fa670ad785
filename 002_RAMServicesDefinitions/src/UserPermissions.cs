using System;

namespace RAMServices.Definitions
{
    /// <summary>
    /// A caller's level in RAM. The values are the users table's UserLevel: the code stores an end
    /// user as 3, and the others are taken in order from that (NonExist for a caller with no row).
    /// </summary>
    [Serializable()]
    public enum UserPermissions
    {
        NonExist = 0,
        Admin = 1,
        PowerUser = 2,
        End = 3
    }
}
