/*
 * A set of boolean flags, one per record kind, plus the date they apply to.
 */
using System;

namespace Model
{

    public class batch_lock
    {
        /// <summary>
        /// Each flag is named after a model type in this namespace and defaults to false, so a
        /// fresh instance has every flag cleared.
        /// </summary>
        public bool account_transfer { get; set; } = false;
        public bool assembly_division { get; set; } = false;
        public bool expense { get; set; } = false;
        public bool expense_journal { get; set; } = false;
        public bool fixed_asset { get; set; } = false;
        public bool item { get; set; } = false;
        public bool journal { get; set; } = false;
        public bool purchase_cash_paid { get; set; } = false;
        public bool purchase_request { get; set; } = false;
        public bool purchase_supplier { get; set; } = false;
        public bool purchase_voucher { get; set; } = false;
        public bool sale_cash_receive { get; set; } = false;
        public bool sale_customer { get; set; } = false;
        public bool sale_customer_activity { get; set; } = false;
        public bool sale_point_transfer { get; set; } = false;
        public bool sale_voucher { get; set; } = false;
        public bool stock_adjustment { get; set; } = false;
        public bool warehouse_transfer { get; set; } = false;
        public bool warranty { get; set; } = false;
        /// <summary>
        /// Uses DateTime.Today, so the default carries the current date with the time part at
        /// midnight.
        /// </summary>
        public DateTime lock_date { get; set; } = DateTime.Today;

    }
}
