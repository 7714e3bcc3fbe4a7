/*
 * Builds and drives the purchase voucher list page's own popups and navigation. Tapping the plus
 * button calls OpenAddNewDataPopup, which shows one tile per voucher type the user may add. A tile
 * tap closes the popup and hands its type code to NavigateToSaleVoucher, which makes sure a real
 * supplier is chosen before opening the entry page through Shell. Tapping a list row loads that
 * voucher with its details and shows it read-only in a popup. The IsTappedPlus, IsTappedListRow
 * and IsTappedbtnSearch flags keep repeated taps from stacking popups, and ShouldRefresh tells
 * OnAppearing when to reload the list.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Services;
using RalriVio.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using RalriVio.DataAccess;
using Model;
using System.Linq;
using RalriVio.Models;

namespace RalriVio.Views
{
    public partial class PurchaseVoucherListPage : ContentPage
    {
        /// <summary>
        /// Builds the "new voucher" chooser in code and pushes it as a popup. IsTappedPlus is set
        /// before any await and cleared only after PushAsync returns, so a second tap during that
        /// time returns at once instead of opening a second popup.
        /// </summary>
        private async Task OpenAddNewDataPopup()
        {
            if (IsTappedPlus)
            {
                return;
            }
            IsTappedPlus = true;

            BoxView line1 = new BoxView
            {
                Style = (Style)Application.Current.Resources["Line"]
            };

            BoxView line2 = new BoxView
            {
                Style = (Style)Application.Current.Resources["Line"]
            };

            Image imgClose = new Image
            {
                Style = (Style)Application.Current.Resources["ModalCloseImage"]
            };
            // The close image is the way out of this popup, because CloseWhenBackgroundIsClicked
            // is false further down and a tap outside the frame does nothing.
            TapGestureRecognizer tgrClose = new TapGestureRecognizer();
            tgrClose.Tapped += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync();
            };
            imgClose.GestureRecognizers.Add(tgrClose);

            StackLayout stlHeader = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label
                    {
                        Style =  (Style)Application.Current.Resources["BoldTextStyle"],
                        Text = RalriVio.Resources.AppResources.NewVoucher,
                         FontSize =  18
                     },
                     imgClose
                }
            };


            // Each of the three tiles is built the same way: a 40x40 icon over a truncated caption
            // in a two-row grid, wrapped in a DashFrame-styled frame that takes the tap.
            Image fwdImgPurchaseVoucher = new Image
            {
                Source = "purchase_voucher.png",
                WidthRequest = 40,
                HeightRequest = 40,
            };

            Label fwdLblPurchaseVoucher = new Label
            {
                Text = RalriVio.Resources.AppResources.PurchaseVoucher,
                FontSize = 13,
                Style = (Style)Application.Current.Resources["TextStyle"],
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };

            Grid gridPurchaseVoucher = new Grid
            {
                Padding = 10,
                ColumnSpacing = 0,
                RowSpacing = 0,
                RowDefinitions =
                        {
                            new RowDefinition { Height=GridLength.Auto },
                            new RowDefinition { Height=GridLength.Auto }
                        },
                Children =
                        {
                            { fwdImgPurchaseVoucher,0,0 },
                            { fwdLblPurchaseVoucher, 0,1 }

                          }
            };
            Frame purchaseVoucherFrame = new Frame
            {
                Style = (Style)Application.Current.Resources["DashFrame"],
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = gridPurchaseVoucher
            };

            TapGestureRecognizer tgrPurchaseVoucher = new TapGestureRecognizer();
            // The permission is checked again at tap time, not only when the tile list is built.
            // The frame is highlighted, then the popup is popped before navigating, so the entry
            // page is not opened underneath the popup.
            tgrPurchaseVoucher.Tapped += async (sd, er) =>
            {
                if (!Functions.IsAccessPermission(PurchaseManager.GetPermissionIdByType("p"), PermissionStatus.Add))
                {
                    DependencyService.Get<IToast>().LongAlert("You don't have permission to create purchase invoice.");
                    return;
                }
                purchaseVoucherFrame.BackgroundColor = (Color)Application.Current.Resources["FrameSelectedColor"];
                await PopupNavigation.Instance.PopAsync();
                // "p" is the type code this handler sends to both the permission lookup and the
                // entry page query. The same code selects this type in Sale_Tapped.
                await NavigateToSaleVoucher("p");
            };
            purchaseVoucherFrame.GestureRecognizers.Add(tgrPurchaseVoucher);

            Image fwdImgPurchaseOrder = new Image
            {
                Source = "purchase_order.png",
                WidthRequest = 40,
                HeightRequest = 40,
            };
            Label fwdLblPurchaseOrder = new Label
            {
                Text = RalriVio.Resources.AppResources.PurchaseOrder,
                FontSize = 13,
                Style = (Style)Application.Current.Resources["TextStyle"],
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };


            Grid gridPurchaseOrderVoucher = new Grid
            {
                Padding = 10,
                ColumnSpacing = 0,
                RowSpacing = 0,
                RowDefinitions =
                        {
                            new RowDefinition { Height=GridLength.Auto },
                            new RowDefinition { Height=GridLength.Auto }
                        },
                Children =
                        {
                            { fwdImgPurchaseOrder,0,0 },
                            { fwdLblPurchaseOrder,0,1}
                          }
            };
            Frame purchaseOrderVoucherFrame = new Frame
            {
                Style = (Style)Application.Current.Resources["DashFrame"],
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = gridPurchaseOrderVoucher
            };

            TapGestureRecognizer tgrPurchaseOrderVoucher = new TapGestureRecognizer();
            // Same flow as the purchase voucher tile, but with type code "o" for the order tile.
            tgrPurchaseOrderVoucher.Tapped += async (sd, er) =>
            {
                if (!Functions.IsAccessPermission(PurchaseManager.GetPermissionIdByType("o"), PermissionStatus.Add))
                {
                    DependencyService.Get<IToast>().LongAlert("You don't have permission to create purchase order(SO).");
                    return;
                }
                purchaseOrderVoucherFrame.BackgroundColor = (Color)Application.Current.Resources["FrameSelectedColor"];
                await PopupNavigation.Instance.PopAsync();
                await NavigateToSaleVoucher("o");
            };
            purchaseOrderVoucherFrame.GestureRecognizers.Add(tgrPurchaseOrderVoucher);

            Image fwdImgPurchaseReturn = new Image
            {
                Source = "purchase_return.png",
                WidthRequest = 40,
                HeightRequest = 40,
            };
            Label fwdLblPurchaseReturn = new Label
            {
                Text = RalriVio.Resources.AppResources.PurchaseReturnVoucher,
                FontSize = 13,
                Style = (Style)Application.Current.Resources["TextStyle"],
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };


            Grid gridPurchaseReturnVoucher = new Grid
            {
                Padding = 10,
                ColumnSpacing = 0,
                RowSpacing = 0,
                RowDefinitions =
                        {
                            new RowDefinition { Height=GridLength.Auto },
                            new RowDefinition { Height=GridLength.Auto }
                        },
                Children =
                        {
                            { fwdImgPurchaseReturn,0,0 },
                            { fwdLblPurchaseReturn,0,1 }
                          }
            };
            Frame purchaseReturnVoucherFrame = new Frame
            {
                Style = (Style)Application.Current.Resources["DashFrame"],
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = gridPurchaseReturnVoucher
            };

            TapGestureRecognizer tgrPurchaseReturnVoucher = new TapGestureRecognizer();
            // Same flow again, with type code "r" for the return tile.
            tgrPurchaseReturnVoucher.Tapped += async (sd, er) =>
            {
                if (!Functions.IsAccessPermission(PurchaseManager.GetPermissionIdByType("r"), PermissionStatus.Add))
                {
                    DependencyService.Get<IToast>().LongAlert("You don't have permission to create sale return(SR).");
                    return;
                }
                purchaseReturnVoucherFrame.BackgroundColor = (Color)Application.Current.Resources["FrameSelectedColor"];
                await PopupNavigation.Instance.PopAsync();
                await NavigateToSaleVoucher("r");
            };
            purchaseReturnVoucherFrame.GestureRecognizers.Add(tgrPurchaseReturnVoucher);

            // Only the tiles whose type grants PermissionStatus.Add are shown. Their order here
            // (p, o, r) is the order they fill the grid.
            List<Frame> list = new List<Frame>();
            if (Functions.IsAccessPermission(PurchaseManager.GetPermissionIdByType("p"), PermissionStatus.Add))
            {
                list.Add(purchaseVoucherFrame);
            }
            if (Functions.IsAccessPermission(PurchaseManager.GetPermissionIdByType("o"), PermissionStatus.Add))
            {
                list.Add(purchaseOrderVoucherFrame);
            }
            if (Functions.IsAccessPermission(PurchaseManager.GetPermissionIdByType("r"), PermissionStatus.Add))
            {
                list.Add(purchaseReturnVoucherFrame);
            }

            // A two-column grid with equal star widths. At most three tiles exist, so the two Auto
            // rows declared here are enough.
            Grid gridForAll = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto } },
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star }}
            };

            // Tiles fill left to right and wrap after the second column. With all three permitted,
            // the placements are (col 0,row 0), (col 1,row 0) and (col 0,row 1). With one
            // permitted, it sits alone at (0,0). If none are permitted, the grid stays empty and
            // the popup shows only the header and divider.
            if (list.Count > 0)
            {
                int column = 0;
                int row = 0;

                foreach (Frame frame in list)
                {
                    gridForAll.Children.Add(frame, column, row);
                    column++;
                    if (column == 2)
                    {
                        column = 0; row++;
                    }
                }
            }

            StackLayout stlforGridForAll = new StackLayout
            {
                Padding = 10,
                Children = { gridForAll }
            };

            // The outer card is a fixed 300-wide white frame, centred on the popup page, holding
            // the header, a divider and the tile grid.
            Frame frm = new Frame();
            frm.Content = new StackLayout
            {
                Children = {
                    stlHeader,
                    line1,
                    stlforGridForAll
                }
            };

            frm.BackgroundColor = Color.White;
            frm.VerticalOptions = LayoutOptions.Center;
            frm.HorizontalOptions = LayoutOptions.Center;
            frm.WidthRequest = 300;
            frm.Padding = 0;
            frm.CornerRadius = 5;

            // The page itself is the BindingContext of the popup. A background tap is ignored, so
            // the popup closes only through the close image or a tile.
            Rg.Plugins.Popup.Pages.PopupPage popup = new Rg.Plugins.Popup.Pages.PopupPage
            {
                Content = frm,
                BindingContext = this,
                CloseWhenBackgroundIsClicked = false
            };

            // The second argument turns off the push animation.
            await PopupNavigation.Instance.PushAsync(popup, false);
            IsTappedPlus = false;
        }

        /// <summary>
        /// Opens PurchaseVoucherEntryPage for the given type code, passing the type code and a
        /// supplier id in the route query.
        /// </summary>
        private async Task NavigateToSaleVoucher(string vtype)
        {
            // With no supplier object at all, the user is told and nothing is opened.
            if (viewModel.SelectedSupplier == null)
            {
                await AlertDialog.ShowInformationDialog(RalriVio.Resources.AppResources.NoSupplierSelected);
                return;
            }
            // An empty-Guid supplier means no specific supplier is set. The user must pick one in
            // SupplierChooseDialog first. If the dialog returns null, the method ends without
            // navigating.
            if (viewModel.SelectedSupplier.supplierid == Guid.Empty)
            {
                Models.PurchaseSupplier supplier = await SupplierChooseDialog.ChooseSupplierData(false, false);
                if (supplier != null)
                {
                    // The stored filter is updated so the chosen supplier is remembered. An
                    // existing filter keeps its dates and only gets the new supplierid. With no
                    // stored filter, a new one is made with today as both start and end date.
                    Models.FilterField filterfield = await DataAccess.FilterField.GetAsync();
                    if (filterfield != null)
                    {
                        filterfield.supplierid = supplier.supplierid;
                    }
                    else
                    {
                        filterfield = new Models.FilterField
                        {
                            supplierid = supplier.supplierid,
                            sdate = DateTime.Today,
                            edate = DateTime.Today
                        };
                    }

                    // The filter is saved before navigating, so the entry page and later reloads
                    // see the chosen supplier.
                    await Functions.SetFilterFieldsToLocalDb(filterfield);

                    await Shell.Current.GoToAsync(nameof(PurchaseVoucherEntryPage) + $"?VType={vtype}&SupplierId={supplier?.supplierid}");
                }
            }
            else
            {
                await Shell.Current.GoToAsync(nameof(PurchaseVoucherEntryPage) + $"?VType={vtype}&SupplierId={viewModel.SelectedSupplier.supplierid}");
            }
        }

        /// <summary>
        /// The list is reloaded when it is empty or when ShouldRefresh was set elsewhere. The flag
        /// is cleared right after LoadItemsCommand runs, so a later return to the page does not
        /// reload again unless something sets it anew.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (viewModel.DataList.Count < 1 || ShouldRefresh.IsShouldRefreshDataInPurchaseVoucherList)
            {
                viewModel.LoadItemsCommand.Execute(null);
                ShouldRefresh.IsShouldRefreshDataInPurchaseVoucherList = false;
            }
        }

        /// <summary>
        /// Runs on every size change and switches between the phone and tablet layouts using
        /// Variables.isPhone, not the passed width and height.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (Variables.isPhone)
            {
                // On phones the cold column is collapsed to zero width, and the view model shows
                // the mobile label instead of the tablet one. On tablets the column takes one star
                // share of the width.
                this.cold.Width = 0;
                viewModel.IsVisibleTabletLabel = false;
                viewModel.IsVisibleMobileLabel = true;
            }
            else
            {
                this.cold.Width = new GridLength(1, GridUnitType.Star);
                viewModel.IsVisibleTabletLabel = true;
                viewModel.IsVisibleMobileLabel = false;
            }
        }

        /// <summary>
        /// Shows the tapped voucher in a read-only popup. This handler also fires when the
        /// selection is cleared further down. Those empty or non-voucher selections return at the
        /// first two checks.
        /// </summary>
        private async void CollectionView_SelectionChanged(System.Object sender, SelectionChangedEventArgs args)
        {
            if ((args.CurrentSelection == null) || (args.CurrentSelection.Count < 1))
            {
                return;
            }
            
            if (!(args.CurrentSelection.First() is Models.PurchaseVoucher model))
            {
                return;
            }
            // While a row popup is being built, or while the search button is busy, further
            // selections are ignored. IsTappedListRow is then set to block re-entry until this
            // handler finishes.
            if (IsTappedListRow || IsTappedbtnSearch)
            {
                return;
            };
            IsTappedListRow = true;

            // The row item is re-read with its child rows by voucherid. If the voucher is no
            // longer found, the flag is reset so later taps still work.
            Models.PurchaseVoucher vouobj = await DataAccess.PurchaseVoucher.GetWithChildAsync(model.voucherid);
            if (vouobj == null)
            {
                IsTappedListRow = false;
                return;
            }
            Models.PurchaseVoucher voumodel = vouobj;
            // The loaded detail rows are converted with the voucher's currid and written back onto
            // the same object that the detail view receives. voumodel and vouobj refer to one
            // instance.
            Model.purchase_voucher_detail[] modelarrr = await PurchaseManager.ConvertModelToMobilePurchaseVoucherDetail(vouobj.purchase_vouchers_details, vouobj.currid);
            voumodel.purchase_vouchers_details = modelarrr;

            Frame frm = new Frame();
            frm.Content = new StackLayout
            {
                Children = {
                    new PurchaseVoucherDetailView(vouobj){ IsEditable=false,IsPopup=true,OrderQtyConfirm_Voucher=vouobj}
                },
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            frm.BackgroundColor = Color.White;
            frm.VerticalOptions = LayoutOptions.FillAndExpand;
            frm.HorizontalOptions = LayoutOptions.FillAndExpand;
            frm.Padding = 0;
            frm.CornerRadius = 5;

            // A 10-unit padding keeps the full-size frame off the screen edges. A background tap
            // does not close it.
            Rg.Plugins.Popup.Pages.PopupPage popup = new Rg.Plugins.Popup.Pages.PopupPage
            {
                Content = frm,
                Padding = new Thickness(10),
                CloseWhenBackgroundIsClicked = false
            };

            popup.Appearing += async (sd, er) =>
            {
                await Task.Delay(100);
            };

            popup.Disappearing += (sd, er) =>
            {
            };

            // After the push, the selected item is cleared so tapping the same row again raises a
            // new selection. The first guard swallows the empty selection this produces. Only then
            // is the re-entry flag released.
            await PopupNavigation.Instance.PushAsync(popup, false);

            this.collectionView.SelectedItem = null;
            IsTappedListRow = false;
        }

        /// <summary>
        /// Switches the list filter to type "p", refreshes the data, then highlights the fSale
        /// frame and clears the other two. The highlight changes only after FilterData completes.
        /// </summary>
        async void Sale_Tapped(object sender, System.EventArgs e)
        {
            this.viewModel.SelectedType = "p";
            await viewModel.FilterData();
            UpdateVoucherTypeFrame(fSale, lblSale, true);
            UpdateVoucherTypeFrame(fSaleReturn, lblSaleReturn, false);
            UpdateVoucherTypeFrame(fOrder, lblOrder, false);
        }

        /// <summary>
        /// Same pattern as Sale_Tapped, with type "r" and the fSaleReturn frame highlighted.
        /// </summary>
        async void SaleReturn_Tapped(object sender, System.EventArgs e)
        {
            this.viewModel.SelectedType = "r";
            await viewModel.FilterData();
            UpdateVoucherTypeFrame(fSale, lblSale, false);
            UpdateVoucherTypeFrame(fSaleReturn, lblSaleReturn, true);
            UpdateVoucherTypeFrame(fOrder, lblOrder, false);
        }

        /// <summary>
        /// Same pattern, with type "o" and the fOrder frame highlighted.
        /// </summary>
        async void Order_Tapped(object sender, System.EventArgs e)
        {
            this.viewModel.SelectedType = "o";
            await viewModel.FilterData();
            UpdateVoucherTypeFrame(fSale, lblSale, false);
            UpdateVoucherTypeFrame(fSaleReturn, lblSaleReturn, false);
            UpdateVoucherTypeFrame(fOrder, lblOrder, true);
        }

        /// <summary>
        /// Repeated clicks are handled inside OpenAddNewDataPopup by the IsTappedPlus guard.
        /// </summary>
        async void Plus_Clicked(object sender, System.EventArgs e)
        {
            await OpenAddNewDataPopup();
        }
    }
}
