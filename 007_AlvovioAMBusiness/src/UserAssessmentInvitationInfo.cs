/*
 * Extends the invitation contract with invited users and options for scoring user assessments.
 */
using System;
using System.Collections.Generic;

namespace Alvovio.AM.Business
{
    [Serializable]
    [System.Runtime.Serialization.DataContract()]
    public class UserAssessmentInvitationInfo:InvitationInfo
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public List<UserInfo> UserInfoList{get;set;}

        /// <summary>
        /// As a byte, this goes up to 255, and no 0 to 100 range is enforced here.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte MinimumPassingPercentage { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ShowCorrectAnswersAfterLastAttempt { get; set; }
    }
}
