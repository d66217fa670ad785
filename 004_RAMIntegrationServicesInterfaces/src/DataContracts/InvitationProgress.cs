/*
 * Reports one user's progress on an invitation, returned by the progress operations of
 * IRAMInvitationService. It holds question and answer counts, submission state, score against the
 * pass mark, remaining attempts and timestamps.
 */
using System;
using System.Runtime.Serialization;

namespace RAM.IntegrationServices.Interfaces.DataContracts
{
    [DataContract]
    public class InvitationProgress : IExtensibleDataObject
    {
        [DataMember]
        public Guid InvitationID { get; set; }
        [DataMember]
        public String QuestionnaireID { get; set; }
        [DataMember]
        public String SAMAccountName { get; set; }
        [DataMember]
        public int QuestionCount { get; set; }
        [DataMember]
        public int AnsweredCount { get; set; }
        /// <summary>
        /// Stored as its own float rather than derived from QuestionCount and AnsweredCount, so
        /// nothing in this contract keeps the three consistent.
        /// </summary>
        [DataMember]
        public float AnsweredPercentage { get; set; }
        [DataMember]
        public bool IsSubmitted { get; set; }
        [DataMember]
        public float UserScore { get; set; }
        [DataMember]
        public float PassingPercent { get; set; }
        [DataMember]
        public int NumOfChancesLeft { get; set; }
        [DataMember]
        public DateTime CreatedDate { get; set; }
        [DataMember]
        public DateTime ModifiedDate { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
