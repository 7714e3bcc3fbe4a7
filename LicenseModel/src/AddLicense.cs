/*
 * Carries a device's ID and type together with the license key to attach to it.
 */
namespace LicenseModel
{
    public class AddLicense
    {
        public string deviceId { get; set; }
        public string deviceType { get; set; }
        public string licenseKey { get; set;}
    }
}
