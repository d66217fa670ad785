/*
 * Bundles the inputs for creating invitations as a WCF data contract sent to CreateInvitations.
 * These inputs are the questionnaire, the target users, naming and comment text, and notification,
 * expiry, paging, quiz and delegation settings.
 */
using System;
using System.Runtime.Serialization;

namespace RAM.IntegrationServices.Interfaces.DataContracts
{
    [DataContract]
    public class InvitationCreationRequest : IExtensibleDataObject
    {
        [DataMember]
        public string QuestionnaireID { get; set; }
        [DataMember]
        public UserData[] UserData { get; set; }
        [DataMember]
        public string InvitationName { get; set; }
        [DataMember]
        public string Comment { get; set; }

        [DataMember]
        public bool SendNotifications { get; set; }

        [DataMember]
        public bool EnableExpiration { get; set; }
        /// <summary>
        /// This field is a non-nullable DateTime paired with EnableExpiration, so an omitted value
        /// deserializes as DateTime.MinValue rather than null.
        /// </summary>
        [DataMember]
        public DateTime ExpiryDate { get; set; }

        [DataMember]
        public int NumberOfQuestionPerPage { get; set; }
        [DataMember]
        public bool EnableQuizing { get; set; }
        [DataMember]
        public float PassingPercent { get; set; }
        [DataMember]
        public int NumOfChances { get; set; }
        [DataMember]
        public bool ShowWrongQuestions { get; set; }
        [DataMember]
        public bool ShowCorrectAnswers { get; set; }
        [DataMember]
        public Guid OcilId { get; set; }
        [DataMember]
        public bool CanDelegate { get; set; }

        /// <summary>
        /// A bare int with no named values in this contract.
        /// </summary>
        [DataMember]
        public int Status { get; set; }
        
        public ExtensionDataObject ExtensionData { get; set; }
    }
}
