/*
 * Extends User with token and refresh_token strings as plain properties.
 */
namespace RalriVio.Models
{
    public class UserInfo : User
    {
        public string token { get; set; }
        public string refresh_token { get; set; }
    }
}
