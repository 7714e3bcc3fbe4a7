/*
 * Device license shapes: a paged filter by name and device type, its result, a device id lookup,
 * and a device id change scoped to a device type.
 */
using LicenseModel.Shared;
using System.Collections.Generic;

namespace LicenseModel
{
    public class DeviceLicenseParam : SortInfo
    {
        public string Name { get; set; }
        public string DeviceType { get; set; }
        /// <summary>
        /// A plain bool, so it stays false when a request never sets it.
        /// </summary>
        public bool IsShowExpired { get; set; }
        public int PgNo { get; set; }
    }

    public class DeviceLicenseResult : PageInfo
    {      
        public IEnumerable<DeviceLicenseDetail> DeviceLicenseDetails { get; set; }
    }
    public class DeviceIdParam
    {
        public string DeviceId { get; set; }
        public string DeviceType { get; set; }
    }
    public class DeviceIdUpdateParam
    {
        public string newDeviceId { get; set; }
        public string oldDeviceId { get; set; }
        public string deviceType { set; get; }        
    }
}
