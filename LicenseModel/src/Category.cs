/*
 * Describes a category with English and Myanmar names, two image URLs and an optional priority;
 * the derived type adds its subcategories.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace LicenseModel
{
    public class Category
    {
        [PrimaryKey]
        public Guid CategoryId { get; set; }
        [Required(ErrorMessage ="Please fill english name.")]
        [StringLength(50, ErrorMessage = "English name too long (50 character limit).")]
        public string NameEN { get; set; }
        [Required(ErrorMessage = "Please fill myanmar name.")]
        [StringLength(50, ErrorMessage = "Myanmar name too long (50 character limit).")]
        public string NameMM { get; set; }
        public string ImgUrl { get; set; }
        public string ImgUrl2 { get; set; }
        /// <summary>
        /// Priority is nullable, so a category may have no priority at all.
        /// </summary>
        public int? Priority{ get; set; }
    }

    /// <summary>
    /// SubCategories has no initializer, so it stays null until assigned.
    /// </summary>
    public class CategoryWithSubCategory:Category
    {
        public IEnumerable<SubCategory> SubCategories { get; set; }
    }
}
