namespace Alvovio.AM.Util
{
    /// <summary>
    /// The severity of an answer's condition. The values are the database's severity weights,
    /// which the code does not list: a passing answer is imported with severity 1 (ConditionList),
    /// and the default weight 0 is "weight will not be used on answer" (OCIL's default severities).
    /// </summary>
    public enum TestActionSeverity
    {
        DISABLED = 0,
        INFO = 1
    }
}
