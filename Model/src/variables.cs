using System.Collections.Generic;

namespace Model
{
    /// <summary>
    /// A code and the name shown for it.
    /// </summary>
    public class IDAndNameString
    {
        public string id { get; set; }
        public string name { get; set; }
    }

    /// <summary>
    /// Fixed lists and defaults shared by the server, the desktop and the mobile app.
    /// </summary>
    public static class variables
    {
        public static string _default_date_format = "dd/MM/yyyy";
        public static string _default_datetime_format = "dd/MM/yyyy hh:mm tt";

        /// <summary>
        /// Longest side in pixels and JPEG quality of an uploaded document image.
        /// </summary>
        public static int _default_maximum_image_scale_forDocumentory = 1280;
        public static int _default_maximum_image_quality = 75;

        /// <summary>
        /// Days an order, and a temporary invoice, stay valid after their date.
        /// </summary>
        public static int order_validity_day = 3;
        public static int temp_validity_day = 3;

        /// <summary>
        /// Expense group types (expense_group.typeofgroup).
        /// </summary>
        public static IEnumerable<IDAndNameString> _default_expense_type = new IDAndNameString[]
        {
            new IDAndNameString { id = "EX", name = "Expense" },
            new IDAndNameString { id = "DR", name = "Drawing" },
            new IDAndNameString { id = "PD", name = "Previous Debt" },
            new IDAndNameString { id = "OI", name = "Other Income" },
        };

        /// <summary>
        /// Journal type written for an expense of each group type.
        /// </summary>
        public static IEnumerable<(string typeofgroup, string journaltype)> _default_expense_journal_type = new (string typeofgroup, string journaltype)[]
        {
            ("EX", "EX-CP"),
            ("DR", "DR-CW"),
            ("PD", "PD-CP"),
            ("OI", "OI-CR"),
        };

        public static IEnumerable<IDAndNameString> _default_account_type = new IDAndNameString[]
        {
            new IDAndNameString { id = AccessInterface.AccessInterface.ACC_TYPE_GENERAL, name = "General" },
        };

        /// <summary>
        /// Promotion types of an item line: percent, percent on top of the discount, amount, free quantity.
        /// </summary>
        public static IEnumerable<IDAndNameString> _default_item_promotion_type = new IDAndNameString[]
        {
            new IDAndNameString { id = "P", name = "%" },
            new IDAndNameString { id = "P+", name = "+%" },
            new IDAndNameString { id = "A", name = "Amount" },
            new IDAndNameString { id = "FQ", name = "Free Quantity" },
        };

        public static IEnumerable<IDAndNameString> _default_promotion_type = new IDAndNameString[]
        {
            new IDAndNameString { id = "P", name = "Percent" },
            new IDAndNameString { id = "A", name = "Amount" },
            new IDAndNameString { id = "FQ", name = "Free Quantity" },
        };

        /// <summary>
        /// How the stock balance shown in sales is counted (option SBOIS).
        /// </summary>
        public static IEnumerable<IDAndNameString> _stock_balance_option_in_sales = new IDAndNameString[]
        {
            new IDAndNameString { id = "A", name = "Balance of all warehouses" },
            new IDAndNameString { id = "B", name = "Balance of all warehouses - order" },
            new IDAndNameString { id = "C", name = "Balance of the default warehouse" },
            new IDAndNameString { id = "D", name = "Balance of all warehouses + receivable - payable" },
            new IDAndNameString { id = "E", name = "Balance of all warehouses - order + receivable - payable" },
        };

        /// <summary>
        /// File types a newfeed attachment may have; the id is the one-letter file_type.
        /// </summary>
        public static IEnumerable<IDAndNameString> _default_newfeed_attachment_filetype = new IDAndNameString[]
        {
            new IDAndNameString { id = "I", name = "Image" },
            new IDAndNameString { id = "V", name = "Video" },
            new IDAndNameString { id = "P", name = "PDF" },
        };

        /// <summary>
        /// Task statuses: A-D open, E-F done, G postponed, H cancelled.
        /// </summary>
        public static IEnumerable<IDAndNameString> _task_status = new IDAndNameString[]
        {
            new IDAndNameString { id = "A", name = "New" },
            new IDAndNameString { id = "B", name = "Assigned" },
            new IDAndNameString { id = "C", name = "In Progress" },
            new IDAndNameString { id = "D", name = "Waiting" },
            new IDAndNameString { id = "E", name = "Done" },
            new IDAndNameString { id = "F", name = "Closed" },
            new IDAndNameString { id = "G", name = "Postponed" },
            new IDAndNameString { id = "H", name = "Cancelled" },
        };

        /// <summary>
        /// Statuses after which a task no longer counts as incomplete.
        /// </summary>
        public static IEnumerable<string> _task_end_status = new string[] { "E", "F", "H" };

        public static IEnumerable<IDAndNameString> _default_sale_customer_activity = new IDAndNameString[]
        {
            new IDAndNameString { id = "visit", name = "Visit" },
            new IDAndNameString { id = "call", name = "Call" },
            new IDAndNameString { id = "message", name = "Message" },
            new IDAndNameString { id = "meeting", name = "Meeting" },
        };

        /// <summary>
        /// Media of a customer activity; "email", "phone" and "sms" send to the customer.
        /// </summary>
        public static IEnumerable<IDAndNameString> _default_sale_customer_activity_mediatype = new IDAndNameString[]
        {
            new IDAndNameString { id = "email", name = "Email" },
            new IDAndNameString { id = "phone", name = "Phone" },
            new IDAndNameString { id = "sms", name = "SMS" },
            new IDAndNameString { id = "person", name = "In Person" },
        };

        /// <summary>
        /// Stock adjustment types; the first is the default of a new adjustment.
        /// </summary>
        public static IEnumerable<string> _stock_adjustment_type = new string[] { "Adjustment", "Damage", "Lost", "Transfer" };
    }
}
