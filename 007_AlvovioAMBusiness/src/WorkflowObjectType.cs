namespace Alvovio.AM.Business
{
    /// <remarks>WorkflowObjectType</remarks>
    public enum WorkflowObjectType
    {
        /// <summary>
        /// Value One
        /// </summary>
        Invitation = 1,
        /// <summary>
        /// Value Two
        /// </summary>
        Document = 2
    }
}
