/*
 * Single-method contract for checking an InvitationCreationRequest, reporting problems by throwing
 * since it returns nothing.
 */
using RAM.IntegrationServices.Interfaces.DataContracts;

namespace RAM.IntegrationServices.Interfaces.Interfaces
{
    public interface IInvitationRequestValidater
    {
        void ValidateInvitationRequestValid(InvitationCreationRequest request);
    }
}
