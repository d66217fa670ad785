using System;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// Summary description for ResultCriteria
    /// </summary>
    [Serializable()]
    public class ResultCriteria
    {
        /// <summary>
        /// The invitation to look up. GetResult rejects Guid.Empty.
        /// </summary>
        public Guid InvitationId{ get; set; }
    }
}
