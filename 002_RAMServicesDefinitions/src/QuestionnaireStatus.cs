/*
 * Serializable status enum with explicit values. None is -1, New through Declined run 0 to 8, and
 * ReachingExpiry jumps to 99. DelegateeData stores this type, while NewInvitationType and
 * DelegateSentReqData keep status as a raw int.
 */
using System;

namespace RAMServices.Definitions
{
    [Serializable()]
    public enum QuestionnaireStatus
    {
        None = -1,
        New = 0,
        Delegated = 1,
        Resent = 2,
        InProgress = 3,
        Expired = 4,
        Completed = 5,
        Submitted = 6,
        DeclinePending = 7,
        Declined = 8,
        ReachingExpiry = 99
    }
}
