/*
 * Carries an account's SAM account name, email address and group flag as a WCF data contract,
 * keeping unknown incoming members in ExtensionData.
 */
using System;
using System.Runtime.Serialization;


namespace RAM.IntegrationServices.Interfaces.DataContracts
{
    [DataContract]
    public class ADAccountInfo : IExtensibleDataObject
    {
        [DataMember]
        public String SAMAccountName { get; set; }
        [DataMember]
        public String EmailAddress { get; set; }
        [DataMember]
        public bool IsGroup { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
