/*
 * Cloud hosting service type shapes: a name filter with PgNo, the paged CloudHostingServiceType
 * result, and ServiceTypeUpdateParam, which carries old and new names with no license type scope,
 * unlike ServiceTypeParam.
 */
using LicenseModel.Shared;
using System.Collections.Generic;
using static LicenseModel.Helpers.Utils;

namespace LicenseModel
{
    public class CloudHostingServiceTypeParam : SortInfo
    {        
        public string Name { get; set; }
        public int PgNo { get; set; }
    }

    public class CloudHostingServiceTypeResult : PageInfo
    {
        public IEnumerable<CloudHostingServiceType> CloudHostingServiceTypes { set; get; }
    }
    public class ServiceTypeUpdateParam
    {
        public string NewServiceType { get; set; }
        public string OldServiceType { get; set; }
    }

}
