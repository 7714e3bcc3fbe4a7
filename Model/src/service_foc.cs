/*
 * A free-of-charge service rule for one item. It has a limit, an always flag, an active switch
 * with from and to dates, a description and a set of branches. Its id is what
 * sale_voucher_detail.servicefocid holds.
 */
using System;

namespace Model
{
    public class service_foc : common_field
    {
        public service_foc()
        {
            // branches starts as a zero-length array and description as an empty string, so
            // neither is null on a new rule.
            branches = new System.Guid[0];
            description = "";
        }
        [PrimaryKey]
        public System.Guid servicefocid { get; set; }
        public System.DateTime focdate { get; set; }
        public System.Guid itemid { get; set; }
        public int limit { get; set; }
        public bool always { get; set; }
        public bool active { get; set; }
        public DateTime active_from { get; set; }
        public DateTime active_to { get; set; }
        public string description { get; set; }

        [Ignore]
        public System.Guid[] branches { get; set; }
    }
}
