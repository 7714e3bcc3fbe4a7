/*
 * Plain data classes for item price updates, invoices, activity and login logs, chat accounts,
 * news feed posts, off days, options, price types, promotions, purchase requests, suppliers,
 * purchase vouchers and report query parameters. Parent classes carry their child rows or linked
 * ids in arrays marked Ignore, and each child class repeats the parent's key marked ParentKey,
 * usually with a detailno, so the parent and its lines share one key. Period holds most of the
 * logic: assigning periodID fills startDate and endDate from the local clock. A few read-only
 * properties on vouchers derive totals from stored amounts.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Encodings.Web;
using System.Text.Json.Serialization;
using System.IO;
using System.Net.Http.Headers;
using static System.Net.Mime.MediaTypeNames;

namespace Model
{
    #region  itemupdate
    /// <summary>
    /// Request body for a batch price change: an array of item code, price and currency rows, sent
    /// with a timestamp and a security value.
    /// </summary>
    public class ItemUpdateParam
    {
        public ItemUpdateDetail[] items { get; set; }
        public string timeStamp { get; set; }
        public string securityValue { get; set; }
    }
    public class ItemUpdateDetail
    {       
        public string itemCode { get; set; }
        public decimal price { get; set; }
        public int currencyCode { get; set; }

    }
    #endregion

    #region  invoiceData
    /// <summary>
    /// Flat invoice summary with snake_case names that match its serialized field names under
    /// System.Text.Json's default naming.
    /// </summary>
    public class InvoiceData
    {
        public string customer_name { get; set; }
        public string phone { get; set; }
        public string remark { get; set; }
        public string voucher_no { get; set; }
        public decimal total_amount { get; set; }
    }
    #endregion 

    #region log
    /// <summary>
    /// One audit row, keyed by logid: who (userid) did what (action) to which record (tblname plus
    /// objid), with the payload kept as text in value.
    /// </summary>
    public class log
    {
        [PrimaryKey] public System.Guid logid { get; set; }
        public System.DateTime logdate { get; set; }
        public long logtime { get; set; }
        public string userid { get; set; }
        public string tblname { get; set; }
        public string objid { get; set; }
        public string action { get; set; }
        public string value { get; set; }
    }

    public class login_log
    {
        public string userid { get; set; }
        public int status { get; set; }
        /// <summary>
        /// Serialized through TimeSpanConverter instead of the default TimeSpan handling, so the
        /// JSON form of the time depends on that converter.
        /// </summary>
        [JsonConverter(typeof(TimeSpanConverter))] public System.TimeSpan at { get; set; }

    }
    #endregion 

    #region chat
    /// <summary>
    /// Chat user record, identified by UserId, which ties an app-side user (AppId, AppUserId) to a
    /// login, branch, tokens and connection state; the nullable string fields may be absent.
    /// </summary>
    public class ChatUserAccount
    {
        public string AppId { get; set; }
        public string? AppUserId { get; set; }
        public System.Guid UserId { get; set; }

        public string Name { get; set; }
        public string? Nick { get; set; }
        public string Mobile { get; set; }
        public string Pwd { get; set; }
        public string UserType { get; set; }
        public Guid? BranchId { get; set; }
        public string? Token1 { get; set; }
        public string? Token2 { get; set; }

        public string ImgUrl { get; set; }

        public string AccStat { get; set; }
        public string ConnStat { get; set; }
        public string ConnId { get; set; }
    }
    /// <summary>
    /// Input for creating a group: a name plus the Guid UserIds of its members; UserIds is an
    /// IEnumerable, so callers may pass any sequence.
    /// </summary>
    public class CreateGroupParam
    {

        public string GroupName { get; set; }
        public System.Collections.Generic.IEnumerable<System.Guid> UserIds { get; set; }
    }
    #endregion chat

    #region storage
    /// <summary>
    /// News feed post keyed by newfeedid; the Ignore fields carry upload data and child rows
    /// alongside the post rather than as its own columns.
    /// </summary>
    public class newfeed
    {
        [PrimaryKey] public Guid newfeedid { get; set; }
        /// <summary>
        /// Marked UpdateIgnore so that updating a post keeps its creation time.
        /// </summary>
        [UpdateIgnore] public DateTime create_at { get; set; }
        public char type { get; set; }
        public string title { get; set; }
        public string? description { get; set; }
        public char? file_type { get; set; }
        public string? file_url { get; set; }
        public bool marketplace { get; set; }
        public string? link { get; set; }
        [Ignore] public string? file_name { get; set; }
        /// <summary>
        /// Raw upload content, not a column; the stream is carried with the post, and file_url
        /// holds where the stored file ends up.
        /// </summary>
        [Ignore] public Stream? file_data { get; set; }
        /// <summary>
        /// Both child arrays start empty rather than null, so code can loop over them on a fresh
        /// post without a null check.
        /// </summary>
        [Ignore] public newfeed_attachment[] newfeed_attachments { get; set; } = new newfeed_attachment[] { };
        [Ignore] public newfeed_comment[] newfeed_comments { get; set; } = new newfeed_comment[] { };
    }
    public class newfeed_attachment
    {
        /// <summary>
        /// Composite key newfeedid plus detailno; newfeedid is also the link back to the parent
        /// post, so every attachment belongs to exactly one post.
        /// </summary>
        [PrimaryKey][ForeignKey][ParentKey] public Guid newfeedid { get; set; }
        [PrimaryKey] public int detailno { get; set; }
        public string file_url { get; set; }
        public char file_type { get; set; }

        public string file_name { get; set; }
        [Ignore] public Stream? file_data { get; set; }
    }

    public class newfeed_comment
    {
        /// <summary>
        /// Comments share the post's key and number themselves with detailno; pid is a separate
        /// foreign key that names the commenter, and ptype goes with it.
        /// </summary>
        [PrimaryKey][ForeignKey][ParentKey] public Guid newfeedid { get; set; }
        [PrimaryKey] public int detailno { get; set; }
        [ForeignKey] public Guid pid { get; set; }
        [UpdateIgnore] public DateTime comment_at { get; set; }
        public string text { get; set; }
        public char ptype { get; set; }
        /// <summary>
        /// Display name of the commenter, filled for output only and never stored.
        /// </summary>
        [Ignore] public  string? name { get; set; }
    }
    /// <summary>
    /// Per-post comment total, shaped to be merged into newfeed_detail.cmt_count.
    /// </summary>
    public class newfeed_comment_count {
        public Guid newfeedid { get; set; }
        public int cmt_count { get; set; }
    }
    #endregion

    #region newfeed
    /// <summary>
    /// One page of feed results: total counts all matching posts, while current_count and
    /// newfeed_details describe the page returned; the array starts empty.
    /// </summary>
    public class newfeed_result
    {
        public int total { get; set; }
        public int current_count { get; set; }
        public newfeed_detail[] newfeed_details { get; set; } = new newfeed_detail[] { };    

    }
    /// <summary>
    /// A post plus its comment count for list views.
    /// </summary>
    public class newfeed_detail : newfeed
    {
        public int cmt_count { get; set; }
    }
    /// <summary>
    /// A post plus the ApiEndPoint it is served from, for marketplace listings.
    /// </summary>
    public class marketplace_newfeed : newfeed
    {
        public string ApiEndPoint { get; set; }
    }
    /// <summary>
    /// Upload request for one file: its target id, type code, name and content stream.
    /// </summary>
    public class newfeed_upload_file
    {
        public Guid id { get; set; }
        public char file_type { get; set; }
        public string file_name { get; set; }
        public Stream? file_data { get; set; }
    }
    #endregion

    #region offday
    /// <summary>
    /// A non-working day for one branch; the key is the pair of day and branchid, so the same day
    /// can be off in several branches, but only once in each.
    /// </summary>
    public class offday
    {
        [PrimaryKey] public DateTime o_day { get; set; }
        public string? note { get; set; }
        [PrimaryKey] public System.Guid branchid { get; set; }

    }
    #endregion
    #region option_value
    /// <summary>
    /// Key/value option row: oid identifies the entry, otype groups it and ovalue holds the text
    /// value.
    /// </summary>
    public class option_value
    {
        [PrimaryKey] public virtual Guid oid { get; set; }
        public string? ovalue { get; set; }
        public string? otype { get; set; }
    }
    #endregion
    public class pay_info
    {
        public string? SellerCode { get; set; }
        public string? PayType { get; set; } // KBZPay, WavePay,CBPay,OnepPay,UABPay,UnionPay,VISA
        public string? MerchantId { get; set; }
        public string? CredentialName { get; set; }
        public string? CredentialValue { get; set; }
    }
    /// <summary>
    /// Reporting period whose dates are set by periodID; assign periodID first and startDate or
    /// endDate after it, because every later periodID assignment overwrites both dates.
    /// </summary>
    public class Period
    {
        /// <summary>
        /// The initializer sets the field without running the setter, so a new Period keeps default
        /// startDate and endDate until periodID is assigned, even though periodID already reads 0.
        /// </summary>
        private int _periodid = 0;
        private DateTime _start;
        private DateTime _end;

        public string periodName { get; set; }
        public int periodID
        {
            get { return _periodid; }

            // Every branch builds the end as today's short date string plus 23:59:59 parsed back
            // in the same culture, i.e. the last second of today; ids outside 0 to 9 change
            // neither date.
            set
            {
                _periodid = value;
                // Today: from midnight to 23:59:59 of the current day.
                if (_periodid == 0) //today
                {
                    this.startDate = DateTime.Today;
                    this.endDate = DateTime.Parse(DateTime.Now.ToShortDateString() + " 23:59:59");

                }
                else if (_periodid == 1) //this week
                {
                    // This first start value is always replaced below, because
                    // DayOfWeek.ToString() yields one of the seven English day names whatever the
                    // culture, and each is handled.
                    this.startDate = DateTime.Parse(DateTime.Now.AddDays(-7).ToShortDateString() + " 00:00:00");

                    // Weeks start on Monday: for a Thursday the start is today minus 3 days, for a
                    // Sunday today minus 6, so the range always runs from this Monday to the end
                    // of today.
                    if (DateTime.Today.DayOfWeek.ToString() == "Monday") this.startDate = DateTime.Today;
                    else if (DateTime.Today.DayOfWeek.ToString() == "Tuesday") this.startDate = DateTime.Today.AddDays(-1);
                    else if (DateTime.Today.DayOfWeek.ToString() == "Wednesday") this.startDate = DateTime.Today.AddDays(-2);
                    else if (DateTime.Today.DayOfWeek.ToString() == "Thursday") this.startDate = DateTime.Today.AddDays(-3);
                    else if (DateTime.Today.DayOfWeek.ToString() == "Friday") this.startDate = DateTime.Today.AddDays(-4);
                    else if (DateTime.Today.DayOfWeek.ToString() == "Saturday") this.startDate = DateTime.Today.AddDays(-5);
                    else if (DateTime.Today.DayOfWeek.ToString() == "Sunday") this.startDate = DateTime.Today.AddDays(-6);

                    this.endDate = DateTime.Parse(DateTime.Now.ToShortDateString() + " 23:59:59");


                }
                else if (_periodid == 2)//this month
                {

                    // First of the current month: on the 17th, Day - 1 = 16, and today minus 16
                    // days gives the 1st.
                    this.startDate = DateTime.Today.AddDays(-(DateTime.Today.Day - 1));

                    this.endDate = DateTime.Parse(DateTime.Now.ToShortDateString() + " 23:59:59");


                }
                else if (_periodid == 3)//this year
                {
                    string str = "1/1/";
                    // Builds the string "1/1/" plus the year and parses it; with month and day
                    // both 1, month-first and day-first cultures give the same first day of the
                    // year.
                    this.startDate = DateTime.Parse(str + DateTime.Now.Year.ToString());

                    this.endDate = DateTime.Parse(DateTime.Now.ToShortDateString() + " 23:59:59");

                }

                else if (_periodid == 4) //last7day
                {
                    // Today minus 7 days at midnight, through the end of today, covers 8 calendar
                    // days.
                    this.startDate = DateTime.Today.AddDays(-7);

                    this.endDate = DateTime.Parse(DateTime.Now.ToShortDateString() + " 23:59:59");

                }
                else if (_periodid == 5)//last 1 month
                {

                    // AddMonths keeps the day of the month when it can and otherwise clamps it:
                    // from the 31st of a month, one month back into a 30-day month gives the 30th.
                    this.startDate = DateTime.Today.AddMonths(-1);

                    this.endDate = DateTime.Parse(DateTime.Now.ToShortDateString() + " 23:59:59");

                }
                else if (_periodid == 6)//last 2 month
                {
                    this.startDate = DateTime.Today.AddMonths(-2);

                    this.endDate = DateTime.Parse(DateTime.Now.ToShortDateString() + " 23:59:59");

                }
                else if (_periodid == 7)//last 3 month
                {

                    this.startDate = DateTime.Today.AddMonths(-3);


                    this.endDate = DateTime.Parse(DateTime.Now.ToShortDateString() + " 23:59:59");

                }
                else if (_periodid == 8)//last  year
                {

                    // AddYears(-1) from a leap day gives the 28th of February of the previous
                    // year.
                    this.startDate = DateTime.Today.AddYears(-1);


                    this.endDate = DateTime.Parse(DateTime.Now.ToShortDateString() + " 23:59:59");

                }
                else if(_periodid == 9)//No Date
                {
                    // Start and end are both today's midnight, a zero-length range.
                    this.startDate = DateTime.Today;
                    this.endDate = DateTime.Today;
                }
            }
        }

        /// <summary>
        /// Plain get and set over the backing field; assigning directly replaces the value the
        /// periodID setter computed.
        /// </summary>
        public DateTime startDate
        {
            get { return _start; }

            set
            {
                try
                {
                    _start = value;
                }
                catch { }
            }
        }
        public DateTime endDate
        {
            get { return _end; }

            set
            {
                try
                {
                    _end = value;

                }
                catch
                {

                }
            }

        }
    }

    #region PRICETYPE
    /// <summary>
    /// Price list definition keyed by priceid; branches lists the branch ids it applies to, saved
    /// as price_type_branch rows rather than as a column.
    /// </summary>
    public class price_type:common_field
    {
        public price_type()
        {
            // Starts with no branches, so a new price type can be saved without branch links.
            this.branches = new Guid[] { };
        }
        [PrimaryKey] public virtual int priceid { get; set; }
        public string? price_name { get; set; }
        public bool show_in_pos { get; set; }
        public bool public_price { get; set; }
        public string? currid { get; set; }
        public virtual Guid rowid { get; set; }
        /// <summary>
        /// When auto_calculate is set, auto_on names the cost base, and auto_round and qty carry
        /// the rounding and quantity settings used with it.
        /// </summary>
        public bool auto_calculate { get; set; }
        public string? auto_on { get; set; } // purchase, avaragecost
        public Int32 auto_round { get; set; }
        public Int32 qty { get; set; }
        [Ignore] public virtual Guid[] branches { get; set; }
    }
    public class price_type_branch
    {
        /// <summary>
        /// Link row: the pair priceid plus branchid is the key, so each branch appears at most once
        /// per price type.
        /// </summary>
        [PrimaryKey][ParentKey] public virtual Int32 priceid { get; set; }
        [PrimaryKey][ForeignKey] public virtual Guid branchid { get; set; }

    }
    #endregion PRICETYPE

    /// <summary>
    /// Program setting keyed by rowid and also unique by optionid; value is the current setting and
    /// default_value the fallback, with dirty and dirtyat recording whether and when it was
    /// changed.
    /// </summary>
    public class program_option
    {

        [PrimaryKey] public virtual Guid rowid { get; set; }
        [NaturalKey] public virtual string optionid { get; set; }
        public string? description { get; set; }
        public string? value { get; set; }
        public string? default_value { get; set; }
        public string? userid { get; set; }
        public bool dirty { get; set; }
        public System.DateTime dirtyat { get; set; }

    }

    #region Promotion
    /// <summary>
    /// Single-rule promotion valid between active_from and active_to; fqitemid and fq_qty name a
    /// free item and its quantity, and the two Guid arrays list the items and branches it covers,
    /// saved as link rows.
    /// </summary>
    public class promotion : common_field
    {
        public promotion()
        {
            // Both link arrays start empty so a new promotion has no items or branches until they
            // are set.
            this.promotion_items = new Guid[] { };
            this.promotion_branches = new Guid[] { };
        }
        [PrimaryKey] public virtual Guid promotionid { get; set; }
        public string? name { get; set; }
        public decimal pro_limit { get; set; }
        public string? pro_type { get; set; }
        public decimal discount { get; set; }
        [ForeignKey] public Guid? fqitemid { get; set; }
        public bool active { get; set; }
        public DateTime active_from { get; set; }
        public DateTime active_to { get; set; }
        public decimal? fq_qty { get; set; }
        public bool multiply { get; set; }
        public bool show_public { get; set; }
        [Ignore] public virtual Guid[] promotion_items { get; set; }
        [Ignore] public virtual Guid[] promotion_branches { get; set; }


    }
    /// <summary>
    /// Link row whose key is the promotion plus branch pair.
    /// </summary>
    public class promotion_branch
    {
        [PrimaryKey][ParentKey] public Guid promotionid { get; set; }
        [PrimaryKey][ForeignKey] public Guid branchid { get; set; }

    }
    /// <summary>
    /// Link row whose key is the promotion plus item pair.
    /// </summary>
    public class promotion_item
    {
        [PrimaryKey][ParentKey] public Guid promotionid { get; set; }
        [PrimaryKey][ForeignKey] public Guid itemid { get; set; }

    }
    /// <summary>
    /// Promotion plus fqname, the free item's display name, for reading only.
    /// </summary>
    public class promotion_info : promotion
    {
        public string fqname { get; set; }
    }
    #endregion Promotion

    #region Promotion2
    /// <summary>
    /// Multi-line promotion: each promotion2_item row has its own buy and give rule, and the
    /// promotion is limited by branch ids and customer type codes.
    /// </summary>
    public class promotion2 : common_field
    {
        public promotion2()
        {
            // All three collections start empty rather than null.
            this.branches = new Guid[] { };
            this.custypes = new string[] { };
            this.items = new promotion2_item[] { };
        }
        [PrimaryKey] public virtual System.Guid promotion2id { get; set; }
        public string? name { get; set; }
        public bool active { get; set; }
        public DateTime active_from { get; set; }
        public DateTime active_to { get; set; }
        [Ignore] public virtual Guid[] branches { get; set; }
        [Ignore] public virtual string[] custypes { get; set; }
        [Ignore] public virtual promotion2_item[] items { get; set; }


    }
    public class promotion2_branch
    {
        [PrimaryKey][ParentKey] public Guid promotion2id { get; set; }
        [PrimaryKey][ForeignKey] public Guid branchid { get; set; }

    }
    /// <summary>
    /// Customer type link row; custype is a string code, not a Guid.
    /// </summary>
    public class promotion2_custype
    {
        [PrimaryKey][ParentKey] public Guid promotion2id { get; set; }
        [PrimaryKey][ForeignKey] public string? custype { get; set; }

    }
    /// <summary>
    /// One rule line: buy buyqty of buyitemid and get giveqty of giveitemid, or the pro_type and
    /// pro_value pair; giveitemid is nullable for lines with no free item.
    /// </summary>
    public class promotion2_item
    {
        [PrimaryKey][ParentKey] public Guid promotion2id { get; set; }
        [PrimaryKey] public int detailno { get; set; }
        public Guid buyitemid { get; set; }
        public decimal buyqty { get; set; }
        public Guid? giveitemid { get; set; }
        public decimal giveqty { get; set; }
        public string? pro_type { get; set; }
        public decimal pro_value { get; set; }
    }
    /// <summary>
    /// Promotion plus line rows with the give item's name (giname), for display.
    /// </summary>
    public class promotion2_info : promotion2
    {
        public promotion2_item_info[] iteminfos { get; set; }
    }
    public class promotion2_item_info : promotion2_item
    {
        public string giname { get; set; }
    }



    #endregion Promotion2

    #region purchase_cash_paid

    /// <summary>
    /// Header of one payment to a supplier: paid_amount in currid at curr_rate, from account accid,
    /// in a branch.
    /// </summary>
    public class purchase_cash_paid : common_field
    {

        [PrimaryKey] public virtual System.Guid cash_paid_id { get; set; }
        public virtual string? cash_paid_ref_id { get; set; }
        public string? invtype { get; set; }
        [ForeignKey] public System.Guid supplierid { get; set; }
        public System.DateTime paid_date { get; set; }
        public string? remark { get; set; }
        public virtual decimal paid_amount { get; set; }
        [ForeignKey] public System.Guid accid { get; set; }
        [ForeignKey] public string? currid { get; set; }
        public virtual decimal curr_rate { get; set; }
        [ForeignKey] public System.Guid branchid { get; set; }
        public string? url_attach { get; set; }
        public string? bank_info { get; set; }
        public System.Guid? oid { get; set; }

    }

    #endregion purchase_cash_paid

    #region purchase_request
    /// <summary>
    /// Purchase request header keyed by prid; its lines travel in detail and are stored as
    /// purchase_request_detail rows.
    /// </summary>
    public class purchase_request : common_field
    {
        public purchase_request()
        {
            // remark starts as an empty string and detail as an empty array, so neither is null on
            // a new request.
            remark = "";
            detail = new  purchase_request_detail[] { };
        }
        [PrimaryKey] public virtual System.Guid prid { get; set; }
        [ForeignKey] public System.Guid branchid { get; set; }
        public System.DateTime prdate { get; set; }
        public virtual string? refid { get; set; }
        public string? remark { get; set; }
        public string? requ_by { get; set; }
        public bool approved { get; set; }
        public System.DateTime? appr_date { get; set; }
        public string? appr_by { get; set; }
        [Ignore] public virtual purchase_request_detail[] detail { get; set; }
    }
    /// <summary>
    /// Request line flattened with its header's branch, date, reference and requester, for listing
    /// lines without the header object.
    /// </summary>
    public class purchase_request_item : purchase_request_detail
    {
        public System.Guid branchid { get; set; }
        public System.DateTime prdate { get; set; }
        public string? refid { get; set; }
        public string? requ_by { get; set; }

    }
    
    /// <summary>
    /// Request line keyed by prid plus detailno; itemid may be null, and item_name and item_code
    /// then carry the item as text.
    /// </summary>
    public class purchase_request_detail
    {
        public purchase_request_detail()
        {
            // Text fields start empty so unfilled lines serialize as "" rather than null.
            remark = "";
            item_name = "";
            item_code = "";
            qtyx = "";
        }

        [PrimaryKey][ParentKey] public System.Guid prid { get; set; }
        [PrimaryKey] public Int32 detailno { get; set; }
        [ForeignKey] public System.Guid? itemid { get; set; }
        public string? item_name { get; set; }
        public string? item_code { get; set; }
        public string? barcode { get; set; }
        public string? color { get; set; }
        public string? size { get; set; }
        /// <summary>
        /// qty is the numeric quantity and qtyx a separate text form kept beside it.
        /// </summary>
        public decimal qty { get; set; }
        public string? qtyx { get; set; }
        public string? remark { get; set; }
        public System.DateTime expecteddate { get; set; }
        public System.Guid prdid { get; set; } = Guid.Empty;

       
    }

    #endregion

    #region Purchase_Supplier

    /// <summary>
    /// Supplier keyed by supplierid and also unique by supplier_ref_id; bank accounts and branch
    /// links travel in the Ignore arrays and are stored as child rows.
    /// </summary>
    public class purchase_supplier : common_field
    {
        public purchase_supplier()
        {
            this.purchase_supplier_banks = new purchase_supplier_bank[] { };
            this.branches = new Guid[] { };

        }
        [PrimaryKey] public virtual System.Guid supplierid { get; set; }
        [NaturalKey] public string? supplier_ref_id { get; set; }
        public string? name { get; set; }
        public string? address { get; set; }
        public string? phone { get; set; }
        /// <summary>
        /// allow_login turns on the supplier's own login, which uses login_name and pwd.
        /// </summary>
        public bool allow_login { get; set; }
        public string? login_name { get; set; }
        public string? pwd { get; set; }
        public string? lang { get; set; }
        public string? suptype { get; set; }
        public string? city { get; set; }
        [Ignore] public virtual purchase_supplier_bank[] purchase_supplier_banks { get; set; }
        [Ignore] public virtual Guid[] branches { get; set; }

    }
    /// <summary>
    /// Supplier bank account keyed by supplierid plus detailno; the constructor makes each text
    /// field empty rather than null.
    /// </summary>
    public class purchase_supplier_bank
    {

        public purchase_supplier_bank()
        {
            bank = "";
            acc_name = "";
            acc_no = "";
            nrc = "";
        }

        [PrimaryKey][ParentKey] public System.Guid supplierid { get; set; }
        [PrimaryKey] public Int32 detailno { get; set; }
        public string? bank { get; set; }
        public string? acc_name { get; set; }
        public string? acc_no { get; set; }
        public string? nrc { get; set; }
    }
    /// <summary>
    /// Link row: one row per supplier and branch pair.
    /// </summary>
    public class purchase_supplier_branch
    {
        [PrimaryKey][ParentKey] public virtual Guid supplierid { get; set; }
        [PrimaryKey][ForeignKey] public virtual Guid branchid { get; set; }
    }
    #endregion Purchase_Supplier


    #region Purchase_Voucher

    /// <summary>
    /// Purchase invoice header keyed by voucherid, with line, payment, attachment and tag
    /// collections carried in Ignore arrays and stored separately.
    /// </summary>
    public class purchase_voucher : common_field
    {

        public purchase_voucher()
        {
            // imgurl and all four collections start empty, so a new voucher never holds null
            // there.
            imgurl = "";
            this.purchase_vouchers_details = new purchase_voucher_detail[] { };
            this.purchase_vouchers_cashreceives = new purchase_voucher_cashreceive[] { };
            this.purchase_attachments = new purchase_attachment[] { };
            this.tags = new Guid[] { };
        }
        [PrimaryKey] public virtual System.Guid voucherid { get; set; }
        public string? voucher_ref_id { get; set; }
        public System.DateTime invdate { get; set; }
        public string? invtype { get; set; }
        public string? discounttype { get; set; }
        [ForeignKey] public System.Guid? supplierid { get; set; }
        public virtual string? note { get; set; }
        public virtual decimal total_lineamount { get; set; }
        public virtual decimal discount_percent { get; set; }
        public virtual decimal discount_amount { get; set; }
        public virtual decimal tax_per { get; set; }
        public virtual decimal tax_amount { get; set; }
        public virtual decimal transport_fee { get; set; }
        public virtual decimal total_payment { get; set; }
        public virtual decimal total_balance { get; set; }
        public DateTime? duedate { get; set; }
        public int printed_count { get; set; }
        [ForeignKey] public string? currid { get; set; }
        public virtual decimal curr_rate { get; set; }
        public System.Guid warehouseid { get; set; }
        [ForeignKey] public System.Guid branchid { get; set; }
        [Ignore] public virtual purchase_voucher_detail[] purchase_vouchers_details { get; set; }
        [Ignore] public virtual purchase_voucher_cashreceive[] purchase_vouchers_cashreceives { get; set; }
        public bool isdelivered { get; set; }
        public string? imgurl { get; set; }
        /// <summary>
        /// Read-only gross total: lines - discount + tax + transport; with 1000, 50, 70 and 30 it
        /// is 1050.
        /// </summary>
        [Ignore][UpdateIgnore] public virtual decimal total_amount_c 
        { 
            get { return this.total_lineamount - this.discount_amount + this.tax_amount+this.transport_fee; } 
        }
        /// <summary>
        /// The gross total above minus total_payment and total_balance; with a gross of 1050, a
        /// payment of 800 and a balance of 200 it yields 50, the part neither paid nor left owing.
        /// </summary>
        [Ignore][UpdateIgnore] public virtual decimal total_discount_c 
        { 
            get { return this.total_lineamount - this.discount_amount + this.tax_amount + this.transport_fee- this.total_payment-this.total_balance; } 
        }

        public bool is_remainingstock { get; set; }
        //import expend
        public string? container { get; set; } //null able

        public string? vessel { get; set; }
        public string? voyage { get; set; }
        public string? blno { get; set; }
        public virtual string? paytype { get; set; }//null able
        public virtual DateTime? etd { get; set; }
        public virtual DateTime? eta { get; set; }
        public string? dno { get; set; }

        /// <summary>
        /// Import costing fields: drate is a rate, and dcd, dct, dat, dsf and dmf are charge
        /// amounts kept with the voucher.
        /// </summary>
        public decimal drate { get; set; }
        public virtual decimal dcd { get; set; }
        public virtual decimal dct { get; set; }
        public virtual decimal dat { get; set; }
        public virtual decimal dsf { get; set; }
        public virtual decimal dmf { get; set; }

        /// <summary>
        /// Optional link to the source purchase order; poqty on the lines records the ordered
        /// quantity.
        /// </summary>
        public Guid? poid { get; set; }

        public virtual string? url_sign { get; set; }
        [Ignore] public virtual purchase_attachment[] purchase_attachments { get; set; }
        [Ignore] public virtual Guid[] tags { get; set; }
    }

    /// <summary>
    /// Voucher line keyed by voucherid plus detailno, with expiry splits and product codes carried
    /// in Ignore arrays.
    /// </summary>
    public class purchase_voucher_detail
    {
        public purchase_voucher_detail()
        {
            // Both child arrays, remark and qtyx start non-null.
            this.purchase_vouchers_detail_expires = new purchase_voucher_detail_expire[] { };
            this.purchase_vouchers_detail_product_codess = new purchase_voucher_detail_product_code[] { };
            this.remark = "";
            this.qtyx = "";
        }
        [PrimaryKey][ParentKey] public virtual System.Guid voucherid { get; set; }
        [PrimaryKey] public virtual int detailno { get; set; }
        [ForeignKey] public System.Guid? itemid { get; set; }
        public string? item_name { get; set; }
        public string? item_code { get; set; }
        public virtual decimal price { get; set; }
        public virtual decimal qty { get; set; }
        public virtual decimal discount { get; set; }
        public virtual decimal tax { get; set; }
        public virtual decimal lineamount { get; set; }
        [ForeignKey] public System.Guid warehouseid { get; set; }
        [Ignore] public virtual purchase_voucher_detail_expire[] purchase_vouchers_detail_expires { get; set; }
        [Ignore] public virtual purchase_voucher_detail_product_code[] purchase_vouchers_detail_product_codess { get; set; }

        //item cost
        public virtual decimal transport_cost1 { get; set; }
        public virtual decimal transport_cost2 { get; set; }
        public virtual decimal duty_cost { get; set; }
        public virtual decimal other_cost { get; set; }
        /// <summary>
        /// mmk_costperqty holds a per-unit cost together with the cost breakdown fields around it.
        /// </summary>
        public virtual decimal mmk_costperqty { get; set; }
        public string? remark { get; set; }
        public virtual string? qtyx { get; set; }
        public decimal dis_plus { get; set; }
        public string? barcode { get; set; }
        public string? color { get; set; }
        public string? size { get; set; }
        public decimal poqty { get; set; }

        /// <summary>
        /// Optional link to a purchase_request_detail line through its prdid.
        /// </summary>
        public Guid? prdid { get; set; }

        public virtual decimal lc { get; set; }
        public virtual decimal tt { get; set; }
        public virtual decimal license { get; set; }
        public virtual decimal bank { get; set; }
        public virtual decimal clearing { get; set; }
        public virtual decimal labour { get; set; }
        public virtual decimal loading { get; set; }
        public virtual decimal commercial { get; set; }
        public virtual decimal income { get; set; }
        public virtual decimal discount_amount { get; set; }
        /// <summary>
        /// Sum of ten charges: license, bank, duty, clearing, labour, loading, transport_cost2,
        /// other, commercial and income; transport_cost1, lc and tt are not included. With each of
        /// the ten at 10, the result is 100.
        /// </summary>
        [Ignore] public virtual decimal totalcharges 
        {
            get {return (this.license + this.bank + this.duty_cost + this.clearing + this.labour + this.loading + this.transport_cost2 + this.other_cost + this.commercial + this.income); }
        }

    }

    //Purchase_Voucher_CashReceive

    public class purchase_voucher_cashreceive
    {

        /// <summary>
        /// One payment against a voucher, keyed by voucherid plus detailno; cash_paid_id, when set,
        /// ties it to a purchase_cash_paid header.
        /// </summary>
        [PrimaryKey][ParentKey] public virtual System.Guid voucherid { get; set; }
        [PrimaryKey] public virtual int detailno { get; set; }
        public System.DateTime date { get; set; }
        public virtual decimal discount { get; set; }
        public virtual decimal receive { get; set; }
        public virtual decimal change_given { get; set; }
        [ForeignKey] public System.Guid? cash_paid_id { get; set; }
        [ForeignKey] public System.Guid accid { get; set; }
        [ForeignKey] public string? currid { get; set; }
        public decimal curr_rate { get; set; }
        public string? bank_info { get; set; }
    }
    /// <summary>
    /// Splits a line's quantity by expiry date; the three-part key allows several expireline rows
    /// under the same voucher line.
    /// </summary>
    public class purchase_voucher_detail_expire
    {
        [PrimaryKey][ParentKey] public virtual System.Guid voucherid { get; set; }
        [PrimaryKey] public virtual int detailno { get; set; }
        [PrimaryKey] public virtual int expireline { get; set; }
        public decimal qty { get; set; }
        public DateTime? expire { get; set; }
    }
    /// <summary>
    /// The product code itself is part of the key, so one line cannot list the same code twice.
    /// </summary>
    public class purchase_voucher_detail_product_code
    {
        [PrimaryKey][ParentKey] public virtual System.Guid voucherid { get; set; }
        [PrimaryKey] public virtual int detailno { get; set; }
        [PrimaryKey] public virtual string product_code { get; set; }
    }

    #endregion End_Purchase_Voucher

    #region lastcost_get_currency
    /// <summary>
    /// Last purchase cost row: price with its currency and rate, for the given supplier.
    /// </summary>
    public class purchased_supplier_lastcost_currency
    {
        public string? currid { get; set; }
        public decimal curr_rate { get; set; }
        public decimal price { get; set; }
        public System.Guid? supplierid { get; set; }
    }
    #endregion

    #region purchase_attachment

    /// <summary>
    /// Voucher attachment keyed by voucherid plus detailno; atype, aid and avalue describe it and
    /// url_att locates the file, with the text fields starting empty.
    /// </summary>
    public class purchase_attachment
    {
        public purchase_attachment()
        {
            atype = "";
            avalue = "";
            url_att = "";
        }
        [PrimaryKey][ParentKey] public System.Guid voucherid { get; set; }
        [PrimaryKey] public Int32 detailno { get; set; }
        public string? atype { get; set; }
        public System.Guid aid { get; set; }
        public string? avalue { get; set; }
        public string? url_att { get; set; }

    }
    #endregion purchase_attachment

    #region Lastvoucher
    /// <summary>
    /// Flat row for a previous voucher of an item: voucher reference and date, currency, and the
    /// item's id, name, price and qty.
    /// </summary>
    public class last_voucher
    {
        public Guid voucherid { get; set; }
        public string? voucher_ref_id { get; set; }
        public DateTime invdate { get; set; }
        public string? currid { get; set; }
        public Guid? id { get; set; }
        public string? name { get; set; }
        public decimal price { get; set; }
        public decimal qty { get; set; }
    }
    #endregion Last voucher

    #region purchase_dashboard
    /// <summary>
    /// Supplier summary counts and amounts: open credit, credit purchases and returns, and purchase
    /// orders.
    /// </summary>
    public class supplier_dashboard
    {
        public decimal credit_amount { get; set; }
        public Int32 credit_purchase_count { get; set; }
        public decimal credit_purchase_amount { get; set; }
        public Int32 credit_purchase_return_count { get; set; }
        public decimal credit_purchase_return_amount { get; set; }
        public Int32 purchase_order_count { get; set; }
        public decimal purchase_order_qty { get; set; }
    }
    #endregion

    #region post_purchase_payment
    /// <summary>
    /// Posts one supplier payment together with how it is applied to individual vouchers.
    /// </summary>
    public class post_purchase_payment
    {
        public purchase_cash_paid payment { get; set; }
        public purchase_voucher_cashreceive[] voucher_payments { get; set; }

    }
    #endregion

    #region query_parameter
    /// <summary>
    /// Stock filter for one date with optional group, subgroup and brand; hidezero asks for rows
    /// with a zero quantity to be left out.
    /// </summary>
    public class QueryItemFilterDate
    {
        public DateTime date { get; set; }
        public Guid? groupid { get; set; }
        public Guid? subgroupid { get; set; }
        public string? brand { get; set; }
        public bool hidezero { get; set; } 
    }
    /// <summary>
    /// Date range for reports; these classes hold both bounds as given and do no checking of their
    /// order.
    /// </summary>
    public class Query2DateParameter
    {
        public DateTime startDate {  get; set; }
        public DateTime endDate { get; set; }
    }
    /// <summary>
    /// Date range plus a string id filter.
    /// </summary>
    public class Query2DateStringParameter
    {
        public DateTime startDate { get; set; }
        public DateTime endDate { get; set; }
        public string id { get; set; }
    }
    /// <summary>
    /// Date range plus an optional Guid id filter; null means no id was given.
    /// </summary>
    public class Query2DateGuidParameter
    {
        public DateTime startDate { get; set; }
        public DateTime endDate { get; set; }
        public Guid? id { get; set; }
    }
    /// <summary>
    /// Adds openingDate to the range, for reports that need an opening balance date as well as the
    /// start and end.
    /// </summary>
    public class Query3DateParameter
    {
        public DateTime openingDate { get; set; }
        public DateTime startDate { get; set; }
        public DateTime endDate { get; set; }
    }
    #endregion
}
