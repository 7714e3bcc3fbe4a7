/*
 * Scans a QR or barcode and turns it into a delivery navigation, choosing the route by ScanType:
 * "A" and "B" read a sale voucher id, and "C" reads a sale delivery order id. OnAppearing rebuilds
 * the camera view every time the page is shown. Each decoded result goes through
 * ZXingScannerView_OnScanResult, which checks the record against the server. If every check
 * passes, it stops scanning and moves to an entry or detail page through Shell. ChangeCurrentState
 * shows or hides the loading dialog, reports errors and sets the busy flag that stops overlapping
 * scans.
 */
#pragma warning disable CS8632, CA2211
using Model;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Net.Mobile.Forms;

using AppResources = RalriVio.Resources.AppResources;
using AlertDialog = RalriVio.Controls.AlertDialog;
using Functions = RalriVio.Globals.Functions;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(ScanType), nameof(ScanType))]
    public partial class ScanVoucherToDeliverPage : ContentPage
    {
        /// <summary>
        /// True while one scan result is being processed, so later scan events are dropped until
        /// ChangeCurrentState(false) or the null/offline early exit clears it.
        /// </summary>
        bool isHandlingOnResult = false;

        public Action handleOnScanResult;
        ZXingScannerView ScannerView;

        private string scanType;
        /// <summary>
        /// Set by Shell from the ScanType query parameter; it decides both the page title and which
        /// lookup a scan triggers.
        /// </summary>
        public string ScanType
        {
            get => scanType;
            set
            {
                scanType = value;
                OnPropertyChanged(nameof(ScanType));
            }
        }

        public ScanVoucherToDeliverPage()
        {
            InitializeComponent();

            // Binding to the page itself lets the XAML bind directly to ScanType.
            BindingContext = this;
        }

        protected override void OnAppearing()
        {
            // A fresh scanner is built on every appearance with IsScanning true, so scanning
            // starts again after returning from a page this scan navigated to, where IsScanning
            // was turned off.
            InitializeScannerView();

            if (!string.IsNullOrWhiteSpace(ScanType))
            {
                if (ScanType == "A")
                {
                    Title = AppResources.SalesStockIssue;
                }
                else if (ScanType == "B")
                {
                    Title = AppResources.DeliverToGate;
                }
                else if (ScanType == "C")
                {
                    Title = AppResources.ProformaSalesStockIssue;
                }
            }

            base.OnAppearing();
        }

        private void InitializeScannerView()
        {
            ScannerView = new ZXingScannerView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsScanning = true
            };
            ScannerView.OnScanResult -= ZXingScannerView_OnScanResult;
            ScannerView.OnScanResult += ZXingScannerView_OnScanResult;

            ZXingDefaultOverlay overlay = new();

            Grid mainLayout = new()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            mainLayout.Children.Add(ScannerView);
            mainLayout.Children.Add(overlay);

            // Clearing first replaces the previous scanner grid instead of stacking a second
            // camera view on top of it.
            slMainLayout.Children.Clear();
            slMainLayout.Children.Add(mainLayout);
        }

        private async void ZXingScannerView_OnScanResult(Result result)
        {
            if (isHandlingOnResult) { return; }
            isHandlingOnResult = true;
            // Null results are ignored, and so are scans taken while the server cannot be reached.
            // Both of these clear the busy flag again.
            if (result is null || result.Text is null || !await Functions.IsConnectedWithServerAndShowAlert()) { isHandlingOnResult = false; return; }

            try
            {
                // The busy flag is set before the connectivity check is awaited, so a second result
                // that arrives during that await is dropped by the guard.
                await ChangeCurrentState(isWorking: true);

                // Percent-encoded text is decoded first, so the path and GUID parsing below sees
                // plain characters.
                string content = System.Web.HttpUtility.UrlDecode(result.Text);

                if (ScanType == "A" || ScanType == "B")
                {
                    // Keeps only the text before any '?' and then the last path segment without
                    // its extension; for example "docs/<guid>.html?k=v" becomes "<guid>".
                    string voucherIdString = Path.GetFileNameWithoutExtension(content.Split('?').FirstOrDefault());
                    if (!Guid.TryParse(voucherIdString, out Guid voucherId)) /* not uuid */
                    {
                        await ChangeCurrentState(isWorking: false, errMsg: "Sale invoice is invalid.");
                        return;
                    }

                    sale_voucher_info info = await APIAccess.sale_voucher.GetVoucherInfoAsync(voucherId);
                    if (info is null)
                    {
                        await ChangeCurrentState(isWorking: false, errMsg: "No invoice found.");
                        return;
                    }

                    // The voucher is rejected in this order: proforma (remaining stock), sale
                    // return "r", sale order "o", then any voucher with a bad-debt date; only the
                    // first failing check is reported.
                    if (info.is_remainingstock)
                    {
                        await ChangeCurrentState(isWorking: false, errMsg: "Could not deliver proforma sale invoice.");
                        return;
                    }

                    if (info.invtype == "r")
                    {
                        await ChangeCurrentState(isWorking: false, errMsg: "Could not deliver sale return(SR).");
                        return;
                    }
                    else if (info.invtype == "o")
                    {
                        await ChangeCurrentState(isWorking: false, errMsg: "Could not deliver sale order(SO).");
                        return;
                    }

                    if (info.baddebt_date.HasValue)
                    {
                        await ChangeCurrentState(isWorking: false, errMsg: "Could not deliver bad debt invoice.");
                        return;
                    }

                    // Scanning stops before navigation, so the camera does not raise more results
                    // while the next page opens.
                    ScannerView.IsScanning = false;
                    // Navigation and dialogs are queued onto the UI thread; the outer try has
                    // already finished by the time this runs, so the lambda needs its own catch.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            await ChangeCurrentState(isWorking: false);

                            // Maps ScanType to the From query value the entry page receives: "A"
                            // gives deliver and "B" gives delivertogate.
                            string from = "";
                            if (ScanType == "A")
                            {
                                from = "deliver";
                            }
                            else if (ScanType == "B")
                            {
                                from = "delivertogate";
                            }

                            await Shell.Current.GoToAsync($"SaleVoucherEntryPage?From={from}&ServerDataVoucherId={voucherId}");
                        }
                        catch (Exception ex)
                        {
                            await ChangeCurrentState(isWorking: false, errMsg: ex.Message);
                        }
                    });
                }
                else if (ScanType == "C")
                {
                    // For "C" the whole decoded text must be a GUID; no path or query stripping is
                    // done.
                    if (!Guid.TryParse(content, out Guid salesDeliveryOrderId))
                    {
                        await ChangeCurrentState(isWorking: false, errMsg: "Sale delivery order is invalid.");
                        return;
                    }

                    warehouse_transfer info = await APIAccess.warehouse_transfer.Get(salesDeliveryOrderId);
                    if (info is null)
                    {
                        await ChangeCurrentState(isWorking: false, errMsg: "No sale delivery order found.");
                        return;
                    }

                    // A scheck_r of 1 marks the order as already delivered, so the scan is
                    // refused.
                    if (info.scheck_r == 1)
                    {
                        await ChangeCurrentState(isWorking: false, errMsg: "Already delivered.");
                        return;
                    }

                    ScannerView.IsScanning = false;
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            await ChangeCurrentState(isWorking: false);

                            // The detail page is opened with the stocktransferid from the server
                            // record, not with the scanned id.
                            await Shell.Current.GoToAsync($"WarehouseTransferDetailPage?StockTransferId={info.stocktransferid}&Type=sdo&IsFromScan=true");
                        }
                        catch (Exception ex)
                        {
                            await ChangeCurrentState(isWorking: false, errMsg: ex.Message);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // Any failure in parsing or the API calls closes the loading dialog and clears the
                // busy flag, so the next scan is accepted.
                await ChangeCurrentState(isWorking: false, errMsg: ex.Message);
                _ = await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Every call with isWorking false also re-enables scan handling; the return value is
        /// simply isWorking, and callers ignore it.
        /// </summary>
        private async Task<bool> ChangeCurrentState(bool isWorking, string errMsg = null)
        {
            if (isWorking)
            {
                await AlertDialog.ShowLoading(AppResources.Loading);
            }
            else
            {
                await AlertDialog.HideLoading();
            }
            if (errMsg != null)
            {
                // The error dialog is awaited before the flag changes, so scans stay blocked until
                // the user closes it.
                _ = await AlertDialog.ShowErrorDialog(errMsg);
            }
            isHandlingOnResult = isWorking;
            return isHandlingOnResult;
        }
    }
}
