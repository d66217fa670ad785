/*
 * Fault detail carrying the offending email address and a message. Among the service contracts,
 * only AddUser declares it.
 */
using System;
using System.Runtime.Serialization;

namespace RAM.IntegrationServices.Interfaces.FaultContracts
{
    [DataContract]
    public class InvalidEmail
    {
        [DataMember]
        public String EmailAddress { get; set; }
        
        [DataMember]
        public String Message { get; set; }
    }
}
