namespace Alvovio.AM.Business
{
    /// <remarks>WeightDefaultNames</remarks>
    public enum WeightDefaultNames
    {
        /// <summary>
        /// Value 1
        /// </summary>
        NotSet = 1,
        /// <summary>
        /// Value 2
        /// </summary>
        Minimal = 2,
        /// <summary>
        /// Value 3
        /// </summary>
        Moderate = 3,
        /// <summary>
        /// Value 4
        /// </summary>
        Severe = 4,
        /// <summary>
        /// Value 5
        /// </summary>
        VerySevere = 5,
        /// <summary>
        /// Value 6
        /// </summary>
        Extreme = 6
    }
}
