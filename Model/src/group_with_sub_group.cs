/*
 * An item_group extended with the sub-groups listed under it.
 */
using System.Collections.Generic;

namespace Model
{
    public class group_with_sub_group : item_group
    {
        public IEnumerable<item_sub_group> item_sub_groups { get; set; }
    }
}
