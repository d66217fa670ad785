/*
 * Fault detail identifying a missing invitation as text, so a GUID must be formatted as a string
 * before filling it.
 */
using System;
using System.Runtime.Serialization;

namespace RAM.IntegrationServices.Interfaces.FaultContracts
{
    [DataContract]
    public class InvitationNotFound
    {
        [DataMember]
        public String InvitationIdentifier { get; set; }

        [DataMember]
        public String Message { get; set; }
    }
}
