/*
 * Fault detail naming the account that could not be found, together with a readable message.
 */
using System;
using System.Runtime.Serialization;

namespace RAM.IntegrationServices.Interfaces.FaultContracts
{
    [DataContract]
    public class AccountNotFound
    {
        [DataMember]
        public String Account { get; set; }
        [DataMember]
        public String Message { get; set; }
    }
}
