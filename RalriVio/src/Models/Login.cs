/*
 * Carries a login result: a success flag, a message, a token and a User, the last one marked
 * Ignore.
 */
using Model;

namespace RalriVio.Models
{
    public class Login
    {
        public bool isSuccess { get; set; }
        public string message { get; set; }
        public string token { get; set; }
        [Ignore]
        public User valnoTec_User { get; set; }
    }
}
