/*
 * WCF contract that does not derive from the base service. It creates invitations from a template
 * with an expiry date and sends reminders either for a whole template or for one invitation.
 */
using System;
using System.ServiceModel;

namespace RAMServices.Definitions
{
    [ServiceContract()]
    public interface IInvitationHelperVB
    {
        [OperationContract()]
        ReturnType[] Invite(Guid InvitationTemplateGUID, DateTime ExpirationDate);

        [OperationContract()]
        ReturnType[] Remind(Guid InvitationTemplateGUID);

        [OperationContract()]
        ReturnType RemindByInvitationID(Guid InvitationGUID);
    }
}
