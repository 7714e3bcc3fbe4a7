/*
 * Holds a topic message's title, body, image URL and string key-value data; Data is null until
 * assigned.
 */
using System.Collections.Generic;

namespace LicenseModel
{
    public class FcmMessage
    {
        public string Topic { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public string ImageUrl { get; set; }
        public Dictionary<string, string> Data { get; set; }
    }
}
