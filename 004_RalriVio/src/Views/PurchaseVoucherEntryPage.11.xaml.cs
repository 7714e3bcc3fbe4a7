using APIAccess;
using RalriVio.Common;
using RalriVio.Common.Helper;
using RalriVio.Popup;
using RalriVio.ViewModels;
using Model;
using Model.Data;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using RalriVio.Controls;
using static APIAccess.SqliteHelper;
using Xfinium.Pdf.Primitives;
using Xfinium.Pdf.Sharing;
using static Model.Common;
using Xfinium.Pdf.Render;
using Microsoft.AspNetCore.SignalR.Client;
using RalriVio.Common.Class;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty("VoucherId", "VoucherId")]
    [QueryProperty("SupplierId", "SupplierId")]
    [QueryProperty("From", "From")]
    [QueryProperty("VType", "VType")]
    [QueryProperty("ServerDataVoucherId", "ServerDataVoucherId")]

    public partial class PurchaseVoucherEntryPage : ContentPage
    {
        #region Properties
        /// <summary>
        /// Shell sets each of these from the query string of the same name, through the
        /// QueryProperty attributes on the class, so renaming a property or its attribute key
        /// breaks that navigation binding silently.
        /// </summary>
        public string VoucherId { get; set; }
        public string SupplierId { get; set; }
        public string VType { get; set; }
        public string From { get; set; }
        public string ServerDataVoucherId { get; set; }
        #endregion

    }
}
