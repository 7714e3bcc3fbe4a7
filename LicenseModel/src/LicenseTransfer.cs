/*
 * Names the new device ID and type, plus the old device's uninstalled code, for moving a license.
 */
namespace LicenseModel
{
    public class LicenseTransfer
    {
        public string newDeviceId { get; set; }
        public string newDeviceType { get; set; }
        public string oldDeviceUninstalledCode { get; set; }
    }
}
