/*
 * An on-payment discount rule made of a day count, a percentage and an active flag, linked to
 * branches through discount_onpayment_branch rows.
 */
using System;

namespace Model
{
	public class discount_onpayment : common_field
	{
        public discount_onpayment()
        {
            this.branches = new Guid[] { };
        }

        [PrimaryKey()]
        public Guid discountid { get; set; } = Guid.NewGuid();
        /// <summary>
        /// withinday is an int and discountpercent a decimal, and both start at 0.
        /// </summary>
        public int withinday { get; set; } = 0;
        public decimal discountpercent { get; set; } = 0M;
        public bool active { get; set; } = false;


        /// <summary>
        /// Ignore-marked and empty on a new instance.
        /// </summary>
        [Ignore()]
        public virtual Guid[] branches { get; set; } = new Guid[] { };
        
	}


    public class discount_onpayment_branch
    {
        [PrimaryKey()]
        [ParentKey()]
        public Guid discountid { get; set; } = Guid.NewGuid();
        [PrimaryKey()]
        [ForeignKey()]
        public Guid branchid { get; set; } = Guid.NewGuid();
    }
}
