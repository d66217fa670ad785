namespace Alvovio.AM.Business
{
    /// <remarks>WeightDefaultColors</remarks>
    public enum WeightDefaultColors
    {
        /// <summary>
        /// Value One
        /// </summary>
        White = 1,
        /// <summary>
        /// Value Two
        /// </summary>
        Black = 2,
        /// <summary>
        /// Value Three
        /// </summary>
        Yellow = 3,
        /// <summary>
        /// Value Four
        /// </summary>
        Gold = 4,
        /// <summary>
        /// Value Five
        /// </summary>
        Crimson = 5,
        /// <summary>
        /// Value Six
        /// </summary>
        Purple = 6,
        /// <summary>
        /// Value Seven
        /// </summary>
        DimGray = 7,
        /// <summary>
        /// Value Eight
        /// </summary>
        MediumSeaGreen = 8,
        /// <summary>
        /// Value Nine
        /// </summary>
        Violet = 9
    }
}
