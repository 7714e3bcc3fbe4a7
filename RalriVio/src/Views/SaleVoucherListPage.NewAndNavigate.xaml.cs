/*
 * Lets the user choose which kind of sale document to create and sends that choice to the entry
 * page, and shows a read-only popup for a voucher tapped in the list. Plus_Clicked builds a
 * chooser popup whose tiles re-check permission, close the popup and call NavigateToSaleVoucher.
 * That method resolves a customer, possibly through a dialog and a saved filter, before Shell
 * routing to SaleVoucherEntryPage. Four tab handlers switch viewModel.SelectedType among "t", "s",
 * "r" and "o", refilter the list and recolor the tabs. The flags IsTappedPlus, IsTappedListRow and
 * IsTappedbtnSearch keep repeated taps from starting the same work twice.
 */
using Model;
using RalriVio.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.DataAccess;
using RalriVio.Services;
using RalriVio.Resources;
using Application = Xamarin.Forms.Application;
using Shell = Xamarin.Forms.Shell;
using Image = Xamarin.Forms.Image;

namespace RalriVio.Views
{
    public partial class SaleVoucherListPage : ContentPage
    {
        /// <summary>
        /// Builds the chooser in code: a title row with a close icon, a divider, and up to four
        /// tiles in a two-column grid. A tile is added only for voucher types the user may add.
        /// Each tile's tap highlights it, pops the chooser and calls NavigateToSaleVoucher with its
        /// type code.
        /// </summary>
        private async Task OpenAddNewDataPopup()
        {
            // Ignores the tap while an earlier call is still building or pushing the popup.
            if (IsTappedPlus) return;

            // Set before the first await so a quick second tap sees it. It is cleared only after
            // PushAsync returns at the end.
            IsTappedPlus = true;

            var line = new BoxView()
            {
                Style = (Application.Current.Resources["Line"] as Style),
            };

            var line1 = new BoxView()
            {
                Style = (Application.Current.Resources["Line"] as Style),
            };

            var close = new Image
            {
                Style = (Application.Current.Resources["ModalCloseImage"] as Style)
            };

            TapGestureRecognizer close_tap = new TapGestureRecognizer();
            // PopAsync removes the top popup, which is this chooser while it is shown, because the
            // background click is disabled below.
            close_tap.Tapped += async (sd, er) =>
            {                
                await PopupNavigation.Instance.PopAsync(true);
            };
            close.GestureRecognizers.Add(close_tap);

            //Title

            StackLayout titleStackLayout = new StackLayout()
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label()
                    {
                        Text = "New Invoice",
                        Style = (Application.Current.Resources["BoldTextStyle"]) as Style,
                        FontSize = 18
                    },
                    close
                }
            };

            //SaleVoucher Button

            var saleVoucherLogo = new Image()
            {
                Source = "sale_voucher.png",
                WidthRequest = 40,
                HeightRequest = 40
            };

            // Tail truncation keeps a long localized name on one line inside a half-width column.
            Label saleLabel = new Label
            {
                Text = AppResources.SaleVoucher,
                FontSize = 13,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Application.Current.Resources["TextStyle"]) as Style,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            // Two auto-height rows in one column put the 40x40 icon above its label.
            Grid saleVoucherData = new Grid()
            {
                Padding = 10,
                ColumnSpacing = 0,
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            // The arguments are column then row, so the icon is at column 0, row 0 and the label
            // is at column 0, row 1.
            saleVoucherData.Children.Add(saleVoucherLogo, 0, 0);
            saleVoucherData.Children.Add(saleLabel, 0, 1);

            // FillAndExpand stretches the tile across its star-width column in the selection grid.
            Frame saleVoucherFrame = new Frame()
            {
                Style = (Application.Current.Resources["DashFrame"]) as Style,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = saleVoucherData
            };

            TapGestureRecognizer saleVoucherTap = new TapGestureRecognizer();
            saleVoucherTap.Tapped += async (sd, er) =>
            {
                // Permission is checked again when the tile is tapped. If it is refused, a long
                // toast appears and the chooser stays open.
                if (!Functions.IsAccessPermission(SaleManager.GetVoucherPermissionIdByType("s"), PermissionStatus.Add))
                {
                    DependencyService.Get<RalriVio.Services.IToast>().LongAlert("You don't have permission to create sale invoice.");
                    return;
                }

                // The tile is recolored before the popup closes so the user sees which choice was
                // taken.
                saleVoucherFrame.BackgroundColor = (Color)Application.Current.Resources["FrameSelectedColor"];

                // The chooser is popped before navigating, so the entry page opens with no popup
                // left above it.
                await PopupNavigation.Instance.PopAsync(true);
                await NavigateToSaleVoucher("s");
            };
            saleVoucherFrame.GestureRecognizers.Add(saleVoucherTap);


            //PSale Button

            var pSaleVoucherLogo = new Image()
            {
                Source = "sale_voucher.png",
                WidthRequest = 40,
                HeightRequest = 40
            };

            Label pSaleLabel = new Label
            {
                Text = AppResources.ProformaSaleInvoice,
                FontSize = 13,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Application.Current.Resources["TextStyle"]) as Style,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            Grid pSaleVoucherData = new Grid()
            {
                Padding = 10,
                ColumnSpacing = 0,
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            pSaleVoucherData.Children.Add(pSaleVoucherLogo, 0, 0);
            pSaleVoucherData.Children.Add(pSaleLabel, 0, 1);

            // The proforma tile reuses the sale icon and is added together with the sale tile.
            Frame proformaSaleVoucherFrame = new Frame()
            {
                Style = (Application.Current.Resources["DashFrame"]) as Style,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = pSaleVoucherData
            };

            TapGestureRecognizer proformaSaleVoucherTap = new TapGestureRecognizer();
            proformaSaleVoucherTap.Tapped += async (sd, er) =>
            {
                // Proforma is guarded by the same "s" add permission as an ordinary sale invoice.
                if (!Functions.IsAccessPermission(SaleManager.GetVoucherPermissionIdByType("s"), PermissionStatus.Add))
                {
                    DependencyService.Get<RalriVio.Services.IToast>().LongAlert("You don't have permission to create proforma sale invoice.");
                    return;
                }

                proformaSaleVoucherFrame.BackgroundColor = (Color)Application.Current.Resources["FrameSelectedColor"];

                await PopupNavigation.Instance.PopAsync(true);
                // Uses type "s" with isproforma true, which adds From=proforma to the route query.
                await NavigateToSaleVoucher("s", true);
            };
            proformaSaleVoucherFrame.GestureRecognizers.Add(proformaSaleVoucherTap);


            //Order Button

            var orderVoucherLogo = new Image()
            {
                Source = "order_voucher.png",
                WidthRequest = 40,
                HeightRequest = 40
            };

            Label orderLabel = new Label
            {
                Text = AppResources.SalerOrder,
                FontSize = 13,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Application.Current.Resources["TextStyle"]) as Style,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            Grid orderVoucherData = new Grid()
            {
                Padding = 10,
                ColumnSpacing = 0,
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            orderVoucherData.Children.Add(orderVoucherLogo, 0, 0);
            orderVoucherData.Children.Add(orderLabel, 0, 1);

            Frame orderVoucherFrame = new Frame()
            {
                Style = (Application.Current.Resources["DashFrame"]) as Style,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = orderVoucherData
            };

            TapGestureRecognizer orderVoucherTap = new TapGestureRecognizer();
            orderVoucherTap.Tapped += async (sd, er) =>
            {
                // Type "o" has its own permission id, separate from sales.
                if (!Functions.IsAccessPermission(SaleManager.GetVoucherPermissionIdByType("o"), PermissionStatus.Add))//SO
                {
                    DependencyService.Get<RalriVio.Services.IToast>().LongAlert("You don't have permission to create sale order(SO).");
                    return;
                }

                orderVoucherFrame.BackgroundColor = (Color)Application.Current.Resources["FrameSelectedColor"];

                await PopupNavigation.Instance.PopAsync(true);

                await NavigateToSaleVoucher("o");
            };
            orderVoucherFrame.GestureRecognizers.Add(orderVoucherTap);

            //SaleReturn Button

            var saleReturnVoucherLogo = new Image()
            {
                Source = "return_voucher.png",
                WidthRequest = 40,
                HeightRequest = 40
            };

            Label saleReturnLabel = new Label
            {
                Text = AppResources.SaleReturnVoucher,
                FontSize = 13,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Application.Current.Resources["TextStyle"]) as Style,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            Grid saleReturnVoucherData = new Grid()
            {
                Padding = 10,
                ColumnSpacing = 0,
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            saleReturnVoucherData.Children.Add(saleReturnVoucherLogo, 0, 0);
            saleReturnVoucherData.Children.Add(saleReturnLabel, 0, 1);

            Frame saleReturnVoucherFrame = new Frame()
            {
                Style = (Application.Current.Resources["DashFrame"]) as Style,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = saleReturnVoucherData
            };

            TapGestureRecognizer saleReturnVoucherTap = new TapGestureRecognizer();
            saleReturnVoucherTap.Tapped += async (sd, er) =>
            {
                // Type "r" has its own permission id.
                if (!Functions.IsAccessPermission(SaleManager.GetVoucherPermissionIdByType("r"), PermissionStatus.Add))
                {
                    DependencyService.Get<RalriVio.Services.IToast>().LongAlert("You don't have permission to create sale return(SR).");
                    return;
                }
                saleReturnVoucherFrame.BackgroundColor = (Color)Application.Current.Resources["FrameSelectedColor"];

                await PopupNavigation.Instance.PopAsync(true);
                await NavigateToSaleVoucher("r");
            };
            saleReturnVoucherFrame.GestureRecognizers.Add(saleReturnVoucherTap);

            //Selection

            List<Frame> frameList = new List<Frame>();

            // Tiles are collected in a fixed order: sale, proforma, order, return. This order
            // decides where each tile lands in the grid.
            if (Functions.IsAccessPermission(SaleManager.GetVoucherPermissionIdByType("s"), PermissionStatus.Add))
            {
                frameList.Add(saleVoucherFrame);
                frameList.Add(proformaSaleVoucherFrame);
            }

            if (Functions.IsAccessPermission(SaleManager.GetVoucherPermissionIdByType("o"), PermissionStatus.Add))
            {
                frameList.Add(orderVoucherFrame);
            }

            if (Functions.IsAccessPermission(SaleManager.GetVoucherPermissionIdByType("r"), PermissionStatus.Add))
            {
                frameList.Add(saleReturnVoucherFrame);
            }


            // Two star columns of equal width and two auto rows hold up to four tiles.
            var voucherSelectionGrid = new Grid()
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto},
                    new RowDefinition { Height = GridLength.Auto}
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            // Tiles fill left to right and wrap after two. With every permission: sale (0,0),
            // proforma (1,0), order (0,1), return (1,1). With only "o" and "r": order (0,0),
            // return (1,0). With none, the grid stays empty and only the title shows.
            if (frameList.Count > 0)
            {
                int currentColumnCount = 0;
                int currentRowCount = 0;
                foreach (var frames in frameList)
                {
                    voucherSelectionGrid.Children.Add(frames, currentColumnCount, currentRowCount);
                    currentColumnCount = currentColumnCount + 1;
                    // Wraps to the next row after the second column.
                    if (currentColumnCount == 2)
                    {
                        currentColumnCount = 0;
                        currentRowCount = currentRowCount + 1;
                    }
                }
            }

            var newInvoiceStackLayout = new StackLayout()
            {
                Padding = 10,
                Children =
                {
                    voucherSelectionGrid
                }
            };

            // A white card 300 wide, centered, holding the title row, the divider and the tile
            // grid.
            var tabFrame = new Frame
            {
                Content = new StackLayout()
                {
                    Children =
                    {
                        titleStackLayout,
                        line,
                        newInvoiceStackLayout
                    }                    
                },
                BackgroundColor = Color.White,
                Padding = 0,
                CornerRadius = 5,
                WidthRequest = 300,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };

            // The background click is turned off, so the popup closes only through the close icon
            // or a permitted tile.
            var popup = new PopupPage()
            {
                Content = tabFrame,
                BindingContext = this,
                CloseWhenBackgroundIsClicked = false
            };

            // Pushed without animation. Clearing the flag after the await keeps repeat taps
            // blocked until the popup is on screen.
            await PopupNavigation.Instance.PushAsync(popup, false);
            IsTappedPlus = false;
            return;
        }


        /// <summary>
        /// Routes to SaleVoucherEntryPage with VType and CustomerId in the query. A selected
        /// customer whose id is Guid.Empty first has to be replaced with one picked in a dialog.
        /// </summary>
        private async Task NavigateToSaleVoucher(String vtype, bool isproforma = false)
        {
            // Awaited before the customer is checked, so it always finishes before any navigation
            // decision.
            await Functions.CheckPleaseSync();

            // With no customer selected, an information dialog is shown and no navigation happens.
            if (viewModel.SelectedCus == null)
            {
                await AlertDialog.ShowInformationDialog(AppResources.NoCustomerSelected);
                return;
            }

            // Appended last. For example, a proforma for customer X gives
            // "SaleVoucherEntryPage?VType=s&CustomerId=X&From=proforma".
            var from = isproforma ? "&From=proforma" : "";

            // An empty id is not used for routing. The user must pick an actual customer, and that
            // pick is stored in the saved filter.
            if (viewModel.SelectedCus.customerid == Guid.Empty)
            {
                var customer = await CustomerChooseDialog.ChooseCustomerData(false);
                // If the dialog returns null, the method ends with nothing saved and no
                // navigation.
                if (customer != null)
                {
                    // A stored filter is reused and only its customer id is replaced, so its saved
                    // dates stay. Otherwise a new filter is created for today to today.
                    Models.FilterField filterField = await DataAccess.FilterField.GetAsync();
                    if (filterField != null)
                    {
                        filterField.customerid = customer.customerid;
                    }
                    else
                    {
                        filterField = new Models.FilterField()
                        {
                            customerid = customer.customerid,
                            sdate = DateTime.Today,
                            edate = DateTime.Today
                        };
                    }
                    // Saved before navigating so the local database holds the chosen customer.
                    await Functions.SetFilterFieldsToLocalDb(filterField);
                    // Routes with the customer chosen in the dialog, not the empty-id selection.
                    await Shell.Current.GoToAsync($"{nameof(SaleVoucherEntryPage)}?VType={vtype}&CustomerId={customer?.customerid}" + from);
                }
            }
            else
            {
                // The selected customer already has a real id, so it goes straight into the query.
                await Shell.Current.GoToAsync($"{nameof(SaleVoucherEntryPage)}?VType={vtype}&CustomerId={viewModel.SelectedCus?.customerid}" + from);
            }
        }

        /// <summary>
        /// Opens a detail popup for the tapped row. Empty selections and items that are not
        /// VoucherView are ignored.
        /// </summary>
        private async void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            var selection = args.CurrentSelection;
            if (selection == null || selection.Count < 1) return;

            var voucher = args.CurrentSelection.First() as VoucherView;
            if (voucher == null)
            {
                return;
            }

            // Skips the row while another row tap or the search button is being handled. The flag
            // is set only after the item checks pass, and GotoVoucher clears it.
            if (IsTappedListRow || IsTappedbtnSearch) return;
            IsTappedListRow = true;

            // Awaited so that GotoVoucher's selection reset and flag clear run after its popup is
            // pushed.
            await GotoVoucher(voucher);
            return;
        }

        /// <summary>
        /// Loads the voucher with its children by voucherid, converts its detail lines, and shows
        /// them in a read-only SaleVoucherDetailView inside a popup.
        /// </summary>
        private async Task GotoVoucher(VoucherView voucher)
        {
            // If no stored voucher has this id, the method returns before any popup is built.
            var vouobj = await DataAccess.SaleVoucher.GetWithChildAsync(voucher.voucherid);
            if (vouobj == null) return;

            //Navigate to Detail Page
            SaleVoucherSync salevoucher = vouobj;

            // The detail lines are converted with SaleManager, and the result replaces
            // sale_vouchers_details on salevoucher.
            var sritems = await SaleManager.ConvertModelToMobileVoucherDetail(vouobj.sale_vouchers_details, true);
            salevoucher.sale_vouchers_details = sritems;

            // IsEditable false and IsPopup true show the view read-only inside a popup. The same
            // voucher object is also passed as OrderQtyConfirm_Voucher.
            var vuc = new SaleVoucherDetailView(vouobj)
            {
                IsEditable = false,
                IsPopup = true,
                OrderQtyConfirm_Voucher = vouobj
            };
            // The card fills the popup in both directions, so the detail view gets the whole area
            // inside the 20-unit padding.
            var tabFrame = new Frame
            {
                Content = new StackLayout()
                {
                    Children =
                    {
                        vuc
                    },
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                },
                BackgroundColor = Color.White,
                Padding = 0,
                CornerRadius = 5,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // The background click does not close this popup either.
            var popup = new PopupPage()
            {
                Content = tabFrame,
                Padding = new Thickness(20),
                CloseWhenBackgroundIsClicked = false
            };

            popup.Appearing += async (sd, er) => {
                await Task.Delay(100);
            };

            popup.Disappearing += (sd, er) => { };

            await PopupNavigation.Instance.PushAsync(popup, false);

            // Clearing the selection lets a later tap on the same row raise SelectionChanged
            // again. This runs once the popup has been pushed.
            collectionView.SelectedItem = null;
            IsTappedListRow = false;
        }

        /// <summary>
        /// Each of the four tab handlers sets the type code, awaits the refilter, then marks
        /// exactly one tab as selected. Here "t" selects the temp sale tab.
        /// </summary>
        private async void TempSale_Tapped(object sender, EventArgs e)
        {
            viewModel.SelectedType = "t";
            await viewModel.FilterData();
            UpdateVoucherTypeFrame(fTempSale, lblTempSale, true);
            UpdateVoucherTypeFrame(fSale, lblSale, false);
            UpdateVoucherTypeFrame(fSaleReturn, lblSaleReturn, false);
            UpdateVoucherTypeFrame(fOrder, lblOrder, false);
        }

        /// <summary>
        /// Type "s" selects the sale tab.
        /// </summary>
        private async void Sale_Tapped(object sender, EventArgs e)
        {
            viewModel.SelectedType = "s";
            await viewModel.FilterData();
            UpdateVoucherTypeFrame(fTempSale, lblTempSale, false);
            UpdateVoucherTypeFrame(fSale, lblSale, true);
            UpdateVoucherTypeFrame(fSaleReturn, lblSaleReturn, false);
            UpdateVoucherTypeFrame(fOrder, lblOrder, false);
        }

        /// <summary>
        /// Type "r" selects the sale return tab.
        /// </summary>
        private async void SaleReturn_Tapped(object sender, EventArgs e)
        {
            viewModel.SelectedType = "r";
            await viewModel.FilterData();
            UpdateVoucherTypeFrame(fTempSale, lblTempSale, false);
            UpdateVoucherTypeFrame(fSale, lblSale, false);
            UpdateVoucherTypeFrame(fSaleReturn, lblSaleReturn, true);
            UpdateVoucherTypeFrame(fOrder, lblOrder, false);
        }

        /// <summary>
        /// Type "o" selects the order tab.
        /// </summary>
        private async void Order_Tapped(object sender, EventArgs e)
        {
            viewModel.SelectedType = "o";
            await viewModel.FilterData();
            UpdateVoucherTypeFrame(fTempSale, lblTempSale, false);
            UpdateVoucherTypeFrame(fSale, lblSale, false);
            UpdateVoucherTypeFrame(fSaleReturn, lblSaleReturn, false);
            UpdateVoucherTypeFrame(fOrder, lblOrder, true);
        }

        /// <summary>
        /// The selected tab uses the "Primary" resource color with white text. The others are light
        /// gray with black text.
        /// </summary>
        private void UpdateVoucherTypeFrame(Frame frame, Label label, bool isSelected)
        {
            if (isSelected)
            {
                frame.BackgroundColor = (Color)Application.Current.Resources["Primary"];
                label.TextColor = Color.White;
            }
            else
            {
                frame.BackgroundColor = Color.LightGray;
                label.TextColor = Color.Black;
            }
        }

        /// <summary>
        /// Plain forwarder from the plus button. The IsTappedPlus guard lives inside
        /// OpenAddNewDataPopup.
        /// </summary>
        private async void Plus_Clicked(object sender, EventArgs e)
        {
            await OpenAddNewDataPopup();
        }

        /// <summary>
        /// Reloads only when the list is empty or the refresh flag is set. The flag is reset right
        /// after the command is started, so the next appearance does not reload again unless
        /// something sets it.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (viewModel.DataList.Count < 1 || ShouldRefresh.IsShouldRefreshDataInSaleVoucherList)
            {
                // Execute is called and not awaited, so the page finishes appearing while the load
                // runs.
                viewModel.LoadItemsCommand.Execute(null);
                ShouldRefresh.IsShouldRefreshDataInSaleVoucherList = false;
            }
        }

        /// <summary>
        /// Sets the layout by device type each time the page is sized.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (Variables.isPhone)
            {
                // On a phone the cold column gets zero width and the mobile labels are shown
                // instead of the tablet ones.
                cold.Width = 0;
                viewModel.IsVisibleTabletLabel = false;
                viewModel.IsVisibleMobileLabel = true;
            }
            else
            {
                // On a tablet the cold column takes one star share and the tablet labels are
                // shown.
                cold.Width = new GridLength(1, GridUnitType.Star);
                viewModel.IsVisibleTabletLabel = true;
                viewModel.IsVisibleMobileLabel = false;
            }
        }
    }
}
