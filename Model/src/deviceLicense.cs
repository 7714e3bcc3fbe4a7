/*
 * A device description with install and uninstall details, optional day counts and its license
 * keys, where each DeviceLicense names the device it belongs to.
 */
using System;

namespace Model
{   
    public class Device
    {
        public string deviceId { get; set; }
        public string deviceType { get; set; }
        public string refUninstalledCode { get; set; }
        public string businessName { get; set; }
        public string address { get; set; }
        public string city { get; set; }
        public string phone { get; set; }
        public string email { get; set; }
        public DateTime installedDate { get; set; }
        /// <summary>
        /// uninstalledDate, remainingDays, calculatedDate and licenseDays are nullable and start
        /// null.
        /// </summary>
        public DateTime? uninstalledDate { get; set; }
        public string uninstalledCode { get; set; }
        public Int32? remainingDays { get; set; }
        public DateTime? calculatedDate { get; set; }
        public Int32? licenseDays { get; set; }
        

        /// <summary>
        /// Starts as an empty list, so it is never null on a new Device.
        /// </summary>
        public System.Collections.Generic.IEnumerable<DeviceLicense> deviceLicenses { get; set; } = new System.Collections.Generic.List<DeviceLicense>();
        
    }

    public class DeviceLicense
    {
        public string deviceId { get; set; } = "";
        public string deviceType { get; set; } = "";
        public string licenseKey { get; set; } = "";
    }
}
