/*
 * Outcome flag for one query run, with failure zero and success one.
 */
namespace StressTesterCommon
{
    public enum QueryExecuteStatus
    {
        QueryFailed = 0,
        QuerySucceeded =1
    }
}
