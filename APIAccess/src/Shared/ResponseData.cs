/*
 * Holds the shapes of an API reply and a login request. ResponseData pairs a status code and
 * message with a ResponseResult carrying user identity and token strings. ChatUserLogin carries
 * the credentials that are sent.
 */
using System;

namespace APIAccess.Shared
{
    /// <summary>
    /// The explicit numbers fix the integer value each code has when serialized as a number.
    /// </summary>
    public enum ResponseCode
    {
        Error = 0,
        Success = 1,
        UserNotFound = 2,
        UserNeedToVerify = 3
    }
    public class ResponseData
    {
        public ResponseCode ResponseCode { get; set; }
        public string ResponseMessage { get; set; }

        public ResponseResult Result { get; set; }

    }
    public class ResponseResult
    {
        public Guid userid { get; set; }
        public string name { get; set; }
        public string appUserId { get; set; }
        public string token { get; set; }

        public string refreshtoken { get; set; }
    }


    public class ChatUserLogin
    {
        public string AppId { get; set; }
        public string AppUserId { get; set; }
        public string Pwd { get; set; }

    }
}
