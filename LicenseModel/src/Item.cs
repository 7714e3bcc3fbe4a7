/*
 * Describes a catalog item keyed by itemid, with descriptive, pricing, image, group and category
 * fields. ItemWithColor adds a map from Guid to color string. No validation attributes appear on
 * either type.
 */
using System;
using System.Collections.Generic;
using LicenseModel.Attributes;

namespace LicenseModel {
    public class Item {
        [PrimaryKey]
        public Guid itemid { get; set; }
        public string item_name { get; set; }
        public string item_code { get; set; }
        public string description { get; set; }
        public string brand { get; set; }
        public string unit { get; set; }
        public decimal weight { get; set; }
        public bool expire { get; set; }
        public bool has_pro { get; set; }
        public string pro_type { get; set; }
        public decimal pro_value { get; set; }
        public string imgurl { get; set; }
        /// <summary>
        /// fqitemid is nullable, so it can be left unset, while every other Guid here must hold a
        /// value.
        /// </summary>
        public Guid? fqitemid { get; set; }
        public bool inactive { get; set; }
        public string currid { get; set; }
        public decimal price { get; set; }
        public string userid { get; set; }
        public string barcode { get; set; }
        public string color { get; set; }
        public string size { get; set; }
        public string group_name { get; set; }
        public string ApiEndPoint { get; set; }
        public Guid GroupId { get; set; }
        public DateTime UpdatedAt { get; set; }
        public string Category { get; set; }
    }

    public class ItemWithColor : Item {
        /// <summary>
        /// Dictionary keys are unique, so each Guid maps to exactly one string; the map is null
        /// until assigned.
        /// </summary>
        public Dictionary<Guid, string> Colors { get; set; }
    }
}
