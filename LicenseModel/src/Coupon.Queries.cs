/*
 * Coupon and visitor shapes: string id and id-change parameters, a coupon filter with nullable
 * flags and QueryInfo, the paged coupon result, and a seller visitor request answered with today
 * and total counts.
 */
using LicenseModel.Shared;
using System;
using System.Collections.Generic;
using static LicenseModel.Helpers.Utils;

namespace LicenseModel
{
    public class QueryStringIdParam
    {
        public string Id { get; set; }
    }
    public class QueryChangeIdParam
    {
        public string OldId { get; set; }
        public string NewId { get; set; }
    }

    /// <summary>
    /// Inherits Id from QueryStringIdParam and adds City.
    /// </summary>
    public class QueryStringIdAndCityParam: QueryStringIdParam
    {        
        public string City { get; set; }
    }

    public class CouponParam : SortInfo
    {
        public string ReferralId { get; set; }
        public string City { get; set; }
        /// <summary>
        /// Each flag is nullable, so a request can leave it unset instead of choosing true or
        /// false.
        /// </summary>
        public bool? IsContacted { get; set; }
        public bool? IsAppointment { get; set; }
        public bool? IsInstalled { get; set; }
        public QueryInfo QueryInfo { get; set; }
        public int PgNo { get; set; }
    }
    public class CouponResult: PageInfo
    {
        public IEnumerable<Coupon> Coupons { get; set; }        
    }
    public class VisitorParam
    {
        public string SellerCode { get; set; }
        public DateTime? Date { get; set; }
    }
    public class VisitorCount
    {
        public int TodayCount { get; set; }
        public int TotalCount { get; set; }        
    }
}
