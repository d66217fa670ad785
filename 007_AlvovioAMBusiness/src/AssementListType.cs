namespace Alvovio.AM.Business
{
    /// <remarks>AssementListType</remarks>
    public enum AssementListType
    {
        /// <summary>
        /// Value Zero
        /// </summary>
        All = 0,
        /// <summary>
        /// Value One
        /// </summary>
        Active = 1,
        /// <summary>
        /// Value Two
        /// </summary>
        Past = 2,
        /// <summary>
        /// Value Three
        /// </summary>
        Single = 3,
        /// <summary>
        /// Value Four
        /// </summary>
        Report = 4,
        /// <summary>
        /// Value Five
        /// </summary>
        NameList = 5
    }
}
