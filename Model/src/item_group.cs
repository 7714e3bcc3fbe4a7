/*
 * A top-level item group with a name, an int color, an image, a code and a remark, on the
 * common_field base.
 */
using System;

namespace Model
{
    public class item_group : common_field
    {
        [PrimaryKey]
        public virtual Guid groupid { get; set; }
        public string group_name { get; set; }
        public int color { get; set; }
        public string imgurl { get; set; }
        public string code { get; set; }
        public string remark { get; set; }
    }
}
