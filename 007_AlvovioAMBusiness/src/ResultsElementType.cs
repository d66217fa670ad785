/*
 * Internal enum naming kinds of results elements, implicitly numbered from zero in declaration
 * order.
 */
namespace Alvovio.AM.Business
{
    internal enum ResultsElementType
    {
        NOT_APPLICABLE,
        TEST_ACTION_RESULTS,
        QUESTIONNARIE_RESULTS,
        ARTIFACT_RESULTS
    }
}
