/*
 * Wraps a single license type string.
 */
namespace LicenseModel
{
    public class LicenseType
    {
        public string licenseType { get; set; }
    }
}
