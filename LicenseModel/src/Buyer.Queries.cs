/*
 * Buyer query and command shapes: BuyerPagingParam and BuyerPagingResult pair a filtered page
 * request with BuyerData rows. The smaller parameter classes carry single ids, id lists, strings,
 * or buyer, seller and endpoint values. All are plain property bags with no logic, so any checking
 * of these values happens in the code that reads them.
 */
using LicenseModel.Shared;
using System;
using System.Collections.Generic;
using static LicenseModel.Helpers.Utils;

namespace LicenseModel
{
    public class BuyerPagingParam : SortInfo
    {
        public string Name { get; set; }
        /// <summary>
        /// Nullable, so a request can leave Active unset as well as send true or false, while
        /// BuyerData.Active below is a plain bool.
        /// </summary>
        public bool? Active { get; set; }
        public int PgNo { get; set; }
    }
    public class BuyerPagingResult: PageInfo
    {
        public IEnumerable<BuyerData> Result { get; set; }        
    }
    public class BuyerData
    {
        public Guid BuyerId { get; set; }
        public string Name { get; set; }
        public string Mobile { get; set; }
        public bool Active { get; set; }
        /// <summary>
        /// Otp is a plain string alongside the buyer fields, with no length or format rule in this
        /// class.
        /// </summary>
        public string Otp { get; set; }
    }

    public class MobileImgUrl
    {
        public string Mobile { get; set; }
        public string ImgUrl { get; set; }
    }
    public class QueryGuidParam
    {
        public Guid Id { get; set; }
    }
    public class QueryGuidsParam
    {
        public IEnumerable<Guid> Ids { get; set; }
    }
    public class QueryStringsParam
    {
        public IEnumerable<string> values { get; set; }
    }
    public class QueryGuidStringParam
    {
        public Guid Id { get; set; }
        public string value { get; set; }
    }
    public class BuyerSellerParam
    {
        public Guid BuyerId { get; set; }
        public string SellerCode { get; set; }
        public string ApiEndPoint { get; set; }
    }
    public class BuyerIdWithEndPointParam
    {
        public Guid BuyerId { get; set; }
        public string ApiEndPoint { get; set; }
    }
    public class MobileAndApiEndPoint
    {
        public string Mobile { get; set; }
        public string ApiEndPoint { get; set; }
    }
    /// <summary>
    /// Adds ApiEndPoint and Ref to the members inherited from Buyer.
    /// </summary>
    public class BuyerApiEndPoint : Buyer { 
        public string ApiEndPoint { set; get; }
        public string Ref { get; set; }
    }
    public class ApiEndPorintParam
    {
        public string ApiEndPoint { get; set; }
    }
}
