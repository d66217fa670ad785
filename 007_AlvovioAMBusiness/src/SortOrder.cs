namespace Alvovio.AM.Business
{
    /// <remarks>SortOrder</remarks>
    public enum SortOrder
    {
        /// <summary>
        /// Value Zero
        /// </summary>
        Ascending = 0,
        /// <summary>
        /// Value One
        /// </summary>
        Descending = 1
    }
}
