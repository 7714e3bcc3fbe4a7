/*
 * SubCategory record under a CategoryId, requiring NameEN and NameMM of at most 50 characters
 * each; ImgUrl has no rule.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace LicenseModel
{
    public class SubCategory
    {
        [PrimaryKey]
        public Guid SubCategoryId { get; set; }
        /// <summary>
        /// Required fails on null, empty or whitespace; a 50-character name passes StringLength and
        /// a 51-character one fails.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required(ErrorMessage = "Please fill english name.")]
        [StringLength(50, ErrorMessage = "English name too long (50 character limit).")]
        public string NameEN { get; set; }
        [System.ComponentModel.DataAnnotations.Required(ErrorMessage = "Please fill myanmar name.")]
        [StringLength(50, ErrorMessage = "Myanmar name too long (50 character limit).")]
        public string NameMM { get; set; }
        public string ImgUrl { get; set; }
        public Guid CategoryId { get; set; }
    }

}
