/*
 * Serializable pairing of an XMLRType record with a user name, returned by the storage service's
 * invitation detail lookups.
 */
using System;

namespace RAMServices.Definitions
{
    [Serializable()]
    public struct InvitationDetails
    {
        public XMLRType XMLRInfo;
        public string UserName;
    }
}
