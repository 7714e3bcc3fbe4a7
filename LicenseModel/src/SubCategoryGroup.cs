/*
 * SubCategoryGroup record with required NameEN and NameMM of at most 50 characters each, plus an
 * optional ImgUrl.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace LicenseModel
{
    public class SubCategoryGroup
    {
        [PrimaryKey]
        public Guid GroupId { get; set; }
        [System.ComponentModel.DataAnnotations.Required(ErrorMessage = "Please fill english name.")]
        [StringLength(50, ErrorMessage = "English name too long (50 character limit).")]
        public string NameEN { get; set; }
        [System.ComponentModel.DataAnnotations.Required(ErrorMessage = "Please fill myanmar name.")]
        [StringLength(50, ErrorMessage = "Myanmar name too long (50 character limit).")]
        public string NameMM { get; set; }
        public string ImgUrl { get; set; }
        /// <summary>
        /// Nullable, unlike SubCategory.CategoryId, so a group can exist with no SubCategoryId set.
        /// </summary>
        public Guid? SubCategoryId { get; set; }
    }

}
