/*
 * Identifies and describes an invitation template; its Invitations array is null until assigned.
 */
using System;

namespace RAMServices.Definitions
{
    [Serializable()]
    public class InvitationTemplateType
    {
        public Guid InvitationTemplateGUID;

        public string DisplayName;

        public string Description;

        public NewInvitationType[] Invitations;
    }
}
