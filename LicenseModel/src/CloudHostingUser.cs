/*
 * Describes a cloud hosting subscriber keyed by a string user ID. The subscriber is tied to a
 * service type and license type through the same two string fields that key
 * CloudHostingLicenseType. Only the ID and the two type fields are Required; the contact fields
 * carry just length and format attributes.
 */
using LicenseModel.Attributes;
using System;
using System.ComponentModel.DataAnnotations;

namespace LicenseModel
{
    public class CloudHostingUser
    {
        [PrimaryKey]
        [Required(ErrorMessage = "Please fill user ID.")]
        [StringLength(100, ErrorMessage = "User ID too long (100 character limit).")]
        public string UserId { get; set; }
        [Required(ErrorMessage = "Please fill service type.")]
        [StringLength(50, ErrorMessage = "service type too long (50 character limit).")]
        public string ServiceType { get; set; }
        [Required(ErrorMessage = "Please fill license type.")]
        [StringLength(50, ErrorMessage = "License type too long (50 character limit).")]
        public string LicenseType { get; set; }
        /// <summary>
        /// PaidFor is a non-nullable DateTime, so an unset value reads as DateTime.MinValue rather
        /// than null.
        /// </summary>
        public bool Active { get; set; }
        public DateTime PaidFor { get; set; }
        /// <summary>
        /// StringLength alone lets null through, so Remark, CustomerName and Address may be
        /// omitted.
        /// </summary>
        [StringLength(100, ErrorMessage = "Remark too long (100 character limit).")]
        public string Remark { get; set; }
        [StringLength(100, ErrorMessage = "Customer name too long (100 character limit).")]
        public string CustomerName { get; set; }
        [PhoneNumber(ErrorMessage ="Phone number invalid.")]
        [StringLength(100, ErrorMessage = "Phone number too long (100 character limit).")]
        public string Phone { get; set; }
        [Email(ErrorMessage = "Email invalid.")]
        [StringLength(100, ErrorMessage = "Email too long (100 character limit).")]
        public string Email { get; set; }
        [StringLength(500, ErrorMessage = "Remark too long (500 character limit).")]
        public string Address { get; set; }
    }
}
