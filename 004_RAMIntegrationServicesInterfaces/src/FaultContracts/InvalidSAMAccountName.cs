/*
 * Fault detail echoing the rejected SAM account name with a message. Several invitation and user
 * operations declare it.
 */
using System;
using System.Runtime.Serialization;

namespace RAM.IntegrationServices.Interfaces.FaultContracts
{
    [DataContract]
    public class InvalidSAMAccountName
    {
        [DataMember]
        public String SAMAccountName { get; set; }

        [DataMember]
        public String Message { get; set; }
    }
}
