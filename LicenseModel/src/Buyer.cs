/*
 * Describes a buyer account with name, mobile, password, city, image, language, Otp, RToken,
 * creation and expiry times, an active flag and four code fields. Only Name carries validation,
 * and its two ErrorMessage values are reported as written when a check fails.
 */
using LicenseModel.Attributes;
using System;
using System.ComponentModel.DataAnnotations;

namespace LicenseModel {
	public class Buyer {
		/// <summary>
		/// The key property is virtual, so a derived type may override it.
		/// </summary>
		[PrimaryKey]
		public virtual System.Guid BuyerId { get; set; }
		[Required(ErrorMessage = "fNmMsg")]
		[StringLength(100, ErrorMessage = "nm100CharMsg")]
		public string Name { get; set; }
        [UpdateIgnore]
        public string Mobile { get; set; }
        [UpdateIgnore]
        public string Pwd { get; set; }
		public string City { get; set; }
		public string ImgUrl { get; set; }
		public string Lang { get; set; }
		public string Otp { get; set; }
		public DateTime CreateAt { get; set; }
		public DateTime? ExpireAt { get; set; }
		public string RToken { get; set; }
        [UpdateIgnore]
        public bool Active { get; set; }
		public string ST_PCODE { get; set; }
		public string DT_PCODE { get; set; }
		public string TS_PCODE { get; set; }
		public string CT_PCODE { get; set; }
	}
}
