/*
 * Defines the item record with its keys and child arrays, plus balance, quantity and result shapes
 * built around itemid. item_data_qty reuses every item field by inheritance, so it also gets the
 * constructor's empty defaults. The warehouse balance types form a chain. item_balance comes
 * first, then item_warehouse_balance adds a warehouse and an order quantity, then
 * item_warehouse_balance_payable adds payable and receivable.
 */
using System;
using System.Collections.Generic;

namespace Model
{
    public class item : common_field
    {
        /// <summary>
        /// Sets country and category to empty strings and the three child arrays to empty arrays,
        /// so a new item never exposes null for them. The other strings stay null.
        /// </summary>
        public item()
        {
            country = "";
            category = "";

            item_details = new item_detail[] { };
            branches = new item_branch_limit[] { };
            assemblies = new item_assembly[] { };
        }

        [PrimaryKey]
        public virtual Guid itemid { get; set; }
        public string item_name { get; set; }
        public string item_code { get; set; }
        public string description { get; set; }
        public string brand { get; set; }


        [ForeignKey]
        public Guid? groupid { get; set; }


        [ForeignKey]
        public Guid? subgroupid { get; set; }

        public int item_type { get; set; }
        public string unit { get; set; }
        public decimal weight { get; set; }


        //relation for master
        [ForeignKey]
        public Guid? parent_itemid { get; set; }
        /// <summary>
        /// Paired with parent_itemid above. The same parent and costing fields appear in
        /// item_unit_conversion.
        /// </summary>
        public decimal parent_require_qty { get; set; }

        //relation for costing
        [ForeignKey]
        public Guid? costing_itemid { get; set; }
        public decimal costing_require_qty { get; set; }
        /// <summary>
        /// Nullable. The comparers append it to the sort key as text, so a null value adds nothing.
        /// </summary>
        public int? costing_sorting_no { get; set; }

        public bool is_selected_to_print { get; set; }
        public bool expire { get; set; }


        public bool has_pro { get; set; }
        public string pro_type { get; set; }
        public decimal pro_value { get; set; }
        public string imgurl { get; set; }
        public Guid? zaybanid { get; set; }
        public Guid? fqitemid { get; set; }
        public bool inactive { get; set; }
        public bool marketplace { get; set; }
        public string barcode { get; set; }
        public string color { get; set; }
        public string size { get; set; }
        public Guid? mp_item { get; set; }
        public Guid? supplierid { get; set; }
        public bool warranty { get; set; }
        public string country { get; set; }
        public int leadtime { get; set; }
        public decimal package { get; set; }
        public bool serial { get; set; }
        public int mo { get; set; }
        public string category { get; set; }
        public string currid { get; set; }

        /// <summary>
        /// These three child collections carry Ignore, unlike the keyed fields above, and are
        /// filled with empty arrays by the constructor.
        /// </summary>
        [Ignore]
        public virtual item_detail[] item_details { get; set; }
        [Ignore]
        public virtual item_branch_limit[] branches { get; set; }
        [Ignore]
        public virtual item_assembly[] assemblies { get; set; }
    }

    public class item_balance
    {
        /// <summary>
        /// itemid is virtual here and in item_quantity, so derived types can override it.
        /// </summary>
        public virtual Guid itemid { get; set; }
        public decimal stock_balance { get; set; }
    }


    public class item_warehouse_balance : item_balance
    {
        public Guid? warehouseid { get; set; }
        public decimal order_qty { get; set; }
    }


    public class item_warehouse_balance_payable : item_warehouse_balance
    {
        public decimal payable { get; set; }
        public decimal receivable { get; set; }
    }

    public class item_data_qty : item
    {
        public decimal balance { get; set; }
        public decimal purchased_qty { get; set; }
    }

    public class item_data_qty_result
    {
        public int total { get; set; }
        public int page_count { get; set; }
        public IEnumerable<item_data_qty> item_data_qties { get; set; }
    }


    public class item_quantity
    {
        public virtual Guid itemid { get; set; }
        public decimal quantity { get; set; }
    }

    /// <summary>
    /// Unlike item_balance, this row adds a date, a voucher reference, a name and total_sale beside
    /// the stock balance.
    /// </summary>
    public class item_balance_remaining
    {
        public DateTime date { get; set; }
        public virtual Guid itemid { get; set; }
        public string voucher_ref_id { get; set; }
        public string name { get; set; }
        public decimal total_sale { get; set; }
        public decimal stock_balance { get; set; }
    }
}
