/*
 * Lists device IDs by key, each with a display name.
 */
namespace LicenseModel
{
    public class DeviceWhiteList
    {
        [PrimaryKey]
        public string deviceId { get; set; }
        public string deviceName { get; set; }
    }
}
