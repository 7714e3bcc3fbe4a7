/*
 * Defines a license type within a cloud hosting service type, with an optional limitation and a
 * price.
 */
using System.ComponentModel.DataAnnotations;

namespace LicenseModel
{
    public class CloudHostingLicenseType
    {
        /// <summary>
        /// ServiceType and LicenseType both carry PrimaryKey, so one service type can list many
        /// license types.
        /// </summary>
        [PrimaryKey]
        [Required(ErrorMessage = "Please fill service type.")]
        [StringLength(50, ErrorMessage = "service type too long (50 character limit).")]
        public string ServiceType { get; set; }
        [PrimaryKey]
        [Required(ErrorMessage = "Please fill license type.")]
        [StringLength(50, ErrorMessage = "License type too long (50 character limit).")]
        public string LicenseType { get; set; }
        public int? Limitation { get; set; }
        public decimal Price { get; set; }
    }
}
