using System.Collections.Generic;


namespace Alvovio.AM.Business.AMModel
{
    /// <summary>
    /// This model class holds the with whom does the individual user/recipient/assessor need to be co-ordinating with.
    /// Those assessors till are Delegates and Approvers.
    /// </summary>
    public class InvitedDelegates
    {
        /// <summary>
        /// The invitation these delegates belong to.
        /// </summary>
        public string InvitationID { get; set; }

        public string OrigExpDt { get; set; }

        /// <summary>
        /// Expiry Date
        /// </summary>
        public string ExpDate { get; set; }

        /// <summary>
        /// Expiry Date without current user due date
        /// </summary>
        public string ExpDateWOCU { get; set; }

        /// <summary>
        /// Comments Added
        /// </summary>
        public string Comments { get; set; }

        /// <summary>
        /// Reminders for this invitation
        /// </summary>
        public int Reminder { get; set; }

        /// <summary>
        /// The delegates and approvers on this invitation.
        /// </summary>
        public IEnumerable<DelegateInfo> DList {get; set; }
    }
}
