using System;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// This class is implemented to construct strongly typed
    /// parameter for InvitationInfo Fetch.
    /// </summary>
    [Serializable]
    public class InvitationInfoCriteria
    {
        public Guid InivitationID { get; set; }
        public Guid UserID { get; set; }
        public InvitationInfoCriteria()
        {

        }
    }
}
