/*
 * Dashboard figures. dashboard holds one named value per type, key, date and branch.
 * dashboardbranch and dashboardbusiness hold summary counts and totals, and the business summary
 * nests per-branch summaries and arrays of dashboard rows.
 */
using System;

namespace Model
{
	public class dashboard
	{
        /// <summary>
        /// A four-part key of dtype, dkey, ddate and branchid, so one value is kept per
        /// combination, and branchid has no initializer so it defaults to Guid.Empty.
        /// </summary>
        [PrimaryKey()]
        public string dtype { get; set; } = DashboardType.Product;
        [PrimaryKey()]
        public Guid dkey { get; set; } = Guid.NewGuid();
        [PrimaryKey()]
        public DateTime ddate { get; set; } = DateTime.Today;
        [PrimaryKey()]
        public Guid branchid { get; set; }
        public string dname { get; set; } = "";
        public decimal dvalue { get; set; } = 0M;
        public bool dupdate { get; set; } = false;
	}

    public class dashboardbranch
	{
        public Guid branchid { get; set; }
        public string branchname { get; set; } = "";
        public int customer { get; set; } = 0;
        public int order { get; set; } = 0;
        public int voucher { get; set; } = 0;
        public decimal totalsale { get; set; } = 0;
        public decimal totalexpense { get; set; } = 0;
        public decimal accountreceivable { get; set; } = 0;
    }

    public class dashboardbusiness
	{
        public string businessname { get; set; } = "";
        public int customer { get; set; } = 0;
        public int order { get; set; } = 0;
        public int voucher { get; set; } = 0;
        public decimal totalsale { get; set; } = 0;
        public decimal totalexpense { get; set; } = 0;
        public decimal accountreceivable { get; set; } = 0;
        /// <summary>
        /// All three arrays start empty, never null, on a new instance.
        /// </summary>
        public dashboardbranch[] dashboardbranches { get; set; } = new dashboardbranch[] { };
        public dashboard[] dailysales { get; set; } = new dashboard[] { };
        public dashboard[] accountbalances { get; set; } = new dashboard[] { };
    }
}
