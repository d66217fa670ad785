/*
 * Fault detail holding only a message, usable as a WCF FaultContract type.
 */
using System;
using System.Runtime.Serialization;

namespace RAM.IntegrationServices.Interfaces.FaultContracts
{
    [DataContract]
    public class AccessDenied
    {
        [DataMember]
        public String Message { get; set; }
    }
}
