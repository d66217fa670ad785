using System;

namespace RAMServices.Definitions
{
    /// <summary>
    /// A service's host-local settings (IBaseService.Settings); no caller in this repository reads a member.
    /// </summary>
    [Serializable()]
    public struct SettingsType
    {
    }
}
