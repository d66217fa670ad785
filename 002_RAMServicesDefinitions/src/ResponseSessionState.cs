using System;

namespace RAMServices.Definitions
{
    /// <summary>
    /// The optional state filter of the response session listings; no caller in this repository
    /// names a member.
    /// </summary>
    [Serializable()]
    public enum ResponseSessionState
    {
        None = -1
    }
}
