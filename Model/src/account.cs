/*
 * Holds account records and the types around them: a branch link row, a balance projection,
 * transfers between accounts, an app settings record and a bundle that pairs app settings with a
 * version. account and account_transfer inherit the common_field audit columns. The account's
 * branches array is marked Ignore and corresponds to account_branch rows, each pairing one accid
 * with one branchid under a two-part key.
 */
using System;

namespace Model
{
	public class account : common_field
	{
        public account()
        {
            // The constructor body runs after the property initializers, so every new account
            // starts with an empty branch array.
            this.branches = new Guid[] { };
        }

        [PrimaryKey()]
        public virtual Guid accid { get; set; } = Guid.NewGuid();
        public string acc_name { get; set; } = "";
        public string acc_no { get; set; } = "";
        public string acc_type { get; set; } = AccessInterface.AccessInterface.ACC_TYPE_GENERAL;
        /// <summary>
        /// A string, matching the string currid code of currency rather than its Guid rowid.
        /// </summary>
        [ForeignKey()]
        public string currid { get; set; } = "";

        [Ignore()]
        public virtual Guid[] branches { get; set; } = new Guid[] { };
	}


    public class account_branch
	{
        [PrimaryKey()]
        [ParentKey()]
        public virtual Guid accid { get; set; } = Guid.NewGuid();
        [PrimaryKey()]

        public virtual Guid branchid { get; set; } = Guid.NewGuid();
    }


    /// <summary>
    /// Has no key markings and no audit base, only an accid and balance pair.
    /// </summary>
    public class account_balance
	{
        public Guid accid { get; set; } = Guid.NewGuid();
        public decimal balance { get; set; } = 0M;
    }


    public class account_transfer : common_field
    {
        [PrimaryKey()]
        public virtual Guid tranid { get; set; } = Guid.NewGuid();
        /// <summary>
        /// Nullable, unlike to_accid, so a transfer can be stored with no source account.
        /// </summary>
        [ForeignKey()]
        public Guid? from_accid { get; set; } = null;
        [ForeignKey()]
        public Guid to_accid { get; set; } = Guid.NewGuid();
        public DateTime trandate { get; set; } = System.DateTime.Today;
        public decimal out_amount { get; set; } = 0M;
        public decimal in_amount { get; set; } = 0M;
        public string remark { get; set; } = "";
        [ForeignKey()]
        public Guid branchid { get; set; } = Guid.NewGuid();

        public bool is_opening { get; set; } = false;
        /// <summary>
        /// Defaults to 0, unlike expense.curr_rate, which defaults to 1.0, so a transfer left at
        /// its defaults carries a zero rate.
        /// </summary>
        public virtual decimal curr_rate { get; set; } = 0M;
        public virtual string tran_ref_id { get; set; } = "";
        public string url_attach { get; set; } = "";

    } 


    public class app : common_field
	{
        [PrimaryKey()]
        public string appid { get; set; } = "";
        public string bname { get; set; } = "";
        public bool cloudstorage_use { get; set; } = false;
        public bool sms_use { get; set; } = false;
        public string smsid { get; set; } = "";
        public string smsapikey { get; set; } = "";
        public bool email_use { get; set; } = false;
        public string email { get; set; } = "";
        public string email_pwd { get; set; } = "";
        public string email_server { get; set; } = "";
        /// <summary>
        /// Starts at 0, so no port is assumed until one is set.
        /// </summary>
        public int smtp_port { get; set; } = 0;
        public bool email_ssl { get; set; } = false;
        public decimal point_limit { get; set; } = 0M;
    }


    public class appVersion
	{
        public app App { get; set; }
        public version Version { get; set; }
        public string App_Signature { get; set; }
    }
}
