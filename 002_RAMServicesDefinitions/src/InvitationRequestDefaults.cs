/*
 * Carries three integer limits for invitation requests, each zero until set.
 */
using System;

namespace RAMServices.Definitions
{
    [Serializable()]
    public class InvitationRequestDefaults
    {
        public int MaxInvitationName;
        public int MaxNoOfAllowedChances;
        public int MaxNoOfQuestionsPerPage;
    }
}
