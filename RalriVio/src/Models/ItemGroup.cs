/*
 * Item group row keyed on groupid for sqlite-net.
 */
using System;
using RalriVio.Globals;
using SQLite;

namespace RalriVio.Models
{
    public class ItemGroup : Model.item_group
    {
        [PrimaryKey]
        public override Guid groupid { get; set; }
        /// <summary>
        /// Built on each read by Functions.GenerateItemGroupName from code and group_name; the
        /// empty setter discards assignments.
        /// </summary>
        public string groupname
        {
            get => Functions.GenerateItemGroupName(this.code, this.group_name);
            set { }
        }
    }
}
