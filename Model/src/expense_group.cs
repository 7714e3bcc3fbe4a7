/*
 * Expense groups and the user levels linked to each, held both in an Ignore-marked levels array
 * and in expense_group_user_level rows.
 */
using System;

namespace Model
{
	public class expense_group : common_field
	{
        public expense_group()
        {
            this.levels = new Guid[] { };
        }
        [PrimaryKey()]
		public virtual Guid expensegroupid { get; set; } = Guid.NewGuid();
        public string description { get; set; } = "";
        public string typeofgroup { get; set; } = "";
        public string acc_no { get; set; } = "";


        [Ignore()]
        public virtual Guid[] levels { get; set; } = new Guid[] { };

    }

    public class expense_group_user_level
    {
        /// <summary>
        /// Both key parts are ForeignKey-marked and neither is ParentKey-marked, unlike the other
        /// link rows in these files.
        /// </summary>
        [PrimaryKey()]
        [ForeignKey()]
        public Guid expensegroupid { get; set; } = Guid.NewGuid();
        [PrimaryKey()]
        [ForeignKey()]
        public Guid userlevelid { get; set; } = Guid.NewGuid();
    }
}
