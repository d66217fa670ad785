namespace Alvovio.AM.Business.AMAssetSystem
{
    /// <remarks>AssessmentStatus</remarks>
    public enum AssessmentStatus
    {
        /// <summary>
        /// Value Zero
        /// </summary>
        New = 0,
        /// <summary>
        /// Value One
        /// </summary>
        Sent = 1,
        /// <summary>
        /// Value Two
        /// </summary>
        Scheduled = 2
    }
}
