namespace Alvovio.AM.Business
{
    /// <remarks>Operations</remarks>
    public enum Operations
    {
        /// <summary>
        /// Value One
        /// </summary>
        AND = 1,
        /// <summary>
        /// Value Two
        /// </summary>
        OR = 2
    }
}
