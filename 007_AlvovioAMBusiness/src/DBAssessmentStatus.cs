namespace Alvovio.AM.Business
{
    /// <remarks>DBAssessmentStatus</remarks>
    public enum DBAssessmentStatus
    {
        /// <summary>
        /// Value One
        /// </summary>
        Sent = 1,
        /// <summary>
        /// Value Two
        /// </summary>
        Scheduled = 2,
        /// <summary>
        /// Value Three
        /// </summary>
        ScheduledSentError = 3
    }
}
