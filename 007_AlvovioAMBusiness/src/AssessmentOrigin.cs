namespace Alvovio.AM.Business
{
    /// <summary>
    /// Whether a document is the maker's predefined content: stored as IsPredefined, which the
    /// imports set to 1 for predefined content.
    /// </summary>
    public enum AssessmentOrigin
    {
        nonPredefinedAssessment = 0
    }
}
