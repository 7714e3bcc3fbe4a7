/*
 * Records a token per buyer with its last activity time, keyed by buyer and token together.
 */
using System;

namespace LicenseModel {
	public class BuyerToken {
		[PrimaryKey]
		public Guid BuyerId { get; set; }
		[PrimaryKey]
		public string Token { get; set; }
		public DateTime LastActive { get; set; }
	}
}
