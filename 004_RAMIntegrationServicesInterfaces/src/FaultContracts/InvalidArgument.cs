/*
 * Fault detail naming a rejected argument with a message. Every operation in these contracts that
 * takes a parameter declares it.
 */
using System;
using System.Runtime.Serialization;

namespace RAM.IntegrationServices.Interfaces.FaultContracts
{
    [DataContract]
    public class InvalidArgument
    {
        [DataMember]
        public String ArgumentName { get; set; }

        [DataMember]
        public String Message { get; set; }
    }
}
