/*
 * Reseller record with DataAnnotations rules: name and shop are required, and name, shop, city,
 * phone and email are capped at 50 characters, while address has no rule.
 */
using System.ComponentModel.DataAnnotations; //Required()
using LicenseModel.Attributes;

namespace LicenseModel
{
    public class Reseller
    {
        [AutoPrimaryKey]
        public int resellerId { get; set; }
        /// <summary>
        /// Required rejects null, empty and whitespace-only text by default; a 51-character name
        /// fails with the length message.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required(ErrorMessage = "Please fill name.")]
        [StringLength(50, ErrorMessage = "Name too long (50 character limit).")]
        public string name { get; set; }
        [System.ComponentModel.DataAnnotations.Required(ErrorMessage = "Please fill shop.")]
        [StringLength(50, ErrorMessage = "Shop too long (50 character limit).")]
        public string shop { get; set; }
        [StringLength(50, ErrorMessage = "City too long (50 character limit).")]
        public string city { get; set; }
        public string address { get; set; }
        /// <summary>
        /// StringLength treats null as valid, so a missing phone passes the length check.
        /// </summary>
        [PhoneNumber(ErrorMessage = "Phone number invalid.")]
        [StringLength(50, ErrorMessage = "Phone number too long (50 character limit).")]
        public string phone { get; set; }
        [Email(ErrorMessage = "Email invalid.")]
        [StringLength(50, ErrorMessage = "Email too long (50 character limit).")]
        public string email { get; set; }
    }
}
