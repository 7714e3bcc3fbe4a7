/*
 * Gives Model.MessageInfo a name in this namespace without adding members.
 */
namespace RalriVio.Models
{
    public class SendMessageInfo : Model.MessageInfo
    {
    }
}
