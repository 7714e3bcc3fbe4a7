/*
 * Static wrappers for visitor records: a total count, a lookup by seller and optional date, and an
 * insert. GetCount has no trailing random Guid, unlike the GET calls in the other wrapper classes.
 */
using LicenseAPIAccess.Shared;
using LicenseModel;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LicenseAPIAccess
{
    public class Visitor
    {
        public static async Task<VisitorCount> GetCount()
            => await Variables.HttpClientService.GetAsync<VisitorCount>($"{nameof(Visitor)}/{nameof(GetCount)}");

        /// <summary>
        /// The filters go in a POST body, and a null date is placed in VisitorParam unchanged.
        /// </summary>
        public static async Task<IEnumerable<LicenseModel.Visitor>> GetBySellerDate(string sellerCode, DateTime? date)
            => await Variables.HttpClientService.PostAsync<IEnumerable<LicenseModel.Visitor>>($"{nameof(Visitor)}/{nameof(GetBySellerDate)}", new VisitorParam()
            {
                SellerCode = sellerCode,
                Date = date
            });

        public static async Task<ResponseData> Insert(LicenseModel.Visitor visitor)
            => await Variables.HttpClientService.PostAsync<ResponseData>(nameof(Visitor), visitor);
    }
}
