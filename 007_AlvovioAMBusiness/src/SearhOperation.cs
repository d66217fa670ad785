namespace Alvovio.AM.Business
{
    /// <remarks>SearhOperation</remarks>
    public enum SearhOperation
    {
        /// <summary>
        /// Value One
        /// </summary>
        Contains = 1
    }
}
