using System;

namespace Model
{
    #region table 'fixed_asset'
    /// <summary>
    /// Fixed asset of a branch, keyed by faid; its files and depreciation rows hang off faid.
    /// </summary>
    public class fixed_asset : common_field
    {
        [PrimaryKey]
        public virtual Guid faid { get; set; }
        public string name { get; set; }
        [ForeignKey]
        public Guid branchid { get; set; }
    }

    public class fixed_asset_attachment
    {
        [PrimaryKey]
        [ForeignKey]
        [ParentKey]
        public virtual Guid faid { get; set; }
        [PrimaryKey]
        public virtual int line { get; set; }
        public string url { get; set; }
    }

    public class fixed_asset_depreciation
    {
        [PrimaryKey]
        [ForeignKey]
        [ParentKey]
        public virtual Guid faid { get; set; }
        [PrimaryKey]
        public virtual DateTime ddate { get; set; }
        public decimal amount { get; set; }
    }
    #endregion
}
