/*
 * Builds the product-code section of the sale voucher entry page and the popups that feed it. The
 * section has a header, one row per item in ProductCodes and an add button. In each row the user
 * can type a code, scan one with the camera in a popup scanner, pick one from a popup list of
 * available codes, or delete the row. The available list starts as All_Item_Product_Codes, loaded
 * from the server by GetProductCodeData. UpdateItemProductCodes then removes codes already used
 * offline, on other details of the same item, or in this detail. Flags set at the start of an
 * action and cleared afterwards make a repeated tap return early.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using RalriVio.Controls;
using RalriVio.DataAccess;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace RalriVio.Views
{
    public partial class SaleVoucherEntryPage : ContentPage
    {
        #region Product Codes UI
        /// <summary>
        /// Besides returning the whole section, this assigns binableProCodeLayout so the page keeps
        /// a reference to the row container.
        /// </summary>
        StackLayout InitializeProCodeView()
        {
            #region Header
            var return_lbl = new Label() { Text = AppResources.ProductCodes };
            return_lbl.Style = (Style)Application.Current.Resources["TextStyle"];
            var by_lbl_seperator = new BoxView() { Color = Color.Black };
            by_lbl_seperator.Style = (Style)Application.Current.Resources["LinkLine"];
            var retunDetailHeader = new StackLayout()
            {
                Children = { return_lbl, by_lbl_seperator },
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Spacing = 10
            };
            #endregion
            #region Condition
            // The template is run once for each item in ProductCodes. The scanner and picker
            // commands capture that row's own eProCode, so a scanned or picked code lands in the
            // row that was tapped.
            var returnConditionTemplate = new DataTemplate(() =>
            {
                var eProCode = new Entry { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center };
                // Entry.Text binds two-way by default, so typed, scanned or picked text is written
                // back to the row's product_code.
                eProCode.SetBinding(Entry.TextProperty, nameof(Model.sale_voucher_detail_product_code.product_code));
                var eScanner = new IconView
                {
                    Foreground = Color.Black,
                    Source = "scanner.png",
                    WidthRequest = 40,
                    HeightRequest = 40,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };
                eScanner.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(async (param) =>
                    {
                        // Asks for camera permission only when it is not already granted. If the
                        // request is refused, the scanner is never opened.
                        if (!await Functions.CheckPermissionStatus<Permissions.Camera>())
                        {
                            if (!await Functions.RequestPermission<Permissions.Camera>())
                                return;
                        }
                        // InitializeProCodeScanner is async void, so the command does not wait for
                        // the scanner popup to be pushed.
                        InitializeProCodeScanner(eProCode);
                    }),
                });
                var eProCodeOption = new Image()
                {
                    WidthRequest = 40,
                    HeightRequest = 40,
                    Source = "edit_options.png",
                    VerticalOptions = LayoutOptions.StartAndExpand
                };
                eProCodeOption.Effects.Add(new TintImageEffect() { TintColor = Color.Black });
                eProCodeOption.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(async (param) =>
                    {
                        // The available list is rebuilt only when the selected detail has an item.
                        // Otherwise Item_Product_Codes keeps whatever it held before.
                        if (SelectedDetail.itemid.HasValue)
                            await UpdateItemProductCodes();
                        // A null or empty list shows a message and stops before any popup is
                        // built.
                        if (Item_Product_Codes == null || Item_Product_Codes.Count < 1)
                        {
                            await AlertDialog.ShowInformationDialog("No product code exists.");
                            return;
                        }
                        await OpenProductCodePopup(eProCode);
                    }),
                });
                var delButton = new MyButton()
                {
                    WidthRequest = 40,
                    HeightRequest = 40,
                    BackgroundColor = Color.Red,
                    ImageSource = ImageSource.FromFile("delete.png"),
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Command = new Command(OnProCodeDelButtonCommand),
                    Margin = Device.RuntimePlatform == "iOS" ? new Thickness(0, 0, 0, 5) : new Thickness(0)
                    
                };
                // Binding "." passes the row's sale_voucher_detail_product_code object to
                // OnProCodeDelButtonCommand, which uses it to find the row to remove.
                delButton.SetBinding(Button.CommandParameterProperty, ".");
                // The entry's star column takes all width left after the three fixed 40-unit icon
                // columns.
                var listViewConditionRow = new Grid
                {
                    ColumnSpacing= 10,
                    RowSpacing = 0,
                    Children = { { eProCode, 0, 0 },
                        { eScanner, 1, 0 },
                        { eProCodeOption, 2, 0 },
                        { delButton, 3, 0 }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength (40, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength (40, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength (40, GridUnitType.Absolute) },
                    }
                };
                var returnConditionStack = new StackLayout {
                    Children = { listViewConditionRow },
                    Padding = new Thickness(0, 15, 0, 0)
                };
                return returnConditionStack;
            });

            binableProCodeLayout = new StackLayout();
            BindableLayout.SetItemsSource(binableProCodeLayout, ProductCodes);
            BindableLayout.SetItemTemplate(binableProCodeLayout, returnConditionTemplate);
            var returnLayoutBtn = new MyButton()
            {
                Style = (Style)Application.Current.Resources["CustomButton"],
                Text = AppResources.AddProductCode,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions= LayoutOptions.CenterAndExpand,
                Margin= new Thickness(0, 10, 0, 0)
            };
            // The flag is set and cleared around a synchronous append of a fresh object from
            // GetNewObjProductCode.
            returnLayoutBtn.Clicked += (sd, er) =>
            {
                if (IsTappedAddBtn) return;
                IsTappedAddBtn = true;
                ProductCodes.Add(GetNewObjProductCode());
                IsTappedAddBtn = false;
            };
            #endregion
            var returnLayout = new StackLayout {
                Children = { retunDetailHeader, binableProCodeLayout, returnLayoutBtn },
                Padding = new Thickness(0, 10, 0, 0),
                Spacing = 0
            };

            return returnLayout;
        }
        async void InitializeProCodeScanner(Entry entry)
        {
            // Setting IsScanning to true makes the camera start decoding as soon as the popup
            // shows.
            var scanView = new ZXingScannerView
            {
                IsScanning = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            scanView.OnScanResult += (result) =>
            {
                // The handler switches to the main thread before it touches the entry and the
                // popup navigation.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Results queued after the first one see IsScanning already false and return.
                    // Only one code is written, and the popup is popped only once.
                    if (!scanView.IsScanning) return;
                    scanView.IsScanning = false;
                    entry.Text = result.Text;
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
                });
            };
            // The scanner view and the overlay go into the same grid so the overlay draws over
            // the camera.
            var scanOverlay = new ZXingDefaultOverlay();
            var scanPageGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { scanView, scanOverlay }
            };
            var scanPageCancelBtn = new MyButton() { Style = (Style)Application.Current.Resources["CancelButton"] };
            // Cancel pops the scanner and leaves the entry text unchanged.
            scanPageCancelBtn.Clicked += async (sd, er) =>
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
            };
            var scanFooter = new StackLayout
            {
                Children = { scanPageCancelBtn },
                Padding = new Thickness(10, 5, 10, 10),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };
            var scanPage = new Rg.Plugins.Popup.Pages.PopupPage()
            {
                Content = new StackLayout
                {
                    Children = { scanPageGrid, scanFooter },
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.White                    
                },
            };
            // Passing false pushes the popup without animation.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(scanPage, false);
        }
        /// <summary>
        /// IsTappedSerialCodeIcon stays set while the popup is open, so a second tap on the picker
        /// icon returns without building another popup.
        /// </summary>
        async Task OpenProductCodePopup(Entry entry)
        {
            if (IsTappedSerialCodeIcon)
            {
                return;
            }
            IsTappedSerialCodeIcon = true;
            var contentTemplate = new DataTemplate(() =>
            {
                var lbl = new Label();
                lbl.Style = (Style)Application.Current.Resources["TextStyle"];
                // Each item is a code string. The label shows it, and the tap binding below passes
                // the same string as the command parameter.
                lbl.SetBinding(Label.TextProperty, ".");
                var layout = new StackLayout()
                {
                    Padding = 5,
                    Spacing = 0,
                    Children = { lbl }
                };
                var tGes = new TapGestureRecognizer() {
                    Command = new Command(async(param) =>
                    {
                        await ProductCodeLayoutTappedCommand(param,entry);
                    }),
                };
                tGes.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                layout.GestureRecognizers.Add(tGes);
                return layout;
            });
            binableProCodePopupLayout = new StackLayout() { Padding = 10 };
            // The list shows Item_Product_Codes as the caller left it after
            // UpdateItemProductCodes.
            BindableLayout.SetItemsSource(binableProCodePopupLayout, Item_Product_Codes);
            BindableLayout.SetItemTemplate(binableProCodePopupLayout, contentTemplate);
            var popupScrollView = new ScrollView { Content = binableProCodePopupLayout, VerticalOptions = LayoutOptions.FillAndExpand };
            #region Footer
            var popupCancelBtn = new MyButton()
            {
                Style = (Style)Application.Current.Resources["CancelButton"],
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 10, 10)
            };
            popupCancelBtn.Clicked += async (sd, er) =>
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
            };
            #endregion
            var pageFrame = new Frame
            {
                Content = new StackLayout
                {
                    Children = { popupScrollView, popupCancelBtn },
                },
                BackgroundColor = Color.White,
                Margin = new Thickness(10),
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 400
            };
            var pageContent = new Rg.Plugins.Popup.Pages.PopupPage()
            {
                Content = pageFrame
            };
            // Cancel and a selection both pop this page, so clearing the flag here covers either
            // way of closing it.
            pageContent.Disappearing += (sd, er) =>
            {
                IsTappedSerialCodeIcon = false;
            };
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(pageContent, false);
        }
        async Task ProductCodeLayoutTappedCommand(object param,Entry entry)
        {
            // A parameter that is not a string shows a warning and leaves the popup open.
            var productCode = param as string;
            if (productCode == null)
            {
                await AlertDialog.ShowWarningDialog("Selected item can't be null.");
                return;
            }
            // Setting Text updates the row's product_code through the entry's binding, and then
            // the picker closes.
            entry.Text = productCode;
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
        }
        /// <summary>
        /// Finds the first row whose product_code equals the tapped row's code, matching by value
        /// rather than by object. For example, with rows "A", "B", "A", tapping the third row
        /// removes the row at index 0. Two new rows whose codes are still unset also match each
        /// other.
        /// </summary>
        void OnProCodeDelButtonCommand(object obj)
        {
            if (IsTappedProCodeRowDelete)
            {
                return;
            }
            IsTappedProCodeRowDelete = true;
            var deletedRow = obj as Model.sale_voucher_detail_product_code;
            // Clears the flag before the early return, so later delete taps still work.
            if(deletedRow == null) { IsTappedProCodeRowDelete = false; return; }
            var index = ProductCodes.FindIndex((d) => d.product_code == deletedRow.product_code);
            if (index >= 0)
                ProductCodes.RemoveAt(index);
            IsTappedProCodeRowDelete = false;
        }
        #endregion
        /// <summary>
        /// Without a server connection this returns silently and leaves All_Item_Product_Codes
        /// unchanged. A null API result stores null through the ?. operator. Any exception is shown
        /// as an error dialog instead of being thrown.
        /// </summary>
        private async Task GetProductCodeData(Guid itemid, Guid warehouseid)
        {
            try
            {
                if (!await Functions.IsConnectedWithServer()) return;
                All_Item_Product_Codes = (await APIAccess.report.Get_Product_Code_By_Item_Warehouse( itemid, warehouseid))?.ToList();
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }
        private async Task UpdateItemProductCodes()
        {
            // Collects every code already in use, then filters the server list against it.
            string[] existing_product_codes = new string[0];
            // Codes from product-code records held offline.
            var offlineCodes = await DataAccess.SaleVoucherDetailProductCode.GetOfflineProductCodeAsync();
            existing_product_codes = existing_product_codes.Add(offlineCodes.Select(d => d.product_code).ToArray());
            // Adds codes saved on other details of the same item. The detailno check leaves out
            // this detail's saved codes, because its current codes come from ProductCodes on the
            // next line.
            existing_product_codes = existing_product_codes.Add(VoucherObj.sale_vouchers_details.Where(d => d.itemid == SelectedDetail.itemid && d.detailno!=SelectedDetail.detailno).SelectMany(d => d.sale_vouchers_detail_product_codess.Select(pc => pc.product_code)).ToArray());
            existing_product_codes = existing_product_codes.Concat(ProductCodes.Select(c => c.product_code)).ToArray();
            // The list is cleared before the null check. With no server data the picker list ends
            // up empty, and the caller shows "No product code exists."
            Item_Product_Codes.Clear();
            if (All_Item_Product_Codes == null) return;
            // Keeps only unused codes. For example, with A, B and C from the server and B in use,
            // the list becomes A and C. When nothing is in use, the whole server list is copied.
            if(existing_product_codes.Length!=0) Item_Product_Codes.ReplaceRange(All_Item_Product_Codes.FindAll(d => !existing_product_codes.Contains(d)));
            else Item_Product_Codes.ReplaceRange(All_Item_Product_Codes);
        }

        private Model.sale_voucher_detail_expire GetNewObjExpireDate(DateTime dateTime, decimal qty)
        {
            var maxline = Expires.Count > 0 ? Expires.Max(p => p.expireline) + 1 : 1;
            return new Model.sale_voucher_detail_expire()
            {
                detailno = SelectedDetail?.detailno ?? 1,
                expire = dateTime,
                qty = qty,
                expireline = maxline
            };
        }
    }
}
