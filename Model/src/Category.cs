/*
 * Describes a three-level catalogue tree. Each SubCategory points up to a Category through
 * CategoryId, and each SubCategoryGroup points up to a SubCategory through SubCategoryId. All
 * three levels carry the same NameEN, NameMM and ImgUrl fields.
 */
using System;

namespace Model
{
    public class Category
    {
        public Guid CategoryId { get; set; }
        public string NameEN { get; set; }
        public string NameMM { get; set; }
        public string ImgUrl { get; set; }
    }

    public class SubCategory
    {
        public Guid SubCategoryId { get; set; }
        public string NameEN { get; set; }
        public string NameMM { get; set; }
        public string ImgUrl { get; set; }
        public Guid CategoryId { get; set; }
    }

    public class SubCategoryGroup
    {
        public Guid GroupId { get; set; }
        public string NameEN { get; set; }
        public string NameMM { get; set; }
        public string ImgUrl { get; set; }
        public Guid SubCategoryId { get; set; }
    }
}
