/*
 * Numbered entries of an item, each with a type, a URL and a note. itemid plus detailno forms the
 * key.
 */
using System;

namespace Model
{
    public class item_detail
    {
        [PrimaryKey]
        [ForeignKey]
        [ParentKey]
        public Guid itemid { get; set; }
        [PrimaryKey]
        public int detailno { get; set; }
        public string dtype { get; set; }
        public string durl { get; set; }
        public string note { get; set; }
    }
}
