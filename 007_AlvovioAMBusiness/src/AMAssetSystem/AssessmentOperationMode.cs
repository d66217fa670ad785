namespace Alvovio.AM.Business.AMAssetSystem
{
    /// <remarks>AssessmentOperationMode</remarks>
    public enum AssessmentOperationMode
    {
        /// <summary>
        /// Value Zero
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Value One
        /// </summary>
        PACreateAssessment = 1,
        /// <summary>
        /// Value Two
        /// </summary>
        BACreateAssessment = 2,
        /// <summary>
        /// Value Three
        /// </summary>
        PAEditAssessment = 3,
        /// <summary>
        /// Value Four
        /// </summary>
        BAEditAssessment = 4,
        /// <summary>
        /// Value Five
        /// </summary>
        PAEditScheduledAssessment = 5,
        /// <summary>
        /// Value Six
        /// </summary>
        BAEditScheduledAssessment = 6 
    }
}
