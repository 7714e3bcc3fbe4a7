/*
 * Links an item to a tag; both IDs carry PrimaryKey together.
 */
using System;

namespace  LicenseModel{
	public class ItemTag{
		[PrimaryKey]
		public Guid itemid { get; set; }
		[PrimaryKey]
		public Guid TagId { get; set; }
	}
}
