/*
 * Groups invitation, invitation group and user GUIDs; unassigned ones stay Guid.Empty.
 */
using System;

namespace RAMServices.Definitions
{
    [Serializable()]
    public class InvitationReturnInfo
    {
        public Guid InvititationGUID;
        public Guid InvitationGroupGUID;
        public Guid UserGUID;
    }
}
