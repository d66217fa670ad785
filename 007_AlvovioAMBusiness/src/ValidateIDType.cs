namespace Alvovio.AM.Business
{
    /// <remarks>ValidateIDType</remarks>
    public enum ValidateIDType
    {
        /// <summary>
        /// Value Zero
        /// </summary>
        OCILXML = 0,
        /// <summary>
        /// Value One
        /// </summary>
        XMLQ = 1,
        /// <summary>
        /// Value Two
        /// </summary>
        XMLQ_DupIdCount = 2
    }
}
