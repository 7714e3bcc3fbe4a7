/*
 * Describes a subcategory keyed by its category's ID and its own ID, with names, images and an
 * optional priority.
 */
using System;

namespace LicenseModel
{
    public class SubCategory
    {
        [PrimaryKey]
        public Guid CategoryId { get; set; }
        [PrimaryKey]
        public Guid SubCategoryId { get; set; }
        public string NameEN { get; set; }
		public string NameMM { get; set; }
		public string ImgUrl { get; set; }
		public string ImgUrl2 { get; set; }
		public int? Priority{ get; set; }
    }
}
