/*
 * Serializable Guid and title pair returned by the storage service's Ocil document calls.
 */
using System;

namespace RAMServices.Definitions
{
    [Serializable()]
    public struct OcilDocumentType
    {
        public Guid OcilId;
        public String Title;
    }
}
