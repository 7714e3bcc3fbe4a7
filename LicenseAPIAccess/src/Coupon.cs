/*
 * Wraps the remote Coupon endpoints as static calls through the shared
 * Variables.HttpClientService. Lookups by id, referral or city go out as GET with the values in
 * the path, while filtered lists, paging, date updates and saves send a body by POST. Every GET
 * ends in a newly generated Guid, so no two reads share a URL and a cache keyed on the URL cannot
 * return an earlier reply.
 */
using LicenseAPIAccess.Shared;
using LicenseModel;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LicenseAPIAccess
{
    public class Coupon
    {
        public static async Task<IEnumerable<LicenseModel.Coupon>> Get()
               => await Variables.HttpClientService.GetAsync<IEnumerable<LicenseModel.Coupon>>("Coupon/" + Guid.NewGuid().ToString());

        /// <summary>
        /// For couponId "C1" the path is "Coupon/C1/" followed by a fresh Guid; the id is
        /// concatenated without escaping, so a '/' inside it adds a path segment.
        /// </summary>
        public static async Task<LicenseModel.Coupon> Get(string couponId)
          => await Variables.HttpClientService.GetAsync<LicenseModel.Coupon>("Coupon/" + couponId + "/" + Guid.NewGuid().ToString());

        public static async Task<IEnumerable<LicenseModel.Coupon>> GetByReferralId(string referralId)
            => await Variables.HttpClientService.GetAsync<IEnumerable<LicenseModel.Coupon>>("Coupon/getByReferralId/" + referralId + "/" + Guid.NewGuid().ToString());

        public static async Task<IEnumerable<LicenseModel.Coupon>> GetByCity(string city)
            => await Variables.HttpClientService.GetAsync<IEnumerable<LicenseModel.Coupon>>("Coupon/getByCity/" + city + "/" + Guid.NewGuid().ToString());

        public static async Task<IEnumerable<LicenseModel.Coupon>> GetNotContact(string referralId, string city) =>
            await Variables.HttpClientService.PostAsync<IEnumerable<LicenseModel.Coupon>>("Coupon/getNotContact", new QueryStringIdAndCityParam { Id = referralId, City = city });

        public static async Task<IEnumerable<LicenseModel.Coupon>> GetInstalled(string referralId, string city) =>
            await Variables.HttpClientService.PostAsync<IEnumerable<LicenseModel.Coupon>>("Coupon/getInstalled", new QueryStringIdAndCityParam { Id = referralId, City = city });

        /// <summary>
        /// The paging reply arrives wrapped in ActionResult&lt;CouponResult&gt;, and only its Value
        /// is handed back to the caller.
        /// </summary>
        public static async Task<LicenseModel.CouponResult> Get(LicenseModel.CouponParam param)
        {
            var result = await Variables.HttpClientService.PostAsync<ActionResult<LicenseModel.CouponResult>>("Coupon/paging", param);
            return result.Value;
        }

        /// <summary>
        /// Builds a Coupon with only the id and the three dates set; a null date is sent as null in
        /// the body, and every other field keeps its default.
        /// </summary>
        public static async Task<ActionResult> UpdateDate(string couponId, DateTime? contactDate, DateTime? appointmentDate, DateTime? installDate) =>
            await Variables.HttpClientService.PostAsync<ActionResult>("Coupon/UpdateDate", new LicenseModel.Coupon { CouponId = couponId, ContactDate = contactDate, AppointmentDate = appointmentDate, InstallDate = installDate });

        public static async Task<ActionResult> Save(LicenseModel.Coupon param) =>
            await Variables.HttpClientService.PostAsync<ActionResult>("Coupon/Save", param);

        public static async Task<ActionResult> Delete(string couponId) =>
            await Variables.HttpClientService.DeleteAsync<ActionResult>("Coupon/" + couponId);
    }
}
