/*
 * Holds a chat user's app identity, profile, type, optional branch, two tokens and connection
 * fields. It carries no key or validation attributes, so nothing here checks lengths or required
 * values. BranchId is nullable, so it can be left unset.
 */
using System;

namespace LicenseModel
{
    public class ChatUserAccount
    {
        public string AppId { get; set; }
        public string AppUserId { get; set; }
        public Guid UserId { get; set; }
        public string Name { get; set; }
        public string Nick { get; set; }
        public string Mobile { get; set; }
        public string Pwd { get; set; }
        public string UserType { get; set; }
        public Guid? BranchId { get; set; }
        public string Token1 { get; set; }
        public string Token2 { get; set; }
        public string ImgUrl { get; set; }
        public string AccStat { get; set; }
        public string ConnStat { get; set; }
        public string ConnId { get; set; }
    }
}
