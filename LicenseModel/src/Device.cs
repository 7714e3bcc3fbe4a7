/*
 * Describes an installed device, its licenses and the paging types for device listings. Device is
 * keyed by device ID and type, records business contact details and install and uninstall data,
 * and holds its DeviceLicense rows. Each DeviceLicense points to a License through licenseKey.
 * DeviceInfoParam carries the filter, sort and page number for a listing, and DeviceInfoResult
 * returns a page of DeviceDetail rows.
 */
using LicenseModel.Attributes;
using LicenseModel.Shared;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace LicenseModel
{
    public class Device
    {
        [PrimaryKey]
        [Required(ErrorMessage = "Please fill device ID.")]        
        [StringLength(250, ErrorMessage = "Device ID too long (250 character limit).")]
        public string deviceId { get; set; }
        /// <summary>
        /// This is the second key marker, so the same device ID under another device type is a
        /// separate row.
        /// </summary>
        [PrimaryKey]
        [Required(ErrorMessage = "Please fill device type.")]
        [StringLength(50, ErrorMessage = "Device type too long (50 character limit).")]
        public string deviceType { get; set; }
        [StringLength(50, ErrorMessage = "Reference uninstalled code too long (50 character limit).")]
        public string refUninstalledCode { get; set; }
        [Required(ErrorMessage = "Please fill business name.")]
        [StringLength(255, ErrorMessage = "Business name too long (255 character limit).")]
        public string businessName { get; set; }
        public string address { get; set; }
        [StringLength(255, ErrorMessage = "City too long (255 character limit).")]
        public string city { get; set; }
        [PhoneNumber(ErrorMessage = "Phone number invalid.")]
        [StringLength(255, ErrorMessage = "Phone number too long (255 character limit).")]
        public string phone { get; set; }
        [Email(ErrorMessage = "Email invalid.")]
        [StringLength(255, ErrorMessage = "Email too long (255 character limit).")]
        public string email { get; set; }
        /// <summary>
        /// installedDate is non-nullable, while uninstalledDate and uninstalledCode may be null, so
        /// an uninstall can stay unrecorded.
        /// </summary>
        public DateTime installedDate { get; set; }
        public DateTime? uninstalledDate { get; set; }
        public string uninstalledCode { get; set; }
        /// <summary>
        /// remainingDays is nullable, so null stays distinct from zero remaining days.
        /// </summary>
        [UpdateIgnore]
        public int? remainingDays { get; set; }
        [UpdateIgnore]
        public DateTime? calculatedDate { get; set; }
        [Ignore]
        public int? licenseDays { get; set; }

        [Ignore]
        public IEnumerable<DeviceLicense> deviceLicenses { get; set; }
    }

    /// <summary>
    /// Adds a license count and a nullable expiry date to the device fields.
    /// </summary>
    public class DeviceDetail:Device
    {
        public int LicenseCount { get; set; }
        public DateTime? ExpireDate { get; set; }
    }

    public class DeviceLicense
    {
        /// <summary>
        /// Only deviceId carries the key marker here, while Device marks both deviceId and
        /// deviceType.
        /// </summary>
        [PrimaryKey]
        [Required(ErrorMessage = "Please fill device ID.")]
        [StringLength(250, ErrorMessage = "Device ID too long (250 character limit).")]
        public string deviceId { get; set; }
        [Required(ErrorMessage = "Please fill device type.")]
        [StringLength(50, ErrorMessage = "Device type too long (50 character limit).")]
        public string deviceType { get; set; }
        /// <summary>
        /// The 100-character limit matches License.licenseKey, the record this key refers to.
        /// </summary>
        [Required(ErrorMessage = "Please fill license key.")]
        [StringLength(100, ErrorMessage = "License key too long (100 character limit).")]
        public string licenseKey { get; set; }
        [Ignore]
        public License license { get; set; }
    }

    public class DeviceLicenseDetail : DeviceLicense
    {
        public string BusinessName { get; set; }
        public DateTime InstalledDate { get; set; }       
    }

    public class DeviceInfoParam: SortInfo
    {
        public string Name { get; set; }
        public string DeviceType { get; set; }
        /// <summary>
        /// IsExpired is nullable, which gives it a third, unset state besides true and false.
        /// </summary>
        public bool? IsExpired { get; set; }
        /// <summary>
        /// PgNo is an int, so it defaults to 0 when unset.
        /// </summary>
        public int PgNo { get; set; }
    }

    public class DeviceInfoResult: PageInfo
    {
        public IEnumerable<DeviceDetail> DeviceDetails { get; set; }
    }
}
