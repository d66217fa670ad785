/*
 * Extends the base service contract to list and read invitation templates, to create an invitation
 * from a template and deadline and return its Guid, and to create a reminder with a bool result.
 */
using System;
using System.ServiceModel;


namespace RAMServices.Definitions
{
    [ServiceContract()]
    public interface IRAMServicesInvitation : IBaseService
    {
        [OperationContract()]
        InvitationTemplateData[] ListInvitationTemplates();

        [OperationContract()]
        InvitationTemplateData ReadInvitationTemplate(Guid invitationTemplateID);

        [OperationContract()]
        Guid CreateInvitation(Guid invitationTemplateID, DateTime deadline);

        [OperationContract()]
        bool CreateReminder(Guid invitationID);
      
    }
}
