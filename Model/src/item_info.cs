/*
 * View shapes for items. item_info joins item fields with group and sub-group names, price,
 * currency, promotions, a favourite flag and a rating. item_info2 adds a separate item_currid, and
 * the result classes wrap sequences of item_info with counts. The small color, unit, size and spec
 * rows pair an itemid with its variant attributes.
 */
using System;
using System.Collections.Generic;

namespace Model
{
    public class item_info
    {
        /// <summary>
        /// Every list and the branches array start empty, so callers can add or enumerate without
        /// null checks. Scalar and string fields keep their defaults.
        /// </summary>
        public item_info()
        {
            demand_amounts = new List<demand_amount>();
            demand_discounts = new List<demand_discount>();
            promotion_infos = new List<promotion_info>();
            promotion2_infos = new List<promotion2_info>();

            branches = new Guid[] { };
        }
        public Guid itemid { get; set; }
        public string item_name { get; set; }
        public string item_code { get; set; }
        public string group_name { get; set; }
        public string subgroupname { get; set; }
        public string unit { get; set; }
        public decimal weight { get; set; }

        public bool has_pro { get; set; }
        public string pro_type { get; set; }
        public decimal pro_value { get; set; }
        public string imgurl { get; set; }
        public string fqname { get; set; }
        public string color { get; set; }
        public string size { get; set; }
        /// <summary>
        /// Nullable, unlike the other amounts, so a missing customer discount stays distinct from
        /// zero.
        /// </summary>
        public decimal? customer_discount { get; set; }

        public decimal item_price { get; set; }
        public string currid { get; set; }
        /// <summary>
        /// dec_place travels with item_price and currid. This class only stores it and does not
        /// apply it to the price.
        /// </summary>
        public int dec_place { get; set; }

        public List<demand_amount> demand_amounts { get; set; }
        public List<demand_discount> demand_discounts { get; set; }
        public List<promotion_info> promotion_infos { get; set; }
        public List<promotion2_info> promotion2_infos { get; set; }


        public bool isfavourite { get; set; }
        public float rating { get; set; }

        public Guid[] branches { get; set; }
    }

    public class item_info2 : item_info
    {
        public string item_currid { get; set; }
    }

    public class promotion_item_result : promotion_info
    {
        public int item_count { get; set; }
        public IEnumerable<item_info> item_infos { get; set; }
    }

    public class item_info_result
    {
        public int total { get; set; }
        public int page_count { get; set; }
        public IEnumerable<item_info> item_infos { get; set; }
    }

    public class item_color
    {
        public Guid itemid { get; set; }
        public string color { get; set; }
    }

    public class item_unit
    {
        public Guid itemid { get; set; }
        public string unit { get; set; }
    }

    public class item_size
    {
        public Guid itemid { get; set; }
        public string size { get; set; }
    }

    public class item_spec
    {
        public Guid itemid { get; set; }
        public string unit { get; set; }
        public string color { get; set; }
        public string size { get; set; }
    }

}
