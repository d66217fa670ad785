/*
 * Serializable holder for a single invitation Guid, set once in the constructor and exposed only
 * through a read-only property.
 */
using System;
using Alvovio.AM.Util;

namespace Alvovio.AM.Business
{
    [Serializable]
    public class InvitationLastAccessedDateUpdateCriteria
    {
        private Guid _invitationId;

        public Guid InivitationId
        {
            get
            {
                return _invitationId;
            }
        }

        public InvitationLastAccessedDateUpdateCriteria(Guid invitationId)
        {
            _invitationId = invitationId;
        }
    }
}
