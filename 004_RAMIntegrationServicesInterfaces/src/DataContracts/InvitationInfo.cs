/*
 * Identifies one invitation by three GUIDs: the invitation, its group and the account.
 * CreateInvitations returns it, and GetAllInvitationProgress takes it back.
 */
using System;
using System.Runtime.Serialization;

namespace RAM.IntegrationServices.Interfaces.DataContracts
{
    [DataContract]
    public class InvitationInfo : IExtensibleDataObject
    {
        [DataMember]
        public Guid InvitationID { get; set; }
        [DataMember]
        public Guid InvitationGroupID { get; set; }
        [DataMember]
        public Guid AccountID { get; set; }
        
        public ExtensionDataObject ExtensionData { get; set; }
    }
}
