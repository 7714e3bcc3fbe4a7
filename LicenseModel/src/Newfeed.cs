/*
 * Describes a feed post with a type, title, description, an optional file and an array of
 * attachments; file_type is a nullable char, so it may be unset.
 */
using LicenseModel.Attributes;
using System;

namespace LicenseModel {
	public class Newfeed {
		[PrimaryKey]
		public Guid newfeedid { get; set; }
		public DateTime create_at { get; set; }
		public char type { get; set; }
		public string title { get; set; }
		public string description { get; set; }
		public char? file_type { get; set; }
		public string file_url { get; set; }
		public string ApiEndPoint { get; set; }
		[Ignore]
		public NewfeedAttachment[] newfeed_attachments { get; set; }
	}
}
