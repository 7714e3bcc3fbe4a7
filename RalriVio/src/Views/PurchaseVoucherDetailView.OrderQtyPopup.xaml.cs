/*
 * Keeps a purchase voucher's totals, currency fields and footer layout in step with its detail
 * lines, prepares a new purchase voucher, and builds an order-quantity confirmation popup in code.
 * The methods share the view's state: PurchaseVoucher, PurchaseVoucherDetailList, TotalQty,
 * IsVisibleCurrRate and the IsOpenedOrderQtyConfirmPopup guard. After a detail-list or currency
 * change, the voucher is recalculated or repriced and listeners are told through OnDataChanged
 * with the "VoucherObjChange" key. The footer tiles are placed in one of two grid arrangements,
 * depending on whether the voucher's currency matches Variables.DefaultCurrencyId. The popup binds
 * to this view, showing each line's order quantity beside its voucher quantity.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.ViewModels;
using static Model.Response;
using System;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Markup;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using RalriVio.Resources;
using System.Net.Http;
using Model;

namespace RalriVio.Views
{
    public partial class PurchaseVoucherDetailView : ContentView
    {
        /// <summary>
        /// Rebuilds the voucher from the edited detail list: it sums quantities, copies the list
        /// into the voucher's details array, recalculates the voucher and then notifies listeners.
        /// The order matters, because CalculateVoucher works on the array that was just filled.
        /// </summary>
        void DoProcessAfterDetailListChanges()
        {
            // An empty list gives a TotalQty of 0, for example; lines with qty 2 and 3 give 5.
            TotalQty = PurchaseVoucherDetailList.Sum(d => d.qty);
            // The array is reset to empty before Add, so the result is built only from the current
            // list and keeps none of the earlier details.
            PurchaseVoucher.purchase_vouchers_details = new purchase_voucher_detail[0];
            PurchaseVoucher.purchase_vouchers_details = PurchaseVoucher.purchase_vouchers_details.Add(PurchaseVoucherDetailList.ToArray());
            // This runs only after the details array is replaced, so the voucher totals match the
            // current lines.
            PurchaseManager.CalculateVoucher(PurchaseVoucher);
            // The null-conditional call means nothing happens when no handler is attached.
            OnDataChanged?.Invoke("VoucherObjChange", PurchaseVoucher);
        }

        /// <summary>
        /// Applies the currency object already set on the voucher: it copies its id and rate,
        /// stamps the id on each detail line, reprices every line and updates the footer before
        /// notifying listeners. PurchaseVoucher.currency must be set before this is called.
        /// </summary>
        void DoProcessAfterCurrencyChanged()
        {
            PurchaseVoucher.currid = PurchaseVoucher.currency.currid;
            // curr_rate must be set here, before CalculateMMkCostPerQtyInDetails runs, because
            // that method reads it for every line.
            PurchaseVoucher.curr_rate = PurchaseVoucher.currency.rate;
            foreach (var item in PurchaseVoucherDetailList)
            {
                // Only items that really are PurchaseVoucherDetail get the new currency id; any
                // other item is skipped.
                if (item is PurchaseVoucherDetail d)
                {
                    d.currid = PurchaseVoucher.currid;
                }
            }
            // This step reads PurchaseVoucher.purchase_vouchers_details, not
            // PurchaseVoucherDetailList, so it reprices whatever the voucher array held after the
            // last DoProcessAfterDetailListChanges.
            CalculateMMkCostPerQtyInDetails();
            CheckToShowTotalByReportingCurr();
            OnDataChanged?.Invoke("VoucherObjChange", PurchaseVoucher);
        }

        /// <summary>
        /// Recomputes mmk_costperqty for each line in the voucher's details array, using the
        /// voucher's current curr_rate.
        /// </summary>
        void CalculateMMkCostPerQtyInDetails()
        {
            foreach (var item in PurchaseVoucher.purchase_vouchers_details)
            {
                // Each element is converted with CastObj and passed with the rate; the result is
                // written back to the same array element.
                item.mmk_costperqty = PurchaseManager.CalculateMMkCostPerQty(item.CastObj<PurchaseVoucherDetail>(), PurchaseVoucher.curr_rate);
            }
        }

        /// <summary>
        /// Switches the footer between a layout with a reporting-currency total and one without it.
        /// The choice depends only on whether the voucher's currency differs from the default
        /// currency id. Each control is null-checked, so the method can run before the footer
        /// controls exist.
        /// </summary>
        void CheckToShowTotalByReportingCurr()
        {
            // Returns early when no voucher is assigned, since every later step reads its currid.
            if (PurchaseVoucher == default(PurchaseVoucher))
            {
                return;
            }

            // A foreign-currency voucher gets a reporting-currency total and a visible currency
            // rate. A default-currency voucher has both hidden.
            if (PurchaseVoucher.currid != Variables.DefaultCurrencyId)
            {
                CalculateTotalByReportingCurr();
                IsVisibleCurrRate = true;
                if (fTotalByReportingCurr != null)
                {
                    fTotalByReportingCurr.IsVisible = true;
                }
                if (frTotalByReportingCurr != null)
                {
                    frTotalByReportingCurr.IsVisible = true;
                }

                if (gridFooter != null)
                {
                    // Children.Add(view, left, top) takes the column first and then the row. This
                    // lays the six tiles out three per row, with the reporting-currency total at
                    // column 2 of row 1.
                    gridFooter.Children.Add(fVoucherStatus, 0, 0);
                    gridFooter.Children.Add(fDiscount, 1, 0);
                    gridFooter.Children.Add(fTTax, 2, 0);
                    gridFooter.Children.Add(fFreightCharge, 0, 1);
                    gridFooter.Children.Add(fTotal, 1, 1);
                    gridFooter.Children.Add(fTotalByReportingCurr, 2, 1);
                }

                if (gridrFooter != null)
                {
                    // The footer's columns are rebuilt as three equal star widths, so discount,
                    // total and reporting total each take a third.
                    gridrFooter.ColumnDefinitions.Clear();
                    gridrFooter.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    gridrFooter.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    gridrFooter.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    gridrFooter.Children.Add(frDiscount, 0, 0);
                    gridrFooter.Children.Add(frTotal, 1, 0);
                    gridrFooter.Children.Add(frTotalByReportingCurr, 2, 0);
                }
            }
            else
            {
                // In the default currency the reporting-currency total and the currency rate are
                // hidden.
                IsVisibleCurrRate = false;
                if (fTotalByReportingCurr != null)
                {
                    fTotalByReportingCurr.IsVisible = false;
                }
                if (frTotalByReportingCurr != null)
                {
                    frTotalByReportingCurr.IsVisible = false;
                }

                if (gridFooter != null)
                {
                    // Without the reporting total, five tiles are placed: status and discount go
                    // in columns 1 and 2 of row 0, and tax, freight and total fill row 1.
                    gridFooter.Children.Add(fVoucherStatus, 1, 0);
                    gridFooter.Children.Add(fDiscount, 2, 0);
                    gridFooter.Children.Add(fTTax, 0, 1);
                    gridFooter.Children.Add(fFreightCharge, 1, 1);
                    gridFooter.Children.Add(fTotal, 2, 1);
                }

                if (gridrFooter != null)
                {
                    // Two equal columns remain. The children are cleared before discount and total
                    // are added back, so the hidden reporting total is no longer a child of this
                    // grid.
                    gridrFooter.ColumnDefinitions.Clear();
                    gridrFooter.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    gridrFooter.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    gridrFooter.Children.Clear();

                    gridrFooter.Children.Add(frDiscount, 0, 0);
                    gridrFooter.Children.Add(frTotal, 1, 0);

                }
            }
        }
        /// <summary>
        /// Prepares a voucher for saving: it sets the purchase type, the current time and a new
        /// reference id, recalculates when needed and updates TotalQty. It returns the same object
        /// it was given, or null after showing an error dialog when any step throws, so callers
        /// must handle null.
        /// </summary>
        private async Task<PurchaseVoucher> AssignPurchaseVoucherData(PurchaseVoucher purchaseVoucher,bool isConvertWholeVoucher)
        {
            try
            {
                purchaseVoucher.invtype = "p";
                purchaseVoucher.invdate = DateTime.Now;
                // The prefix combines the type-and-remaining-stock prefix with the counter id.
                // GenerateNewStringId then builds the reference id from that prefix against the
                // voucher_ref_id column of purchase_voucher.
                var prefix = PurchaseManager.GetVoucherPrefixByType(purchaseVoucher.invtype, purchaseVoucher.is_remainingstock) + Variables.CounterId;
                purchaseVoucher.voucher_ref_id = APIAccess.Shared.Helper.GenerateNewStringId(prefix, "purchase_voucher", "voucher_ref_id");
                // When a whole voucher is being converted, recalculation is skipped and the
                // voucher's existing totals are kept.
                if (!isConvertWholeVoucher)
                {
                    PurchaseManager.CalculateVoucher(purchaseVoucher);
                }
                // purchase_vouchers_details must be non-null here; otherwise the exception is
                // caught and the method returns null.
                TotalQty = purchaseVoucher.purchase_vouchers_details.Sum(d => d.qty);
                return purchaseVoucher;
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Builds and shows a read-only popup listing each detail line's barcode, order quantity
        /// and voucher quantity for OrderQtyConfirm_Voucher. It reads that voucher through bindings
        /// on this view, and neither button changes data.
        /// </summary>
        private async Task OpenOrderQtyConfirmPopup()
        {
            // The flag stops a second popup from being built while one call is already in
            // progress; it is cleared once the push call finishes.
            if (IsOpenedOrderQtyConfirmPopup)
            {
                return;
            }
            IsOpenedOrderQtyConfirmPopup = true;
            bool IsValidVoucherQty = true;

            TapGestureRecognizer closeTapGesture = new TapGestureRecognizer();
            // Tapping the close image pops the top popup from the shared popup stack.
            closeTapGesture.Tapped += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync();
            };
            Image closeImage = new Image { Style = (Style)Application.Current.Resources["ModalCloseImage"] };
            closeImage.GestureRecognizers.Add(closeTapGesture);

            Label lblVoucherId = new Label { FontSize = 18, Style = (Style)Application.Current.Resources["BoldTextStyle"], HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center, Margin = new Thickness(0, 4, 0, 0) };
            // These string paths resolve against the popup's BindingContext, which is set to this
            // view below.
            lblVoucherId.SetBinding(Label.TextProperty, "VoucherId");

            Label lblDate = new Label { FontSize = 16, Style = (Style)Application.Current.Resources["TextStyle"], HorizontalOptions = LayoutOptions.FillAndExpand };
            // The format puts the localized "Date" caption in front of the date, which is
            // formatted with Variables.DateTimeFormat.
            lblDate.SetBinding(Label.TextProperty, "PurchaseVoucher.invdate", stringFormat: $"{AppResources.Date} : {Variables.DateTimeFormat}");
            lblDate.Focus();

            Label lblSupplier = new Label { FontSize = 16, Style = (Style)Application.Current.Resources["TextStyle"], HorizontalOptions = LayoutOptions.FillAndExpand };
            // This binding sets its source to the view explicitly instead of relying on the
            // inherited BindingContext.
            lblSupplier.SetBinding(Label.TextProperty, new Binding("SupplierIdName", source: this));

            // The 2 : 1 : 1.5 star columns match the row template below, so the Item, OrderQty and
            // VoucherQty headings line up with their values.
            Grid headerGrid = new Grid
            {
                RowSpacing = 0,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(10, 10, 10, 5),
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Auto},
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width= new GridLength(2,GridUnitType.Star)},
                    new ColumnDefinition {Width= new GridLength(1,GridUnitType.Star)},
                    new ColumnDefinition {Width= new GridLength(1.5,GridUnitType.Star)},
                }
            };
            headerGrid.Children.Add(new Label { Text = AppResources.Item, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start }, 0, 0);
            headerGrid.Children.Add(new Label { Text = AppResources.OrderQty, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Center }, 1, 0);
            headerGrid.Children.Add(new Label { Text = AppResources.VoucherQty, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.End }, 2, 0);

            CollectionView collectionView = new CollectionView
            {
                SelectionMode = SelectionMode.None,
                ItemTemplate = new DataTemplate(() =>
                {
                    // These locals are assigned inside the object initializer, so the bindings can
                    // be set once the whole row layout is built.
                    Label lblBarcode, lblOrignialQty, lblQty;
                    StackLayout purchaseVouchersDetails = new StackLayout
                    {
                        Padding = new Thickness(8, 5),
                        Children =
                        {
                            new Grid
                            {
                                ColumnDefinitions =
                                {
                                    new ColumnDefinition{Width = new GridLength(2,GridUnitType.Star)},
                                    new ColumnDefinition{Width = new GridLength(1,GridUnitType.Star)},
                                    new ColumnDefinition{Width = new GridLength(1.5,GridUnitType.Star)},
                                },
                                Children =
                                {
                                    (lblBarcode = new Label {Style = (Style)Application.Current.Resources["FrameTextStyle"],VerticalOptions = LayoutOptions.Center}).Column(0),
                                    (lblOrignialQty = new Label {Style = (Style)Application.Current.Resources["FrameTextStyle"],HorizontalTextAlignment = TextAlignment.Center,VerticalOptions = LayoutOptions.Center}).Column(1),
                                    (lblQty = new Label {Style = (Style)Application.Current.Resources["FrameTextStyle"],HorizontalTextAlignment = TextAlignment.End,VerticalOptions = LayoutOptions.Center}).Column(2)
                                }
                            },
                            new BoxView
                            { HeightRequest = 1,
                                Color = Color.LightGray}
                        }
                    };
                    lblBarcode.SetBinding(Label.TextProperty, "stockBarcode");
                    // oqty and qty are formatted with the same number format, so the two
                    // quantities on a row can be compared directly.
                    lblOrignialQty.SetBinding(Label.TextProperty, "oqty", stringFormat: Variables.NumberFormat);
                    lblQty.SetBinding(Label.TextProperty, "qty", stringFormat: Variables.NumberFormat);
                    return purchaseVouchersDetails;
                })
            };
            // Rows come from OrderQtyConfirm_Voucher's details array, which must be populated
            // before the popup opens.
            collectionView.SetBinding(CollectionView.ItemsSourceProperty, "OrderQtyConfirm_Voucher.purchase_vouchers_details");

            MyButton btnSave = new MyButton { Style = (Style)Application.Current.Resources["SaveButton"], HorizontalOptions = LayoutOptions.EndAndExpand };
            btnSave.Clicked += async (sd, er) =>
            {
                // Save only clears the row template and closes the popup; it writes nothing back
                // to the voucher.
                collectionView.ItemTemplate = null;
                await PopupNavigation.Instance.PopAsync();
            };

            // With CloseWhenBackgroundIsClicked false, tapping outside does not dismiss the popup;
            // it closes through the close image or Save.
            PopupPage popuppage = new PopupPage
            {
                Content = new Frame
                {
                    Content = new StackLayout
                    {
                        Children =
                        {
                            new StackLayout
                            {
                                Padding = new Thickness(10),
                                Orientation = StackOrientation.Horizontal,
                                Children =
                                {
                                    lblVoucherId,
                                    closeImage
                                }
                            },
                            new BoxView {Style = (Style)Application.Current.Resources["Line"]},
                            new StackLayout
                            {
                                Children =
                                {
                                    new StackLayout
                                    {
                                        Orientation = StackOrientation.Horizontal,
                                        Padding = new Thickness(5,5,5,0),
                                        Children =
                                        {
                                            lblDate
                                        }
                                    },
                                    new StackLayout
                                    {
                                        Orientation = StackOrientation.Horizontal,
                                        Padding = new Thickness(5,0,5,0),
                                        Children =
                                        {
                                            new Label {Text=AppResources.Supplier +" : ",FontSize=16,Style = (Style)Application.Current.Resources["TextStyle"]},
                                            lblSupplier
                                        }
                                    },
                                    new StackLayout
                                    {
                                        Padding = new Thickness(5,5,5,0),
                                        Spacing=0,
                                        Children =
                                        {
                                            new Frame{Style = (Style)Application.Current.Resources["HFrame"], Content= new StackLayout{Children =
                                            {
                                                headerGrid
                                            }}}
                                        }
                                    },
                                    collectionView
                                }
                            },
                            new BoxView {Style = (Style)Application.Current.Resources["Line"]},
                            new StackLayout
                            {
                                Padding = new Thickness(10),
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.EndAndExpand,
                                Orientation = StackOrientation.Horizontal,
                                Children =
                                {
                                    btnSave
                                },
                            }
                        }
                    },
                    BackgroundColor = Color.White,
                    Padding = 0,
                    CornerRadius = 5f,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                },
                BindingContext = this,
                CloseWhenBackgroundIsClicked = false,
                Padding = new Thickness(10)

            };

            // The popup is pushed without animation. The guard flag is reset only after this push
            // completes.
            await PopupNavigation.Instance.PushAsync(popuppage, false);
            IsOpenedOrderQtyConfirmPopup = false;
        }

    }
}
