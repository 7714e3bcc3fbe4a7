/*
 * Cloud hosting customers and license types, with CloudHostingUserAndLicense bundling one of each,
 * and both are created non-null.
 */
using System;

namespace Model
{
    public class CloudHostingUserAndLicense
    {
        public CloudHostingUser user { get; set; } = new CloudHostingUser();
        public CloudHostingLicenseType license { get; set; } = new CloudHostingLicenseType();
    }
    public class CloudHostingUser
	{
        
        /// <summary>
        /// Has no initializer, so UserId is null until assigned.
        /// </summary>
        [PrimaryKey()]
        public string UserId { get; set; }
        /// <summary>
        /// ServiceType and LicenseType together line up with the two-part key of
        /// CloudHostingLicenseType.
        /// </summary>
        public string ServiceType { get; set; } = "cloud";
        public string LicenseType { get; set; } = CloudService.CloudHostLicenseType.VIET;
        public bool Active { get; set; } = false;
        public DateTime PaidFor { get; set; }
        public string Remark { get; set; }
        public string CustomerName { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string Address { get; set; }

    }
    
    public class CloudHostingLicenseType
	{
        [PrimaryKey()]
        public string ServiceType { get; set; } = "";
        [PrimaryKey()]
        public string LicenseType { get; set; } = "";
        /// <summary>
        /// Nullable, so null leaves the limit unset.
        /// </summary>
        public int? Limitation { get; set; } = null;
        public decimal Price { get; set; } = 0M;

    }
}
