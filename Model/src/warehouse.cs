using System;

namespace Model
{
    #region table 'warehouse'
    /// <summary>
    /// Maps the table 'warehouse'; branchid is marked as a foreign key.
    /// </summary>
    public class warehouse : common_field
    {
        [PrimaryKey]
        public virtual Guid warehouseid { get; set; }
        public string name { get; set; }
        [ForeignKey]
        public Guid branchid { get; set; }
    }
    #endregion
}
