namespace Alvovio.AM.Business
{
    /// <remarks>InvitationPrerequisiteDataFetchType</remarks>
    public enum InvitationPrerequisiteDataFetchType
    {
        /// <summary>
        /// Value Zero
        /// </summary>
        All = 0,
        /// <summary>
        /// Value One
        /// </summary>
        OnlyInvitationPrerequisite = 1
    }
}
