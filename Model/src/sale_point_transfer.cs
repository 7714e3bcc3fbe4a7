/*
 * A dated transfer of a decimal number of points between customers, within a branch.
 */
using System;

namespace Model
{
    public class sale_point_transfer : common_field
    {
        [PrimaryKey]
        public System.Guid sptid { get; set; }
        public string spt_ref_id { get; set; }
        public DateTime transferdate { get; set; }
        [ForeignKey]
        public System.Guid? fromcustomerid { get; set; }
        [ForeignKey]
        public System.Guid? tocustomerid { get; set; }
        public decimal point { get; set; }
        public string remark { get; set; }
        [ForeignKey]
        public System.Guid branchid { get; set; }
    }
}
