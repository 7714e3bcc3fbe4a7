/*
 * Holds one message content for a set of phone numbers, plus a reference string.
 */
namespace LicenseModel
{
    public class MessageInfo
    {
        public string[] PhoneNos { get; set; }
        public string Content { get; set; }
        public string Ref { get; set; }
    }
}
