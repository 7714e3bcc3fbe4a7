/*
 * Item balance row joined with item and group details for display, keyed on itemid for sqlite-net;
 * that override is auto-implemented, so itemid is kept here rather than in the base.
 */
using System;
using SQLite;

namespace RalriVio.Models
{
    public class ItemBalance : Model.item_balance
    {
        [PrimaryKey]
        public override Guid itemid { get; set; }
        public string item_d_name { get; set; }
        public string item_code { get; set; }
        public string barcode { get; set; }
        public int item_type { get; set; }
        public Guid? groupid { get; set; }
        public string group_name { get; set; }
        public string subgroupname { get; set; }
    }
}
