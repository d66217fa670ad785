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
        Document = 2,
        /// <summary>
        /// Value Three. The workflow table's code for an assessment is the database's; the code
        /// does not show it, and the next value after Document is taken.
        /// </summary>
        Assessment = 3
    }
}
