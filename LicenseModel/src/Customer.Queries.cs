/*
 * Customer listing shapes in two pairs: CustomerParam with CustomerResult, and CustomerRepoParam,
 * which adds a nullable InService flag, with CustomerRepoResult. Both parameter classes keep
 * IsExpired nullable and derive from SortInfo.
 */
using LicenseModel.Shared;
using System.Collections.Generic;

namespace LicenseModel
{
    public class CustomerParam : SortInfo
    {
        public string Name { get; set; }
        public bool? IsExpired { get; set; }
        public int PgNo { get; set; }
    }

    public class CustomerResult : PageInfo
    {        
        public IEnumerable<CustomerDetail> CustomerDetails { get; set; }
    }

    public class CustomerRepoParam : SortInfo
    {
        public string Name { get; set; }
        public bool? IsExpired { get; set; }
        public bool? InService { get; set; }
        public int PgNo { get; set; }
    }

    public class CustomerRepoResult : PageInfo
    {
        public IEnumerable<CustomerRepoDetail> CustomerRepoDetails { get; set; }
    }
}
