using System;
using RAMServices.Definitions;
namespace Alvovio.AM.Business
{
    /// <summary>
    /// This class is implemented to construct strongly typed
    /// parameter for Invitation status update.
    /// </summary>
    [Serializable]
    public class InvitationStatusUpdateCriteria
    {
        public Guid InivitationID { get; set; }
        public QuestionnaireStatus Status { get; set; }

        public InvitationStatusUpdateCriteria()
        {
        }
    }
}
