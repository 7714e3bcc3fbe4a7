/*
 * A tag has an id, a name and a type. tag_data links a tag to any object id, with the pair forming
 * the key.
 */
using System;

namespace Model
{
    #region table 'tag'
    public class tag : common_field
    {
        [PrimaryKey]
        public Guid tagid { get; set; }
        public string name { get; set; }
        public string tag_type { get; set; }
    }

    public class tag_data
    {
        [PrimaryKey]
        [ParentKey]
        public Guid tagid { get; set; }
        [PrimaryKey]
        public Guid objectid { get; set; }
    }
    #endregion
}
