/*
 * SMS settings per BrandID, with API_Key and API_EndPoint each limited to 100 characters by
 * StringLength; null values pass that check.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace LicenseModel
{
    public class SMS_Info
    {
        [PrimaryKey]
        public Guid BrandID { get; set; }
        [StringLength(100, ErrorMessage = "API key too long (100 character limit).")]
        public string API_Key { get; set; }
        [StringLength(100, ErrorMessage = "API end point too long (100 character limit).")]
        public string API_EndPoint { get; set; }        
    }
}
