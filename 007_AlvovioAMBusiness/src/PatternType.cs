namespace Alvovio.AM.Business
{
    /// <remarks>PatternType</remarks>
    public enum PatternType
    {
        /// <summary>
        /// Value One
        /// </summary>
        QuestionnaireId = 1,
        /// <summary>
        /// Value Two
        /// </summary>
        TestActionId = 2,
        /// <summary>
        /// Value Three
        /// </summary>
        QuestionId = 3,
        /// <summary>
        /// Value Four
        /// </summary>
        ChoiceId = 4,
        /// <summary>
        /// Value Five
        /// </summary>
        ChoiceGroupId = 5,
        /// <summary>
        /// Value Six
        /// </summary>
        VariableId = 6,
        /// <summary>
        /// Value Seven
        /// </summary>
        ArtifactId = 7,
        /// <summary>
        /// Value Eight
        /// </summary>
        UserId = 8,
        /// <summary>
        /// Value Nine
        /// </summary>
        SystemId = 9
    }
}
