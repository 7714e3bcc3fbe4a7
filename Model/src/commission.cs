/*
 * Commission schemes and their per-item rates. Each commission_item row points back to a scheme
 * through commissionid, which is marked both ForeignKey and ParentKey, and to one item through
 * itemid.
 */
using System;

namespace Model
{
	public class commission : common_field
	{
        [PrimaryKey()]
        public Guid commissionid { get; set; } = Guid.NewGuid();
        public string name { get; set; } = "";
        public decimal limit { get; set; } = 0M;
        public string limittype { get; set; } = ""; //day,month
	}
    public class commission_item : common_field
    {
        [PrimaryKey()]
        public Guid commissionitemid { get; set; } = Guid.NewGuid();
        [ForeignKey()]
        [ParentKey()]
        public Guid commissionid { get; set; } = Guid.NewGuid();
        [ForeignKey()]
        public Guid itemid { get; set; } = Guid.NewGuid();
        /// <summary>
        /// Two separate decimal rates per item, both defaulting to 0.
        /// </summary>
        public decimal commission { get; set; } = 0;
        public decimal commission2 { get; set; } = 0;
    }
}
