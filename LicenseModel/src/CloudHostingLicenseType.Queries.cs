/*
 * Cloud hosting license type shapes: a paged filter with its result, a ServiceType and LicenseType
 * lookup pair, and two rename requests. LicenseTypeParam renames a license type within one
 * ServiceType, while ServiceTypeParam renames a service type within one LicenseType, each carrying
 * the old and new value.
 */
using LicenseModel.Shared;
using System.Collections.Generic;
using static LicenseModel.Helpers.Utils;

namespace LicenseModel
{
    public class CloudHostingLicenseTypeParam : SortInfo
    {
        public string ServiceType { set; get; }     
        public string Name { get; set; }       
        public int PgNo { get; set; }
    }

    public class CloudHostingLicenseTypeResult : PageInfo
    {        
        public IEnumerable<CloudHostingLicenseType> CloudHostingLicenseTypes { set; get; }
    }
    public class CloudHostingLicenseTypeQuery
    {
        public string ServiceType { set; get; }
        public string LicenseType { set; get; }
    }
    public class LicenseTypeParam
    {
        public string ServiceType { get; set; }
        public string NewLicenseType { get; set; }
        public string OldLicenseType { get; set; }
    }
    public class ServiceTypeParam
    {
        public string LicenseType { get; set; }
        public string NewServiceType { get; set; }
        public string OldServiceType { get; set; }
    }
}
