/*
 * Checks the identifiers used by the progress queries: a single invitation GUID, a group GUID, or
 * a whole InvitationInfo array.
 */
using System;
using RAM.IntegrationServices.Interfaces.DataContracts;

namespace RAM.IntegrationServices.Interfaces.Interfaces
{
    public interface IInvitationProgressValidater
    {
        void ValidInvitationGUID(Guid guid);
        void ValidInvitationGroupGUID(Guid guid);
        void ValidateInvitationInfo(InvitationInfo[] invInfo);
    }
}
