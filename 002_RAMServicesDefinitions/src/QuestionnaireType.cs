/*
 * Serializable bundle of the questionnaire record, profile, both XML strings and the invitation,
 * returned by the storage service's GetQuestionnaireInfo.
 */
using System;

namespace RAMServices.Definitions
{
    [Serializable()]   
    public struct QuestionnaireType
    {
        public XMLQType XMLQInfo;
        public ProfileType Profile;
        public string XMLQ;
        public string XMLR;
        public NewInvitationType Invitation;
    }
}
