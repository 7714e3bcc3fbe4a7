/*
 * Pairs a cloud hosting user with its license type record.
 */
namespace LicenseModel
{
    public class CloudHostingUserAndLicense
    {
        public CloudHostingUser user { get; set; }
        public CloudHostingLicenseType license { get; set; }
    }
}
