/*
 * Item sub-group row whose overridden subgroupid is the sqlite-net primary key.
 */
using System;
using SQLite;

namespace RalriVio.Models
{
    public class ItemSubGroup : Model.item_sub_group
    {
        [PrimaryKey]
        public override Guid subgroupid { get; set; }
    }
}
