namespace Alvovio.AM.Business.AMModel
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using Csla;
    using Alvovio.AM.Business.ADModel;
    using Alvovio.AM.Util;
    using Alvovio.AM.Business.AMModel.QuestionnaireSectionBrowser;
    using Alvovio.Logging;


    #region class DelegateInfo

    /// <summary>
    /// Added to update List of assessments that are already delegated
    /// </summary>
    [DataContract]
    public class DelegateInfo : ADAccount
    {

        #region constructors
        /// <summary>
        /// A new delegate starts with InvitationSent = 0.
        /// </summary>
        public DelegateInfo()
        {
            this.InvitationSent = 0;
        }
        #endregion

        #region DataMemberAttribute Properties

        /// <summary>
        /// Can this delegate delegate further
        /// </summary>
        [DataMember]
        public bool DelegateFurther { get; set; }

        /// <summary>
        /// For UI display purposes
        /// </summary>
        [DataMember]
        public string DisplayStatus { get; set; }

        /// <summary>
        /// For UI display purposes
        /// </summary>
        [DataMember]
        public string CreateDate { get; set; }

        /// <summary>
        /// Invitation id for this delegate
        /// </summary>
        [DataMember]
        public string InvId { get; set; }

        /// <summary>
        /// The lower-case name is also the serialised member name, so renaming the property changes
        /// the contract.
        /// </summary>
        [DataMember]
        public string answered { get; set; }

        /// <summary>
        /// Serialised under the short name "InvSt". Clients bind to that name, not to the property
        /// name.
        /// </summary>
        [DataMember(Name = "InvSt")]
        public Int32 InvitationSent { get; set; }

        /// <summary>
        /// To set Status of UnBound Column while getting created
        /// </summary>
        public string UnBoundColumn { get; set; }

        /// <summary>
        /// To store workflow comments
        /// </summary>
        [DataMember]
        public string WorkflowComments { get; set; }

        /// <summary>
        /// To store Workflow Action
        /// </summary>
        [DataMember]
        public byte WorkflowAction { get; set; }
        
        /// <summary>
        /// To store Workflow action performed by
        /// </summary>
        [DataMember]
        public string WorkflowActionPerformedBy { get; set; }

        [DataMember]
        public string DisplayDueDate { get; set; }

        [DataMember]
        public QuestionnaireStatuses Status { get; set; }

        [DataMember]
        public IEnumerable<QuestionnaireSectionData> QuestionnaireSectionDataList { get; set; }
        #endregion
    }
    #endregion

}
