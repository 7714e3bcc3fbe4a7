/*
 * Plain data shapes for a chat sign-in request, the sign-in result with its tokens, and messages
 * sent over a chat hub; none of them holds logic.
 */
namespace RalriVio.Models
{
    public class Response
    {
        public Response()
        {
        }
    }

    public class ChatRequestInfo
    {
        public string AppId { get; set; }
        public string AppUserId { get; set; }
        public string Pwd { get; set; }
    }

    public class ChatResponseResult
    {
        public string userid { get; set; }
        public string name { get; set; }
        public string appUserId { get; set; }
        public string token { get; set; }
        public string refreshtoken { get; set; }
    }

    public class ChatHubMessage
    {
        public string ActName { get; set; }
        public string ActType { get; set; }
        public string UserId { get; set; }
        public string RefId { get; set; }
        /// <summary>
        /// Typed as object so one message shape can carry payloads of any type.
        /// </summary>
        public object Value { get; set; }
    }

}
