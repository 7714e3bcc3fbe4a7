/*
 * Lets the user pick an earlier, not yet exchanged sale voucher of the same customer and currency,
 * and apply it as the exchange for the current voucher. OpenExchangePopup runs a permission check,
 * a busy-flag check and an invoice-type check. It then loads candidate vouchers through the API
 * into ExchangeVoucherList and builds a Rg.Plugins popup in code. Picking a row only stores
 * SelectedExchangeVoucher. The continue button passes that voucher's voucherid and total to
 * AssignExchangeData, and the clear button passes null and 0 instead. IsTappedExchange is raised
 * before the network load and lowered either in the error path or after the popup has been pushed.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using APIAccess;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using SQLite;
using System.Collections.Generic;
using Model;
using Extensions = RalriVio.Globals.Extensions;
using Plugin.Messaging;


namespace RalriVio.Views
{
    public partial class SaleVoucherDetailView : ContentView
    {
        private async Task OpenExchangePopup()
        {

            // Users without read permission on "allowToExchangeReturnVoucher" get an information
            // dialog, and nothing else happens.
            if (!Functions.IsAccessPermission("allowToExchangeReturnVoucher", PermissionStatus.Read))
            {
                _ = await AlertDialog.ShowInformationDialog(AppResources.SaleExchangeWarning);
                return;
            }

            // If any of these flags is set, another charge, discount or exchange action is in
            // progress, so the tap is ignored without a message.
            if (IsTappedAdjustment || IsTappedDiscount || IsTappedFreightCharge || IsTappedServiceCharge || IsTappedTax || IsTappedPoint || IsTappedExchange)
                return;

            // An invtype of "t" marks a temporary sale invoice, which cannot take an exchange.
            if (this.Data.invtype == "t")
            {
                _ = await AlertDialog.ShowInformationDialog("No exchanges are available in temporary sale invoice.");
                return;
            }

            // The flag is set before the await so that a second tap during the network call is
            // stopped by the check above.
            this.IsTappedExchange = true;
            try
            {
                // customerid is nullable, so .Value throws when it is empty; that exception lands
                // in the catch below like any API failure.
                var vouchers = await APIAccess.sale_voucher.GetExchangeVoucherNotExchanged(this.Data.customerid.Value);

                // A null API result becomes an empty list, so FindAll still works and the popup
                // opens with no rows.
                var sourceVoucherList = (vouchers?.ToDerived<Model.sale_voucher, SaleVoucherSync>()) ?? new List<SaleVoucherSync>();

                // Only vouchers in the current voucher's currency are kept; for example, with
                // currid 2, candidates with currid 1 and 2 leave only the currid 2 ones.
                this.ExchangeVoucherList = sourceVoucherList.FindAll(d => d.currid == this.Data.currid);

            }
            catch (Exception ex)
            {

                // After an error the popup does not open. The earlier list is dropped and the
                // flag is released so a later tap can try again.
                this.ExchangeVoucherList = null;
                await AlertDialog.ShowErrorDialog(ex.Message);
                this.IsTappedExchange = false;
                return;
            }



            // Two separate BoxViews are needed because a view can have only one parent: one sits
            // under the title row and the other sits above the buttons.
            var line = new BoxView { Style = (Application.Current.Resources["Line"] as Style) };
            var line2 = new BoxView { Style = (Application.Current.Resources["Line"] as Style) };

            var imageClose =
            new Image { Style = (Application.Current.Resources["ModalCloseImage"] as Style) };
            var tapClose = new TapGestureRecognizer();
            // Closing clears only the pending selection and does not call AssignExchangeData, so
            // any exchange already assigned stays in place.
            tapClose.Tapped += async (sd, er) =>
            {
                this.SelectedExchangeVoucher = null;
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
            };
            imageClose.GestureRecognizers.Add(tapClose);

            var closeRow = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    new Label{ Text = AppResources.Exchange, FontSize = 18, Style = (Application.Current.Resources["BoldTextStyle"] as Style) },
                    imageClose
                }
            };

            // The header has two layouts driven by two bound properties of this view: separate
            // voucher-id and date labels, or one combined "VoucherId/Date" label.
            Label lblVoucherMobile = new Label
            {
                Text = AppResources.VoucherId,
                Style = (Application.Current.Resources["FrameBoldTextStyle"] as Style),
                HorizontalTextAlignment = TextAlignment.Start

            };

            // The binding source is this view itself, not the popup's BindingContext.
            lblVoucherMobile.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: this));

            Label lblDateMobile = new Label
            {
                Text = AppResources.VoucherId + "/" + AppResources.Date,
                Style = (Application.Current.Resources["FrameBoldTextStyle"] as Style),
                HorizontalTextAlignment = TextAlignment.Start

            };

            lblDateMobile.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleMobileLabel", source: this));

            Label lblDate = new Label
            {
                Text = AppResources.Date,
                Style = (Application.Current.Resources["FrameBoldTextStyle"] as Style),
                HorizontalTextAlignment = TextAlignment.Start

            };

            lblDate.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: this));

            var lblBalance = new Label
            {
                Text = AppResources.Balance,
                Style = (Application.Current.Resources["FrameBoldTextStyle"] as Style),
                HorizontalTextAlignment = TextAlignment.End

            };
            // Header columns 0 to 3 hold the combined label, the voucher-id label, the date label
            // and the right-aligned balance label; multi_cold and cold are shared column
            // definitions.
            var gridHeader = new Grid { RowSpacing = 0, Padding = new Thickness(10, 5, 10, 5) };
            gridHeader.RowDefinitions.Add(
                new RowDefinition
                {
                    Height = GridLength.Auto
                }
            );
            gridHeader.ColumnDefinitions.Add(multi_cold);
            gridHeader.ColumnDefinitions.Add(cold);
            gridHeader.ColumnDefinitions.Add(cold);
            gridHeader.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });
            gridHeader.Children.Add(lblDateMobile, 0, 0);
            gridHeader.Children.Add(lblVoucherMobile, 1, 0);
            gridHeader.Children.Add(lblDate, 2, 0);
            gridHeader.Children.Add(lblBalance, 3, 0);

            var headerFrame = new Frame
            {
                Style = (Application.Current.Resources["HFrame"] as Style),
                Content = new StackLayout
                {
                    Children =
                        {gridHeader
                        }
                }
            };


            var stackHeader = new StackLayout
            {
                Children = {
                    headerFrame
                }
            };


            // The item source is read once, when the popup is built; the fallback covers a null
            // list.
            var voucherListView = new CollectionView
            {
                SelectionMode = SelectionMode.Single,
                ItemsSource = this.ExchangeVoucherList ?? new List<SaleVoucherSync>(),
                ItemTemplate = new DataTemplate(() =>
                {


                    var itemVoucher = new Label { Style = (Application.Current.Resources["TextStyle"] as Style), HorizontalTextAlignment = TextAlignment.Start };
                    itemVoucher.SetBinding(Label.TextProperty, "voucher_ref_id");


                    var itemDate = new Label { Style = (Application.Current.Resources["TextStyle"] as Style), HorizontalTextAlignment = TextAlignment.Start };
                    // The date is formatted with Variables.DateTimeFormat in both date labels.
                    itemDate.SetBinding(Label.TextProperty, "invdate", stringFormat: Variables.DateTimeFormat);


                    // This second date label goes in row 1 under the voucher id, filling the
                    // stacked layout that the combined header label describes.
                    var itemDateMobile = new HideEmptyLabel { Style = (Application.Current.Resources["TextStyle"] as Style), HorizontalTextAlignment = TextAlignment.Start };
                    itemDateMobile.SetBinding(Label.TextProperty, "invdate", stringFormat: Variables.DateTimeFormat);


                    var itemBalance = new Label { Style = (Application.Current.Resources["TextStyle"] as Style), HorizontalTextAlignment = TextAlignment.End };
                    // The row shows f_total_balance, while the continue handler passes total,
                    // which is a different property.
                    itemBalance.SetBinding(Label.TextProperty, "f_total_balance");


                    var itemGrid = new Grid { RowSpacing = 0, Padding = new Thickness(10, 5, 10, 5) };
                    itemGrid.RowDefinitions.Add(
                        new RowDefinition
                        {
                            Height = GridLength.Auto
                        }
                    );
                    // The second row uses the shared rowd definition and holds only the stacked
                    // date label.
                    itemGrid.RowDefinitions.Add(
                        rowd
                    );
                    itemGrid.ColumnDefinitions.Add(
                        new ColumnDefinition
                        {
                            Width = new GridLength(1, GridUnitType.Star)
                        }
                    );
                    itemGrid.ColumnDefinitions.Add(cold);
                    itemGrid.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width = new GridLength(1, GridUnitType.Star)
                    });
                    itemGrid.Children.Add(itemVoucher, 0, 0);
                    itemGrid.Children.Add(itemDateMobile, 0, 1);
                    itemGrid.Children.Add(itemDate, 1, 0);
                    itemGrid.Children.Add(itemBalance, 2, 0);

                    var separator = new BoxView { Style = (Application.Current.Resources["SeparatorLine"] as Style) };

                    var stackItem = new StackLayout
                    {
                        Padding = 0,
                        Spacing = 0,
                        Children =
                        {
                            itemGrid,
                            separator
                        }
                    };

                    return stackItem;
                })
            };

            // Selecting a row only records the choice; nothing is applied until continue is
            // pressed.
            voucherListView.SelectionChanged += (sd, er) =>
            {
                // An empty selection returns early, so deselecting keeps the last stored voucher.
                if (er.CurrentSelection == null || er.CurrentSelection.Count < 1) return;

                var selectedVoucher = er.CurrentSelection.First() as SaleVoucherSync;

                if (selectedVoucher == null)
                    return;

                this.SelectedExchangeVoucher = selectedVoucher;

            };

            var listStackLayout = new StackLayout
            {
                Padding = 10,
                Children = {
                    stackHeader,
                    voucherListView
                }
            };



            var continueButton = new MyButton
            {
                Style = (Application.Current.Resources["ContinueButton"] as Style)
            };

            // With nothing selected, continue just closes the popup and leaves the exchange data
            // as it was.
            continueButton.Clicked += async (sd, er) =>
            {
                if (this.SelectedExchangeVoucher == null)
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();

                    return;
                }

                // AssignExchangeData receives the chosen voucher's id and its total.
                AssignExchangeData(this.SelectedExchangeVoucher.voucherid, this.SelectedExchangeVoucher.total);



                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();

            };

            var clearButton = new MyButton
            {
                Style = (Application.Current.Resources["ClearButton"] as Style),

            };

            // Clear removes both the pending selection and any exchange already applied, by
            // passing null and a zero amount.
            clearButton.Clicked += async (sd, er) =>
            {
                this.SelectedExchangeVoucher = null;
                AssignExchangeData(null, 0);
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();

            };

            var frameStackLayout = new StackLayout
            {
                Padding = 10,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    clearButton,
                    continueButton
                }
            };

            // Top to bottom, the card holds the title row, a line, the header and list, a second
            // line, and the buttons.
            var frame = new Frame
            {
                Content = new StackLayout
                {
                    Children = {
                    closeRow,

                    line,

                    listStackLayout,
                    line2,

                    frameStackLayout
                    }
                },
                BackgroundColor = Color.White,
                Padding = 0d,
                CornerRadius = 5,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            // BindingContext is this view, so any binding that has no explicit source inside the
            // popup resolves against the view's properties.
            var popupLayout = new Rg.Plugins.Popup.Pages.PopupPage
            {
                Padding = new Thickness(20d),
                Content = frame,
                BindingContext = this
            };
            // Background taps are disabled, so the popup closes only through the close image,
            // continue or clear.
            popupLayout.CloseWhenBackgroundIsClicked = false;

            // The second argument turns off the push animation.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popupLayout, false);

            // The busy flag is released once the push completes, matching its release in the error
            // path.
            this.IsTappedExchange = false;

        }
    }
}
