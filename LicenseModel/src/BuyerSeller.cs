/*
 * Links a buyer to a seller code; both properties carry PrimaryKey, so the pair forms the key.
 */
using System;

namespace LicenseModel {
	public class BuyerSeller {
		[PrimaryKey]
		public Guid BuyerId { get; set; }
		[PrimaryKey]
		public string SellerCode { get; set; }
		public Guid customerid { get; set; }
		public string refreshtoken { get; set; }
	}
}
