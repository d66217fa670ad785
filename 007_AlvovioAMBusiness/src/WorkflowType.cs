namespace Alvovio.AM.Business
{
    /// <remarks>WorkflowType</remarks>
    public enum WorkflowType
    {
        /// <summary>
        /// Value One
        /// </summary>
        Admin = 1,
        /// <summary>
        /// Value Two
        /// </summary>
        Enduser = 2
    }
}
