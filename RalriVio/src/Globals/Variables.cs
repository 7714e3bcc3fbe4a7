/*
 * Holds process-wide static state shared by the rest of the app: the SQLite connection that every
 * DataAccess class uses, status flags, the current user, business and branch, folder and file
 * names, and format strings. Several URLs and the blob connection string are read from environment
 * variables once, when the class is first touched, and fall back to built-in values when unset.
 * Nested enums give fonts, item types, languages, paper sizes, print command sets and licence
 * types, most with Description attributes that carry display text.
 */
using RalriVio.Models;
using LicenseModel;
using Model;
using SQLite;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using ZXing;

namespace RalriVio.Globals
{
    public class Variables
    {
        #region Const

        /// <summary>
        /// A const, so code compiled against it embeds 30 rather than reading it at run time.
        /// </summary>
        public const int HttpTimeOutMinutes = 30;

        #endregion

        #region Static

        /// <summary>
        /// Nullable so that null, the starting value, can be told apart from a known false.
        /// </summary>
        public static bool? IsInternetAvailable = null;
        public static bool? IsConnectedWithServer = null;
        public static bool isPhone = false;
        public static bool IsRequestedUpdate = false;
        public static bool IsShouldRefreshWebUrl = false;
        public static bool IsNotificationReceived = false;
        public static bool IsStartedForegroundService = false;
        public static bool IsCloudStorageUse = false;
        public static bool IsLogoutFromBroadcastWorking = false;
        /// <summary>
        /// No initializer, so it starts false like any static bool.
        /// </summary>
        public static bool IsConflictVoucher;
        public static bool IsConflictPurchaseVoucher = false;
        /// <summary>
        /// Not created here; every DataAccess method dereferences it, so it must be assigned before
        /// the first database call.
        /// </summary>
        public static SQLiteAsyncConnection SQLiteConn;
        /// <summary>
        /// Both semaphores start with one free slot and a maximum of one, so each lets only one
        /// holder in at a time until that holder calls Release.
        /// </summary>
        public static SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);
        public static SemaphoreSlim insert_semaphore = new SemaphoreSlim(1, 1);
        public static int Current_CurrDecPlace = 0;
        public static int DiscountPercentDecPlace = 2;
        /// <summary>
        /// Read once when the type initializes; a later change to the environment variable is not
        /// seen.
        /// </summary>
        public static string MessagingURL = Environment.GetEnvironmentVariable("RALRIVIO_MESSAGING_URL") ?? "https://messaging.example";
        public static appVersion CurrentAppVersion;
        public static string AppName = "VALNOTEC Enterprise";

        public static string LocalSignFolderName = "Signs";
        public static string LocalVoucherFolderName = "Vouchers";
        public static string LocalLogoFolderName = "Logos";
        public static string LocalItemImageUrlFolderName = "Item Images";

        public static string ExternalBusFileName = "businesses";
        public static string ExternalCurrBusFileName = "currentbusiness";

        public static string HashCheck = "Hash-Check";
        public static string Authorization = "Authorization";
        public static string RefreshTokenKey = "Refresh-Token";

        /// <summary>
        /// Wraps the default format in a composite item such as {0:...} for string.Format with one
        /// argument; built once when the type initializes.
        /// </summary>
        public static string DateTimeFormat = "{0:" + variables._default_datetime_format + "}";
        public static string DateFormat = "{0:" + variables._default_date_format + "}";
        /// <summary>
        /// Composite format of quantities: the program option's quantity format.
        /// </summary>
        public static string NumberFormat => Options.options.QtDecFormat;

        public enum Font
        {
            [Description("Zawgyi-One")]
            ZawgyiOne, [Description("Pyidaungsu")]
            Pyidaungsu
        }
        public static string LockIcon = "🔒";
        public static string RightMarkIcon = "✅";

        public static string StockRemainingIcon = "🚛";
        public static string AlreadyDeliveredIcon = "📦";
        public static string TempVoucherIcon = "Ⓣ";

        public static RalriVio.Models.UserSync CurrentUser;
        public static RalriVio.Models.UserInfo CurrentUserInfo;
        public static RalriVio.Models.Branch Branch;
        public static RalriVio.Models.ChatResponseResult CurrentChatResponseResult;
        public static System.Threading.Tasks.Task PleaseSyncTask;



        public static string AppId;
        public static string DefaultCurrencyId;

        /// <summary>
        /// An outer sequence of point sequences; null until something assigns it.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<System.Collections.Generic.IEnumerable<Xamarin.Forms.Point>> signPoints;
        public static RalriVio.Models.BusinessInfo CurrentBusiness;


        /// <summary>
        /// Starts as an empty list rather than null, so it can be enumerated before any business is
        /// loaded.
        /// </summary>
        public static List<BusinessInfo> CurrentBusinessInfoList = new List<BusinessInfo>();

        public static string BaseSecret = "<base-secret>";
        public static string BlobQueryString = "?r=1";
        public static string BusLicBlobStorageURL = Environment.GetEnvironmentVariable("RALRIVIO_BUSLIC_BLOB_URL") ?? "https://b.example/valnotec/0/f/c/d/";

        public static bool IsCheckingAppVersion = false;

        public static string LicFilePath;
        public static string DeviceId;
        public const string DeviceType = "VALNOTEC Enterprise Mobile";
        /// <summary>
        /// Unlike the other URLs it is readonly, so it cannot be reassigned after the type
        /// initializes.
        /// </summary>
        public static readonly string LicURL = Environment.GetEnvironmentVariable("RALRIVIO_LICENSE_URL") ?? "https://license.example";
        /// <summary>
        /// Holds the port with its leading colon.
        /// </summary>
        public static string UrlPort = ":7300";

        public static LicenseModel.Device DeviceInfo;
        public static LicType LicenseType;

        public static RalriVio.Models.Route DefaultRoute;
        public static PrinterSettings PrinterSettings;
        public static string CounterId;
        public static string All = "- All -";
        public static double PrintImageHeight;
        public static Lang Language;

        public static bool IsTappedPage = false;
        public static bool IsTappedLicensePage = false;

        public static bool IsShowCopyInPrint;

        public static string[] PromotionGroup1 = new string[] { "P", "P+", "A" };
        public static string[] PromotionGroup2 = new string[] { "FQ" };

        /// <summary>
        /// Underlying values follow declaration order, Stock 0 through WeightScale 3, so inserting
        /// a member in the middle shifts the numbers of all members after it.
        /// </summary>
        public enum ItemType
        {
            [Description("Stock")]
            Stock, [Description("Service")]
            Service, [Description("Assembly")]
            Assembly, [Description("Weight Scale")]
            WeightScale
        }

        public static byte[] CutCommand = new byte[] { 0x1D, 0x56, 0x42, 0 };

        public static int SaleCustomerItemDiscountMaxRows = 100000;
        public static Guid SaleCustomerItemDiscountCacheKey = Guid.Empty;


        public static int Port = 9100;
        /// <summary>
        /// Defaults to Pyidaungsu, the second Font member.
        /// </summary>
        public static Variables.Font SystemFont = Variables.Font.Pyidaungsu;
        public enum Lang
        {
            [Description("Myanmar Unicode")]
            MyanmarUnicode, [Description("English")]
            English
        }
        /// <summary>
        /// Values follow declaration order, so mm100 is 0, mm80 is 1 and mm58 is 2; the Description
        /// holds the label shown for each.
        /// </summary>
        public enum BluetoothPaperSize
        {
            [Description("100 mm")]
            mm100, [Description("80 mm")]
            mm80, [Description("58 mm")]
            mm58
        }
        #region Azure Blob Storage
        /// <summary>
        /// Read from the environment when the type initializes, falling back to a built-in string
        /// in the key=value; form that Azure Storage uses.
        /// </summary>
        public static string BlobConnectionString = Environment.GetEnvironmentVariable("RALRIVIO_BLOB_CONNECTION_STRING") ?? "DefaultEndpointsProtocol=https;AccountName=<account-name>;AccountKey=<account-key>;EndpointSuffix=core.windows.net";
        public static string BlobContainerName = "valnotec";
        #endregion

        #endregion

        #region VALNOTEC Cloud On-Premise

        /// <summary>
        /// Const strings can serve as switch case labels and are compared as plain text.
        /// </summary>
        public class EBSHM
        {
            public const string OnPremise = "On-Premise";
            public const string Cloud = "Cloud";
        }

        #endregion
        #region License
        /// <summary>
        /// Because Time and Full share values with Trial and License, comparisons treat each pair
        /// as equal, and ToString on such a value may return either name.
        /// </summary>
        public enum LicType
        {
            Trial, License,
            // the names the shell uses: a time-limited (trial) or a full licence
            Time = Trial, Full = License
        }
        #endregion
        #region PrintCommand
        /// <summary>
        /// Selects between two command sets, and the Description holds each one's display name.
        /// </summary>
        public enum PrintCommand
        {
            [Description("ESC/POS")]
            POS, [Description("ESC/POS Sunmi")]
            Sunmi
        }
        #endregion

    }
}
