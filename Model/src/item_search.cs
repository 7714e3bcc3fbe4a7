/*
 * A flattened item row for searching. It puts group and sub-group names beside their nullable ids
 * and adds a barcode, a warranty flag and a separate search_text field.
 */
using System;

namespace Model
{
    public class item_search
    {
        public Guid itemid { get; set; }
        public string item_code { get; set; }
        public string name { get; set; }
        public string unit { get; set; }
        public string brand { get; set; }
        public string color { get; set; }
        public string size { get; set; }

        public string group_name { get; set; }
        public string subgroup_name { get; set; }
        public string barcode { get; set; }
        public string search_text { get; set; }

        public Guid? groupid { get; set; }
        public Guid? subgroupid { get; set; }
        public bool warranty { get; set; }
    }
}
