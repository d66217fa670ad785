/*
 * Serializable data contract describing a user through identifiers, names, email, type, path,
 * level, comments and an enabled flag. It holds no logic, and a list of these is carried by
 * UserAssessmentInvitationInfo.
 */
using System;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// DataContractSerializer writes only the properties marked DataMember.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract()]
    public class UserInfo
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public String SID { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public String Name{get;set;}

        [System.Runtime.Serialization.DataMemberAttribute()]
        public String DisplayName{get;set;}

        [System.Runtime.Serialization.DataMemberAttribute()]
        public String Email { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public UserInfoType UserInfoType { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public String Path { get; set; }

        /// <summary>
        /// There is no range check, so any Int32 the caller sets is kept.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Int32 UserLevel { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public String Comments { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Enabled { get; set; }


    }

}
