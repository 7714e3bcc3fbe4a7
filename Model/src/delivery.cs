/*
 * Delivery companies with staff and branch links, and delivery records that point at an optional
 * company and staff member. deliveryinfo adds a voucher, an invoice date and the resolved staff
 * and company objects. Constructors set text fields to empty strings and collections to empty
 * arrays after the property initializers have run.
 */
using System;
using System.Linq;
using System.Text.Json.Serialization;

namespace Model
{
    public class delivery_company : common_field
    {
        public delivery_company()
        {
            this.name = "";
            this.phone = "";
            this.address = "";
            this.url = "";
            this.branches = new Guid[] { };
            // staffs and branches are Ignore-marked, so staff rows and delivery_company_branch
            // rows are kept apart from the company row.
            this.staffs = new delivery_staff[] { };
        }

        [PrimaryKey()]
        public Guid delcid { get; set; } = System.Guid.NewGuid();
        public string name { get; set; }
        public string phone { get; set; }
        public string address { get; set; }
        public string url { get; set; }

        
        [Ignore()]
        public Guid[] branches { get; set; }
        [Ignore()]
        public delivery_staff[] staffs { get; set; }
    }
    public class delivery_staff
    {
        public delivery_staff()
        {
            this.name = "";
            this.phone = "";
        }

        /// <summary>
        /// Has no initializer, so del_staffid is Guid.Empty until assigned.
        /// </summary>
        [PrimaryKey()]
        public Guid del_staffid { get; set; }
        [ForeignKey()]
        public Guid delcid { get; set; }
        public string name { get; set; }
        public string phone { get; set; }
    }
    public class delivery : common_field
    {
        public delivery()
        {
            this.name = "";
            this.phone = "";
            this.city = "";
            this.address = "";
            this.remark = "";
            this.feedback = "";
            this.refid = "";
        }

        [PrimaryKey()]
        public Guid delid { get; set; } = Guid.NewGuid();
        public string name { get; set; } = "";
        public string phone { get; set; } = "";
        public string city { get; set; } = "";
        public string address { get; set; } = "";
        public string remark { get; set; } = "";
        /// <summary>
        /// eta and etd are both nullable and both default to DateTime.Now.
        /// </summary>
        public DateTime? eta { get; set; } = DateTime.Now;
        [ForeignKey()]
        public Guid? delcid { get; set; } = null;
        [ForeignKey()]
        public Guid? del_staffid { get; set; } = null;
        /// <summary>
        /// Takes the first value that the StatusTypes.Values collection enumerates, evaluated for
        /// every new delivery, and Enumerable.First throws InvalidOperationException if that
        /// collection is empty.
        /// </summary>
        public string status { get; set; } = Enumerable.First(DeliverInterface.DeliveryInterface.StatusTypes.Values);
        public string feedback { get; set; } = "";
        /// <summary>
        /// Has no initializer, and the constructor sets refid to an empty string.
        /// </summary>
        public string refid { get; set; }
        public DateTime? etd { get; set; } = DateTime.Now;
        public string st_pcode { get; set; } = "";
        public string dt_pcode { get; set; } = "";
        public string ts_pcode { get; set; } = "";
        public string ct_pcode { get; set; } = "";

    }
    public class delivery_company_branch
    {
        [PrimaryKey()]
        [ParentKey()]
        public Guid delcid { get; set; }
        [PrimaryKey()]
        public Guid branchid { get; set; }
    }
    public class deliveryinfo : delivery
    {
        /// <summary>
        /// Extends delivery with voucherid and invdate, and its staff and company objects have no
        /// initializer, so they are null until filled.
        /// </summary>
        public Guid voucherid { get; set; }
        public DateTime invdate { get; set; }
        public delivery_staff delivery_staff { get; set; }
        public delivery_company delivery_company { get; set; }



    }
}
