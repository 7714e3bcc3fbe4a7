/*
 * Pairs Message text with an untyped Obj payload that readers must cast themselves.
 */
namespace RalriVio.Models
{
    public class SignalrMessage
    {
        public string Message { get; set; }
        public object Obj { get; set; }
    }
}
