/*
 * Pairs a message type string with an untyped payload object.
 */
namespace RalriVio.Models
{
    public class MessageInfo
    {
        public string MsgType { get; set; }
        public object Obj { get; set; }
    }
}
