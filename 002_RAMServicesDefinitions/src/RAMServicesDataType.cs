using System;

namespace RAMServices.Definitions
{
    /// <summary>
    /// The item that GetXMLRs takes and gives back; no caller in this repository reads a member.
    /// </summary>
    [Serializable()]
    public struct RAMServicesDataType
    {
    }
}
