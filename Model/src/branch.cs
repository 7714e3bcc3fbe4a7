/*
 * Describes a branch: contact details, optional coordinates, print footer texts, and four
 * signature toggles that each have a caption, plus the warehouses assigned to the branch. The
 * warehouses array is marked Ignore and corresponds to branch_warehouse rows, each pairing one
 * branchid with one warehouseid under a two-part key.
 */
using System;

namespace Model
{
	public class branch : common_field
	{
        public branch()
        {
            this.warehouses = new Guid[] { };
        }

        [PrimaryKey()]
        public virtual Guid branchid { get; set; } = Guid.NewGuid();
        public string branchname { get; set; } = "";
        public string bname { get; set; } = "";
        public string btype { get; set; } = "";

        public string address { get; set; } = "";
        public string ph { get; set; } = "";
        public string email { get; set; } = "";
        public string website { get; set; } = "";
        public string socialurl { get; set; } = "";
        /// <summary>
        /// Nullable with no initializer, so a new branch has no coordinates until they are set.
        /// </summary>
        public virtual float? lat { get; set; }
        public virtual float? lng { get; set; }

        public bool inactive { get; set; } = false;
        public string logourl { get; set; } = "";
        public string footer_l { get; set; } = "";
        public string footer_r { get; set; } = "";
        public string footer_b { get; set; } = "";
        /// <summary>
        /// Each sign_ flag has a matching _t text field with the same suffix.
        /// </summary>
        public bool sign_sp { get; set; } = false;
        public bool sign_sc { get; set; } = false;
        public bool sign_sd { get; set; } = false;
        public bool sign_sr { get; set; } = false;
        public string sign_sp_t { get; set; } = "";
        public string sign_sc_t { get; set; } = "";
        public string sign_sd_t { get; set; } = "";
        public string sign_sr_t { get; set; } = "";

        [Ignore()]
        public virtual Guid[] warehouses { get; set; } = new Guid[] { };
	}

    public class branch_warehouse
    {
        [PrimaryKey()]
        [ParentKey()]
        public virtual Guid branchid { get; set; } = Guid.NewGuid();
        [PrimaryKey()]

        public virtual Guid warehouseid { get; set; } = Guid.NewGuid();
    }
}
