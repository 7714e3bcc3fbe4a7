/*
 * Describes a license key with its type, day count, batch and usage state, and an optional
 * reseller. Devices refer to it through DeviceLicense.licenseKey.
 */
using LicenseModel.Attributes;
using System;
using System.ComponentModel.DataAnnotations;

namespace LicenseModel
{
    public class License
    {
        [PrimaryKey]
        [Required(ErrorMessage = "Please fill license key.")]
        [StringLength(100, ErrorMessage = "License key too long (100 character limit).")]
        public string licenseKey { get; set; }
        [Required(ErrorMessage = "Please fill license type.")]
        [StringLength(50, ErrorMessage = "License type too long (50 character limit).")]
        public string licenseType { get; set; }
        /// <summary>
        /// licenseDays is a plain int with no range attribute, so zero or negative values pass
        /// validation.
        /// </summary>
        public int licenseDays { get; set; }
        [Required(ErrorMessage = "Please fill batch ID.")]
        [StringLength(10, ErrorMessage = "Batch ID too long (10 character limit).")]
        public string batchId { get; set; }
        public int batchNo { get; set; }
        public bool printed { get; set; }
        public bool used { get; set; }
        public DateTime? usedDate { get; set; }
        /// <summary>
        /// resellerId is nullable, as is resellerDate, so a license can exist without a reseller.
        /// </summary>
        public int? resellerId { get; set; }
        public DateTime? resellerDate { get; set; }
        [Ignore]
        public Reseller Reseller { get; set; }
    }
}
