/*
 * Outcome and run-state values; None is the default, zero value.
 */
namespace RalriVio.Models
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
