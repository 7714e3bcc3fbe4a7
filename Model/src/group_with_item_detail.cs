/*
 * Wraps an item_group with its items. group_with_item_detail carries full item objects, and
 * group_item_detail carries item_info views. Each result class holds a group_count, a current
 * value and a sequence of one detail type.
 */
using System.Collections.Generic;

namespace Model
{
    public class group_with_item_detail : item_group
    {
        public int item_count { get; set; }
        public IEnumerable<item> items { get; set; }
    }

    public class group_item_detail : item_group
    {
        public int item_count { get; set; }
        public IEnumerable<item_info> item_infos { get; set; }
    }

    public class group_with_item_result
    {
        public int group_count { get; set; }
        public int current { get; set; }
        public IEnumerable<group_with_item_detail> group_details { get; set; }
    }

    public class group_item_result
    {
        public int group_count { get; set; }
        public int current { get; set; }
        public IEnumerable<group_item_detail> group_item_details { get; set; }
    }
}
