namespace Alvovio.AM.Business
{
    /// <summary>
    /// The return code of RAM.InsertOrUpdateQuestionResultsWithBroker after it matched the answers
    /// against the scoring criteria. The code is the database's and is not shown in the code: 0
    /// is taken as success and 1 as criteria not matched.
    /// </summary>
    public enum CriteriaMatchingOutput
    {
        ScoringCriteriaNotMatched = 1
    }
}
