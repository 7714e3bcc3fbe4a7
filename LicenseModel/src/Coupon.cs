/*
 * Records a referral coupon with contact details, a note and three optional follow-up dates. It
 * carries no validation attributes, so every string may be null or of any length.
 */
using LicenseModel.Attributes;
using System;

namespace LicenseModel
{
    public class Coupon
    {
        [PrimaryKey]
        public string CouponId { get; set; }
        public string ReferralId { get; set; }
        public DateTime RefDate { get; set; }
        public string Name { get; set; }
        public string Business { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string City { get; set; }
        public string Address { get; set; }
        public string Note { get; set; }
        /// <summary>
        /// Each of the three dates is nullable, so each follow-up step can stay unset independently
        /// of the others.
        /// </summary>
        [UpdateIgnore]
        public DateTime? ContactDate { get; set; }
        [UpdateIgnore]
        public DateTime? AppointmentDate { get; set; }
        [UpdateIgnore]
        public DateTime? InstallDate { get; set; }
    }
}
