/*
 * Outcome and run-state values: none, success, fail, running or not running.
 */
namespace IxsaZa.Models
{
    public enum Status
    {
        None,
        Success,
        Fail,
        Running,
        NotRunning
    }
}
