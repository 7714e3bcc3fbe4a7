/*
 * Small projections keyed by itemid, each pairing an item with one attribute: its code, its group
 * and sub-group, its brand or its lead time. Here leadtime is a string, while item holds it as an
 * int.
 */
using System;
namespace Model
{
    public class ItemIdProductBarcode
    {
        public Guid itemid { get; set; }
        public string item_code { get; set; }
    }

    public class ItemIdGroupSubGroup
    {
        public Guid itemid { get; set; }
        public Guid? groupid { get; set; }
        public Guid? subgroupid { get; set; }
    }

    public class ItemIdBrand
    {
        public Guid itemid { get; set; }
        public string brand { get; set; }
    }

    public class ItemIdLeadTime
    {
        public Guid itemid { get; set; }
        public string leadtime { get; set; }
    }
}
