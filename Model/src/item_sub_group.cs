/*
 * A sub-group under an optional item_group. groupid is nullable, so a sub-group may have no group.
 */
using System;

namespace Model
{
    public class item_sub_group : common_field
    {
        [PrimaryKey]
        public virtual Guid subgroupid { get; set; }
        public string subgroupname { get; set; }


        [ForeignKey]
        public Guid? groupid { get; set; }


        public int color { get; set; }
    }
}
