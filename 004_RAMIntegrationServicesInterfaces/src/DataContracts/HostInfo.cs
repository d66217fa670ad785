/*
 * Describes a host by name, fully qualified domain name and lists of IP addresses and host
 * headers, as a WCF data contract. The serializer does not run constructors, so either list is
 * null when the sender omits it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace RAM.IntegrationServices.Interfaces.DataContracts
{
    [DataContract]
    public class HostInfo : IExtensibleDataObject
    {
        [DataMember]
        public String Name { get; set; }
        [DataMember]
        public String FQDN { get; set; }
        [DataMember]
        public List<String> IPAddresses { get; set; }
        [DataMember]
        public List<String> HostHeaders { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
