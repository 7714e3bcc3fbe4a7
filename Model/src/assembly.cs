/*
 * Models assembly and division documents. A header names one item with its quantity, cost,
 * warehouse and branch, and holds child arrays of component lines, product codes and expiry lines.
 * Each component line in turn carries its own product codes and expiry lines, keyed by the header
 * id plus detailno, so child rows link back through assembly_division_id rather than through
 * object references. The child arrays are marked Ignore and start empty, so callers fill and
 * persist them separately. assembly_division_info extends the header with a cost difference
 * figure.
 */
using System;

namespace Model
{
	public class assembly_division : common_field
	{
        
        public assembly_division()
        {
            // Runs after the initializers and leaves all three child arrays empty rather than
            // null, so callers can enumerate them without checks.
            this.assembly_division_details = new assembly_division_detail[] { };
            this.assembly_division_product_codess = new assembly_division_product_code[] { };
            this.assembly_division_expires = new assembly_division_expire[] { };
        }
        /// <summary>
        /// Defaults to Guid.Empty rather than a fresh Guid as most keys here do, so a new header
        /// has no distinct id until one is assigned, and child rows copy that id.
        /// </summary>
        [PrimaryKey()]
        public virtual Guid assembly_division_id { get; set; } = Guid.Empty;
        public string assembly_division_ref_id { get; set; } = "";
        public string assembly_division_type { get; set; } = "";
        public DateTime assembly_division_date { get; set; } = System.DateTime.Today;
        /// <summary>
        /// Nullable item link, with item_name and item_code held alongside it as plain text.
        /// </summary>
        [ForeignKey()]
        public Guid? itemid { get; set; } = null;
        public string item_name { get; set; } = "";
        public string item_code { get; set; } = "";
        public decimal qty { get; set; } = 0M;
        public string note { get; set; } = "";
        public decimal itemcost_per_each { get; set; } = 0M;
        public decimal itemcost { get; set; } = 0M;
        [ForeignKey()]
        public Guid warehouseid { get; set; } = Guid.Empty;
        [ForeignKey()]
        public Guid branchid { get; set; } = Guid.Empty;
        /// <summary>
        /// Nullable voucher link that stays null when no voucher is set.
        /// </summary>
        [ForeignKey()]
        public Guid? voucherid { get; set; } = null;

        public string barcode { get; set; } = "";

        public string color { get; set; } = "";
        public string size { get; set; } = "";
        [Ignore()]
        public virtual assembly_division_detail[] assembly_division_details { get; set; } = new assembly_division_detail[] { };
        [Ignore()]
        public virtual assembly_division_product_code[] assembly_division_product_codess { get; set; } = new assembly_division_product_code[] { };
        [Ignore()]
        public virtual assembly_division_expire[] assembly_division_expires { get; set; } = new assembly_division_expire[] { };
    }
    /// <summary>
    /// One row per code under a header, and the two-part key keeps a code from repeating within one
    /// document.
    /// </summary>
    public class assembly_division_product_code
    {
        [PrimaryKey()]
        [ParentKey()]
        public virtual Guid assembly_division_id { get; set; }
        [PrimaryKey()]
        public string product_code { get; set; } = "";
    }
    /// <summary>
    /// Expiry lines for the header item, numbered by expireline within one document, each with its
    /// own quantity and an optional date.
    /// </summary>
    public class assembly_division_expire
    {
        [PrimaryKey()]
        [ParentKey()]
        public virtual Guid assembly_division_id { get; set; }
        [PrimaryKey()]
        public int expireline { get; set; } = 0;
        public decimal qty { get; set; } = 0M;
        public DateTime? expire { get; set; } = null;
    }
    public class assembly_division_detail
    {
        public assembly_division_detail()
        {
            this.assembly_division_detail_product_codess = new assembly_division_detail_product_code[] { };
            this.assembly_division_detail_expires = new assembly_division_detail_expire[] { };
        }

        /// <summary>
        /// Keyed by the header id and detailno, so detailno only needs to be unique within one
        /// document, and because it defaults to 0 each line needs its own number.
        /// </summary>
        [PrimaryKey()]
        [ParentKey()]
        public virtual Guid assembly_division_id { get; set; }
        [PrimaryKey()]
        public int detailno { get; set; } = 0;
        [ForeignKey()]
        public Guid? itemid { get; set; } = null;
        public string item_name { get; set; } = "";
        public string item_code { get; set; } = "";
        public decimal req_qty_per_each { get; set; } = 0M;
        public decimal req_qty { get; set; } = 0M;
        public decimal itemcost_per_each { get; set; } = 0M;
        public decimal itemcost { get; set; } = 0M;
        [ForeignKey()]
        public Guid warehouseid { get; set; } = Guid.Empty;

        public string barcode { get; set; } = "";
        public string color { get; set; } = "";
        public string size { get; set; } = "";
        [Ignore()]
        public virtual assembly_division_detail_product_code[] assembly_division_detail_product_codess { get; set; } = new assembly_division_detail_product_code[] { };
        [Ignore()]
        public virtual assembly_division_detail_expire[] assembly_division_detail_expires { get; set; } = new assembly_division_detail_expire[] { };
    }
    /// <summary>
    /// Product codes for one component line, keyed by header, detailno and code so a code cannot
    /// repeat within one line.
    /// </summary>
    public class assembly_division_detail_product_code
    {
        [PrimaryKey()]
        [ParentKey()]
        public virtual Guid assembly_division_id { get; set; }
        [PrimaryKey()]
        public int detailno { get; set; } = 0;
        [PrimaryKey()]
        public string product_code { get; set; } = "";
    }
    /// <summary>
    /// A three-part key of header id, the component line's detailno and expireline, so the same
    /// expireline number can appear under different lines.
    /// </summary>
    public class assembly_division_detail_expire
    {
        [PrimaryKey()]
        [ParentKey()]
        public virtual Guid assembly_division_id { get; set; }
        [PrimaryKey()]
        public int detailno { get; set; } = 0;
        [PrimaryKey()]
        public int expireline { get; set; } = 0;
        public decimal qty { get; set; } = 0M;
        public DateTime? expire { get; set; } = null;
    }


    /// <summary>
    /// Adds diff_itemcost to the header fields and inherits the header's key and child arrays.
    /// </summary>
    public class assembly_division_info: assembly_division
    {
        public decimal diff_itemcost { get; set; } = 0M;
    }
}
