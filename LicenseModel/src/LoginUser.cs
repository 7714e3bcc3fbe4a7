/*
 * Defines a login account, the login request and the token reply. LoginUser is keyed by loginId;
 * its password carries the Password attribute, and both loginId and the password are marked
 * UpdateIgnore.
 */
using LicenseModel.Attributes;
using System.ComponentModel.DataAnnotations;

namespace LicenseModel
{
    public class LoginUser
    {
        [PrimaryKey]
        [UpdateIgnore]
        [Required(ErrorMessage = "Please fill login ID.")]
        [StringLength(50, ErrorMessage = "Device ID too long (50 character limit).")]
        public string loginId { get; set; }
        [Required(ErrorMessage = "Please fill name.")]
        [StringLength(50, ErrorMessage = "Name too long (50 character limit).")]
        public string name { get; set; }
        [StringLength(50, ErrorMessage = "User level too long (50 character limit).")]
        public string userLevel { get; set; }
        [Password()]
        [UpdateIgnore]
        [StringLength(50, ErrorMessage = "Password too long (100 character limit).")]
        public string pwd { get; set; }
        /// <summary>
        /// verifyCode and refreshToken carry no attributes, so they may be null or of any length.
        /// </summary>
        public string verifyCode { get; set; }
        public string refreshToken { get; set; }
    }

    public class LoginParam
    {
        public string loginId { get; set; }
        public string pwd { get; set; }
    }

    /// <summary>
    /// Returns the login ID and name with a token and a refresh token, leaving out the password.
    /// </summary>
    public class LoginUserToken
    {
        public string LoginId { get; set; }
        public string Name { get; set; }
        public string Token { get; set; }
        public string RefreshToken { get; set; }
    }
}
