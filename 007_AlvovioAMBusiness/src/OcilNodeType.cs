using System;

namespace Alvovio.AM.Business
{
    /// <remarks>OcilNodeType</remarks>
    [Serializable]
    public enum OcilNodeType
    {
        /// <summary>
        /// Value One
        /// </summary>
        OcilNode = 1,
        /// <summary>
        /// Value Two
        /// </summary>
        DocumentNode = 2,
        /// <summary>
        /// Value Three
        /// </summary>
        QuestionnaireNode = 3,
        /// <summary>
        /// Value Four
        /// </summary>
        QuestionNode = 4
    }
}
