/*
 * Seller shapes: paged filters and results, login and code or payment parameters, and the seller
 * records themselves. Seller holds validated business fields and a SellerCategories list marked
 * Ignore. SellerCategory links a SellerCode to a CategoryId, and SellerInfo stores one description
 * per SellerCode and char InfoType. SellerPayInfo stores one credential value per seller, pay
 * type, merchant and credential name. SellerPayInfoParam carries a set of those rows together with
 * a SellerCode and ApiEndPoint.
 */
using LicenseModel.Attributes;
using LicenseModel.Shared;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
namespace LicenseModel
{
    public class SellerParam : SortInfo
    {
        public Guid? BuyerId { get; set; }
        public Guid? CategoryId { get; set; }
        /// <summary>
        /// These flags are nullable, unlike the plain bools on Seller, so a request can leave any
        /// of them unset.
        /// </summary>
        public bool? Marketplace { get; set; }
        public bool? IsRetail { get; set; }
        public bool? IsWholesale { get; set; }
        public QueryInfo QueryInfo { get; set; }
        public int PgNo { get; set; }
    }

    /// <summary>
    /// Mobile, Pwd and TimeStamp are all plain strings with no validation attribute.
    /// </summary>
    public class SellerLogin
    {        
        public string Mobile { get; set; }
        public string Pwd { get; set; }
        public string TimeStamp { get; set; }
    }

    public class SellerResult: PageInfo
    {
        public IEnumerable<Seller> Sellers { get; set; }
    }
    public class SellerCodeParam
    {
        public string SellerCode { get; set; }
    }
    /// <summary>
    /// Inherits Retail and Wholesale from DistributorType and adds the SellerCode.
    /// </summary>
    public class DistributorTypeParam: DistributorType
    {
       public string SellerCode { get; set; }
    }

    public class SellerCodeUpdateParam
    {
        public string NewSellerCode { get; set; }
        public string OldSellerCode { get; set; }
    }
    public class SellerCodePayTypeParam
    {
        public string SellerCode { get; set; }
        public string PayType { get; set; }
    }
    public class SellerPayParam
    {
        public string SellerCode { get; set; }
        public string PayType { get; set; }
        public string MerchantId { get; set; }
    }
    public class SellerPayInfoParam
    {
        public string SellerCode { get; set; }
        public string ApiEndPoint { get; set; }
        public IEnumerable<SellerPayInfo> PayInfos { get; set; }
    }

    public class Seller
    {
        [PrimaryKey]
        public string SellerCode { get; set; }
        /// <summary>
        /// Required rejects null, empty or whitespace text by default, so a seller needs both
        /// Business and ApiEndPoint; a 101-character Business fails the length rule.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required(ErrorMessage = "Please fill business.")]
        [StringLength(100, ErrorMessage = "Business too long (100 character limit).")]
        public string Business { get; set; }
        [StringLength(100, ErrorMessage = "Business type too long (100 character limit).")]
        public string BusinessType { get; set; }
        public string Logo { get; set; }
        [System.ComponentModel.DataAnnotations.Required(ErrorMessage = "Please fill API end point.")]
        [StringLength(256, ErrorMessage = "API end point too long (256 character limit).")]
        public string ApiEndPoint { get; set; }
        public bool Active { get; set; }
        public bool Marketplace { get; set; }
        public bool Retail { get; set; }
        public bool Wholesale { get; set; }
        public decimal? Rating { get; set; }
        [StringLength(50, ErrorMessage = "Contact too long (50 character limit).")]
        public string Contact { get; set; }
        /// <summary>
        /// Carries Ignore, like SellerCategory.Category below; nothing in this class fills it, so
        /// it stays null unless a caller sets it.
        /// </summary>
        [Ignore]
        public IEnumerable<SellerCategory> SellerCategories { get; set; }
    }

    public class DistributorType
    {
        public bool Retail { get; set; }
        public bool Wholesale { get; set; }
    }

    public class SellerCategory
    {
        [PrimaryKey]
        public string SellerCode { get; set; }
        [PrimaryKey]
        public Guid CategoryId { get; set; }
        [Ignore]
        public Category Category { get; set; }
    }

    public class SellerInfo
    {
        [PrimaryKey]
        public string SellerCode { get; set; }
        /// <summary>
        /// The char type matches the InfoType constants, such as 'A' for CompanyProfile.
        /// </summary>
        [PrimaryKey]
        public char InfoType { get; set; }
        public string Description { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    public class SellerPayInfo
    {
        [PrimaryKey]
        public string SellerCode { get; set; }
        [PrimaryKey]
        public string PayType { get; set; }
        /// <summary>
        /// Four members carry PrimaryKey, and CredentialValue is the only one without it.
        /// </summary>
        [PrimaryKey]
        public string MerchantId { get; set; }
        [PrimaryKey]
        public string CredentialName { get; set; }
        public string CredentialValue { get; set; }
    }
}
