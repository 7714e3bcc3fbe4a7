/*
 * Shows a supplier dashboard whose BindingContext is a SupplierDashboardViewModel, and builds a
 * popup of tiles for creating purchase documents for the selected supplier. Shell passes a
 * SupplierId query value. Its setter resolves the supplier, copies it into the stored filter,
 * saves the filter and then runs the view model's load command. OpenAddNewDataPopup adds only the
 * tiles the user may use. Each tile checks its rules, closes the popup, requires a selected
 * supplier and navigates with a route query. Two flags, IsTappedPlus and IsNavigating, stop
 * repeated taps from opening a second popup or starting a second navigation.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;
using RalriVio.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [QueryProperty(nameof(SupplierId), "SupplierId")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SupplierDashboardPage : ContentPage
    {
        /// <summary>
        /// Serves as both the BindingContext and the holder of the selected supplier that the
        /// SupplierId setter and every tile handler read.
        /// </summary>
        private readonly SupplierDashboardViewModel viewModel;
        private string supplierId;
        /// <summary>
        /// Together with the two date fields below, set only in the constructor from the view
        /// model's starting values through Functions.CloneObj.
        /// </summary>
        private Currency tempSelectedCurrency;
        private DateTime tempSelectedlsDate;
        private DateTime tempSelectedleDate;
        private bool IsTappedbtnSearch;
        /// <summary>
        /// Blocks a second popup while one is being built; it is cleared only after the popup has
        /// been pushed.
        /// </summary>
        private bool IsTappedPlus;

        /// <summary>
        /// Shared by all five tile handlers so that only one navigation runs at a time. Each
        /// handler sets it before closing the popup and clears it after navigating, or on an early
        /// exit for a missing supplier or no connection.
        /// </summary>
        private bool IsNavigating = false;
        private bool isInitialized = false;

        public string SupplierId
        {
            get => supplierId;
            set
            {
                // An empty string passes even when unchanged, so navigating again with an empty
                // SupplierId reloads. A null value differs from any stored non-null id, so it also
                // passes and is stored as string.Empty.
                if (supplierId != value || value == "")
                {
                    // Shell query values arrive URL-escaped, so they are unescaped before
                    // Guid.Parse. Null becomes empty so the blank check below treats it as "no
                    // supplier".
                    supplierId = value != null ? Uri.UnescapeDataString(value) : string.Empty;

                    // Queued and not awaited: the setter returns and raises OnPropertyChanged
                    // before the supplier is resolved or items are loaded.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // A non-blank id must unescape to a valid GUID string, or Guid.Parse
                        // throws inside this queued callback. A blank id falls back to the first
                        // supplier in DataSupplierList, or to null when that list is empty.
                        if (!string.IsNullOrWhiteSpace(supplierId))
                            viewModel.SelectedSupplier = await ObjectDataManager.GetPurchaseSupplier(Guid.Parse(supplierId));
                        else if (viewModel.DataSupplierList.Count > 0)
                            viewModel.SelectedSupplier = viewModel.DataSupplierList[0];
                        else
                            viewModel.SelectedSupplier = null;

                        // Reuses the stored filter if there is one; otherwise it starts a new one
                        // whose start and end dates are both today.
                        var _filter = await DataAccess.FilterField.GetAsync();

                        if (_filter == null)
                        {
                            _filter = new Models.FilterField
                            {
                                sdate = DateTime.Today,
                                edate = DateTime.Today
                            };
                        }

                        // With no supplier resolved, any supplier values already in the stored
                        // filter are kept unchanged.
                        if (viewModel.SelectedSupplier != null)
                        {
                            _filter.supplierid = viewModel.SelectedSupplier.supplierid;
                            _filter.supplier = viewModel.SelectedSupplier;
                        }

                        // Awaited, so saving the filter finishes before LoadItemsCommand runs.
                        await Functions.SetFilterFieldsToLocalDb(_filter);
                        viewModel.LoadItemsCommand.Execute(null);
                        return;
                    });

                    // BindableObject fills in the caller's name, so this raises the change for
                    // SupplierId.
                    OnPropertyChanged();
                }
            }
        }

        public SupplierDashboardPage()
        {
            InitializeComponent();

            // Created here, before Shell applies any query value, so the SupplierId setter can
            // always use viewModel.
            BindingContext = viewModel = new SupplierDashboardViewModel();

            tempSelectedlsDate = Globals.Functions.CloneObj(viewModel.SelectedlsDate);
            tempSelectedleDate = Globals.Functions.CloneObj(viewModel.SelectedleDate);
            tempSelectedCurrency = Globals.Functions.CloneObj(viewModel.SelectedCurrency);
        }

        /// <summary>
        /// Builds one tile: a 40x40 icon above a tail-truncated label, inside a padded grid within
        /// a frame styled by DashFrame. The caller adds the tap handler.
        /// </summary>
        private Frame CreateNewFrame(string img_source, string title)
        {
            var img_icon = new Image()
            {
                Source = img_source,
                WidthRequest = 40,
                HeightRequest = 40
            };

            var lbl_text = new Label()
            {
                Text = title,
                FontSize = 13,
                Style = (Style)Application.Current.Resources["TextStyle"],
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalTextAlignment = TextAlignment.Center,
            };

            var grid_content = new Grid()
            {
                Padding = new Thickness(10),
                ColumnSpacing = 0,
                RowSpacing = 0,
            };
            // Two Auto rows and one implicit column: the icon goes in row 0 and the label in row
            // 1.
            grid_content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid_content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            grid_content.Children.Add(img_icon, 0, 0);
            grid_content.Children.Add(lbl_text, 0, 1);

            return new Frame()
            {
                Style = (Style)Application.Current.Resources["DashFrame"],
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = grid_content
            };
        }

        async Task OpenAddNewDataPopup()
        {
            // The flag is set at once, so a second tap during the awaited push returns here.
            if (IsTappedPlus) return;
            IsTappedPlus = true;

            var separatorLine = new BoxView() { Style = (Style)App.Current.Resources["Line"] };
            var separatorLine2 = new BoxView() { Style = (Style)App.Current.Resources["Line"] };

            var lbl_Title = new Label()
            {
                Text = "New Data",
                Style = (Style)Application.Current.Resources["BoldTextStyle"],
                FontSize = 18,
            };

            var img_close = new Image()
            {
                Style = (Style)Application.Current.Resources["ModalCloseImage"],
            };

            {
                // The close icon pops the popup and leaves the flags unchanged.
                var tapGesture = new TapGestureRecognizer();
                tapGesture.Tapped += async (sd, er) =>
                {
                    await PopupNavigation.Instance.PopAsync();
                };
                img_close.GestureRecognizers.Add(tapGesture);
            }

            var stack_header = new StackLayout
            {
                Padding = new Thickness(10),
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    lbl_Title,
                    img_close,
                }
            };

            // Purchase invoice tile, voucher type "p".
            var saleVoucherFrame = CreateNewFrame("purchase_voucher.png", AppResources.PurchaseVoucher);
            {
                var tapGesture = new TapGestureRecognizer();

                tapGesture.Tapped += async (sd, er) =>
                {
                    // Permission is checked again on each tap, although the tile is only added to
                    // the grid when this same check passes.
                    if (!Functions.IsAccessPermission(PurchaseManager.GetPermissionIdByType("p"), PermissionStatus.Add))
                    {
                        DependencyService.Get<IToast>().LongAlert("You don't have permission to create purchase invoice.");
                        return;
                    }
                    // Runs before the IsNavigating guard, so a quick double tap runs the sync
                    // check twice but navigates only once.
                    await Functions.CheckPleaseSync();
                    if (IsNavigating) return;
                    IsNavigating = true;

                    // Marks the tapped tile before the popup is dismissed.
                    saleVoucherFrame.BackgroundColor = (Color)Application.Current.Resources["FrameSelectedColor"];
                    // This tile closes the popup without animation, while the other four animate.
                    await PopupNavigation.Instance.PopAsync(false);

                    // Checked after the popup is closed, so the information dialog appears over
                    // the dashboard.
                    if (viewModel.SelectedSupplier == null)
                    {
                        await AlertDialog.ShowInformationDialog(AppResources.NoSupplierSelected);
                        IsNavigating = false;
                        return;
                    }

                    // The route comes from the voucher type, and the query passes the type and the
                    // supplier id for the target page to read.
                    await Shell.Current.GoToAsync($"{PurchaseManager.GetVoucherRouteNameByType("p", false)}?VType=p&SupplierId={viewModel.SelectedSupplier?.supplierid}");

                    IsNavigating = false;
                };

                saleVoucherFrame.GestureRecognizers.Add(tapGesture);
            }

            var orderVoucherFrame = CreateNewFrame("purchase_order.png", AppResources.PurchaseOrder);
            {
                var tapGesture = new TapGestureRecognizer();

                tapGesture.Tapped += async (sd, er) =>
                {
                    // Purchase order tile, type "o". Its steps are the same as the invoice tile's,
                    // except that the popup closes with animation.
                    if (!Functions.IsAccessPermission(PurchaseManager.GetPermissionIdByType("o"), PermissionStatus.Add))
                    {
                        DependencyService.Get<IToast>().LongAlert("You don't have permission to create purchase order(PO).");
                        return;
                    }
                    await Functions.CheckPleaseSync();

                    if (IsNavigating) return;
                    IsNavigating = true;

                    orderVoucherFrame.BackgroundColor = (Color)Application.Current.Resources["FrameSelectedColor"];
                    await PopupNavigation.Instance.PopAsync(true);

                    if (viewModel.SelectedSupplier == null)
                    {
                        await AlertDialog.ShowInformationDialog(AppResources.NoSupplierSelected);
                        IsNavigating = false;
                        return;
                    }
                    // For example, a supplier with id X leads to the order route with
                    // "?VType=o&SupplierId=X".
                    await Shell.Current.GoToAsync($"{PurchaseManager.GetVoucherRouteNameByType("o", false)}?VType=o&SupplierId={viewModel.SelectedSupplier?.supplierid}");

                    IsNavigating = false;
                };

                orderVoucherFrame.GestureRecognizers.Add(tapGesture);
            }

            var saleReturnVoucherFrame = CreateNewFrame("purchase_return.png", AppResources.PurchaseReturnVoucher);
            {
                var tapGesture = new TapGestureRecognizer();

                tapGesture.Tapped += async (sd, er) =>
                {
                    // Purchase return tile, type "r", with the same permission, sync, guard and
                    // supplier steps.
                    if (!Functions.IsAccessPermission(PurchaseManager.GetPermissionIdByType("r"), PermissionStatus.Add))
                    {
                        DependencyService.Get<IToast>().LongAlert("You don't have permission to create purchase return(PR).");
                        return;
                    }
                    await Functions.CheckPleaseSync();

                    if (IsNavigating) return;
                    IsNavigating = true;

                    saleReturnVoucherFrame.BackgroundColor = (Color)Application.Current.Resources["FrameSelectedColor"];
                    await PopupNavigation.Instance.PopAsync(true);

                    if (viewModel.SelectedSupplier == null)
                    {
                        await AlertDialog.ShowInformationDialog(AppResources.NoSupplierSelected);
                        IsNavigating = false;
                        return;
                    }

                    await Shell.Current.GoToAsync($"{PurchaseManager.GetVoucherRouteNameByType("r", false)}?VType=r&SupplierId={viewModel.SelectedSupplier?.supplierid}");

                    IsNavigating = false;
                };
                saleReturnVoucherFrame.GestureRecognizers.Add(tapGesture);
            }

            var creditVoucherFrame = CreateNewFrame("cash_payment.png", AppResources.CashPayment);
            {
                var tapGesture = new TapGestureRecognizer();

                tapGesture.Tapped += async (sd, er) =>
                {
                    // The cash payment tile does no permission or sync check on tap. It is shown
                    // only when CashPaymentToolStripMenuItem allows Add.
                    if (IsNavigating) return;
                    IsNavigating = true;

                    creditVoucherFrame.BackgroundColor = (Color)Application.Current.Resources["FrameSelectedColor"];
                    await PopupNavigation.Instance.PopAsync(true);

                    if (viewModel.SelectedSupplier == null)
                    {
                        await AlertDialog.ShowInformationDialog(AppResources.NoSupplierSelected);
                        IsNavigating = false;
                        return;
                    }
                    // The payment page gets Type "p" when the server check passes and "o" when it
                    // fails.
                    string cashType = await Functions.IsConnectedWithServer() ? "p" : "o";
                    await Shell.Current.GoToAsync($"PurchasePaymentEntryPage?SupplierId={viewModel.SelectedSupplier?.supplierid}&Type={cashType}");
                    IsNavigating = false;
                };
                creditVoucherFrame.GestureRecognizers.Add(tapGesture);
            }

            var otherTransactionFrame = CreateNewFrame("transaction.png", AppResources.OtherTransaction);
            {
                var tapGesture = new TapGestureRecognizer();

                tapGesture.Tapped += async (sd, er) =>
                {
                    // This tile shares the cash payment permission and always passes Type "t".
                    if (IsNavigating) return;
                    IsNavigating = true;

                    otherTransactionFrame.BackgroundColor = (Color)Application.Current.Resources["FrameSelectedColor"];
                    await PopupNavigation.Instance.PopAsync(true);

                    if (viewModel.SelectedSupplier == null)
                    {
                        await AlertDialog.ShowInformationDialog(AppResources.NoSupplierSelected);
                        IsNavigating = false;
                        return;
                    }

                    // When the connection check returns false, the handler clears the flag and
                    // stays on the dashboard.
                    if (!await Functions.IsConnectedWithServerAndShowAlert())
                    {
                        IsNavigating = false;
                        return;
                    }
                    await Shell.Current.GoToAsync($"PurchasePaymentEntryPage?SupplierId={viewModel.SelectedSupplier?.supplierid}&Type=t");
                    IsNavigating = false;
                };
                otherTransactionFrame.GestureRecognizers.Add(tapGesture);
            }

            // Order of adds sets tile order: invoice, order, return, cash payment, other transaction.
            var permitFrames = new List<Frame>();

            if (Functions.IsAccessPermission(PurchaseManager.GetPermissionIdByType("p"), PermissionStatus.Add))
                permitFrames.Add(saleVoucherFrame);
            if(Functions.IsAccessPermission(PurchaseManager.GetPermissionIdByType("o"), PermissionStatus.Add))
                permitFrames.Add(orderVoucherFrame);
            if(Functions.IsAccessPermission(PurchaseManager.GetPermissionIdByType("r"), PermissionStatus.Add))
                permitFrames.Add(saleReturnVoucherFrame);
            if (Functions.IsAccessPermission("CashPaymentToolStripMenuItem", PermissionStatus.Add))
                permitFrames.AddRange(new[] { creditVoucherFrame, otherTransactionFrame });

            // Two equal columns, three Auto rows; at most five tiles are added, filling three rows.
            var gridLayout = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
            };
            gridLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            gridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // Fills the cells left to right, two per row. Five tiles land at (0,0), (1,0), (0,1),
            // (1,1), (0,2). With an empty list the grid stays empty, but the popup still opens
            // with only its header.
            if (permitFrames.Count > 0)
            {
                int col = 0, row = 0;
                foreach (var item in permitFrames)
                {
                    gridLayout.Children.Add(item, col, row);
                    col++;
                    if (col == 2)
                    {
                        col = 0;
                        row++;
                    }
                }
            }

            var scroll_View = new ScrollView()
            {
                Margin = new Thickness(0, 5, 0, 0),
                Content = new StackLayout()
                {
                    Padding = 10,
                    Children =
                    {
                        gridLayout,
                    }
                }
            };

            // A fixed 300-wide white card, centred on screen, holding the header, the separator
            // and the scrolling tile grid.
            var inner_Content = new Frame
            {
                Padding = 0,
                CornerRadius = 5,
                BackgroundColor = Color.White,
                WidthRequest = 300,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Content = new StackLayout
                {
                    Children =
                    {
                        stack_header,
                        separatorLine,
                        scroll_View,
                    }
                }
            };

            // Tapping the background does not close the popup; only the close icon or a tile does.
            var modal_Content = new PopupPage
            {
                Content = inner_Content,
                BindingContext = this,
                CloseWhenBackgroundIsClicked = false,
            };
            // Pushed without animation; IsTappedPlus is cleared only after the push has been
            // awaited.
            await PopupNavigation.Instance.PushAsync(modal_Content, false);
            IsTappedPlus = false;
        }
    }
}
