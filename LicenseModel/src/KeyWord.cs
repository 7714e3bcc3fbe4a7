/*
 * Holds a weighted word for a seller code, keyed by a string Id.
 */
using System;

namespace LicenseModel {
	public class KeyWord {
		[PrimaryKey]
		public string Id { get; set; }
		public string Word { get; set; }
		public int Weight { get; set; }
		public string SellerCode { get; set; }
		public char Type { get; set; }
	}
}
