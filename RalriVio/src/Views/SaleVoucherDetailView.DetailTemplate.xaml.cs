/*
 * Handles the popup-open events and builds the row template for the sale voucher detail list. The
 * tax, point and adjustment handlers each check Data.@lock and IsEditable before opening their
 * picker. The point handler also requires a server connection. The adjustment handler requires a
 * user level whose sale_adjustment is above zero, and otherwise shows an error.
 * CreateDetailTemplate builds each row in code: item name and code, ordered quantity, and a
 * numeric entry whose change handler copies an accepted value into the row's qty. Button_Pressed
 * closes the swipe view that contains a pressed row button.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using Model;
using System;
using Xamarin.Forms;

namespace RalriVio.Views
{ 
    public partial class SaleVoucherDetailView : ContentView
    {
        private async void Tax_PopupOpened(object sender, EventArgs e)
        {
            // While Data.@lock is set the handler does nothing, whether or not the voucher is
            // editable.
            if (!Data.@lock)
            {
                if (IsEditable)
                {
                    await OpenTaxPopup();
                }
            }
        }

        private async void Point_PopupOpened(object sender, EventArgs e)
        {
            if (!Data.@lock)
            {
                // The server check runs before the IsEditable test, so it also runs for a voucher
                // that cannot be edited.
                if (await Functions.IsConnectedWithServerAndShowAlert(null))
                {
                    if (IsEditable)
                    {
                        await OpenPointPopup();
                    }
                }
            }
        }

        private async void Adjustment_PopupOpened(object sender, EventArgs e)
        {
            if (!Data.@lock)
            {
                if (IsEditable)
                {
                    // A null userLevel counts as no permission, and so does a sale_adjustment of
                    // zero or below.
                    if (Variables.CurrentUser.userLevel != null && Variables.CurrentUser.userLevel.sale_adjustment > 0)
                    {
                        await pickAdjustment();
                    }
                    else
                    {
                        await AlertDialog.ShowErrorDialog(AppResources.AdjustmentNoPermission);
                    }
                }
            }
        }


        private void Button_Pressed(object sender, EventArgs e)
        {
            // The button must sit exactly two levels below its SwipeView, because the direct cast
            // throws if the grandparent is some other type.
            var swipeView = (SwipeView)((ImageButton)sender).Parent.Parent;
            if (swipeView != null)
            {
                // The animated close runs on the main thread and is not awaited, so the handler
                // returns at once.
                Xamarin.Forms.Device.InvokeOnMainThreadAsync(() => { swipeView.Close(true); });
            }
        }

        private DataTemplate CreateDetailTemplate()
        {
            // This flag is created once per template and captured by the change handler of every
            // row built from it.
            bool IsValidVoucherQty = true;

            // The factory runs for each row the list creates, so every row gets its own controls
            // and handler.
            return new DataTemplate(() =>
            {
                var itemname = new Label()
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                itemname.SetBinding(Label.TextProperty, "itemname");

                var itemcode = new Label()
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start
                };
                itemcode.SetBinding(Label.TextProperty, "item_code");

                var order_qty = new Label()
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                order_qty.SetBinding(Label.TextProperty, "order_qty", stringFormat: Options.options.QtDecFormat);


                var neVoucherQty = new ValidationNumericEntry()
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    FormatString = Options.options.QtDecFormat
                };
                // The entry starts out showing available_qty rather than qty.
                neVoucherQty.SetBinding(ValidationNumericEntry.NumberValueProperty, "available_qty");

                // Binding to "." hands the entry the row object itself, so the handler can read
                // the row's limits and write its qty.
                neVoucherQty.SetBinding(ValidationNumericEntry.CustomBindingObjectProperty, ".");
                neVoucherQty.NumberValueChanged += async (sd, er) =>
                {
                    if(IsEditable)
                    {
                        // The row's binding context must be a SaleVoucherDetail, or this cast
                        // throws.
                        var context = (SaleVoucherDetail)neVoucherQty.CustomBindingObject;
                        // Low stock means available_qty is no more than order_qty. The user must
                        // confirm first. A declined confirmation puts the stored qty back
                        // into the entry.
                        if (context.available_qty <= context.order_qty)
                        {
                            if (await AlertDialog.ShowConfirmationDialog(AppResources.ConfirmLowStock) && IsValidVoucherQty)
                            {
                                // Here only values up to available_qty are stored. For
                                // example, with available 5 and order 8, entering 5 stores 5 but
                                // entering 6 is not stored.
                                if (neVoucherQty.NumberValue <= context.available_qty)
                                {
                                    context.qty = neVoucherQty.NumberValue;
                                }
                            }
                            else
                            {
                                neVoucherQty.NumberValue = context.qty;
                            }
                        }
                        else if (IsValidVoucherQty)
                        {
                            // With normal stock the same cap applies. For example, with available
                            // 10 and order 4, entering 7 stores 7. Entering 12 stores nothing and
                            // leaves 12 showing in the entry.
                            if (neVoucherQty.NumberValue <= context.available_qty)
                            {
                                context.qty = neVoucherQty.NumberValue;
                            }
                        }
                    }
                };

                
                var grdDetail = new Grid()
                {
                    RowSpacing = 0,
                    Padding = new Thickness(10, 5)
                };

                grdDetail.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grdDetail.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // The star widths split the row 2 : 1 : 1.5, so the name column gets 2/4.5 of the
                // width. The ordered quantity sits in the middle column and the entry on the
                // right.
                grdDetail.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grdDetail.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grdDetail.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });

                grdDetail.Children.Add(itemname, 0, 0);
                // Only the item code uses the second row, directly under the name. The quantity
                // columns use only the first row.
                grdDetail.Children.Add(itemcode, 0, 1);
               
                grdDetail.Children.Add(order_qty, 1, 0);
                grdDetail.Children.Add(neVoucherQty, 2, 0);

                var separtor = new BoxView()
                {
                    Style = (Style)Application.Current.Resources["SeparatorLine"]
                };

                // The grid and the separator are stacked so that every row ends with a separator
                // line.
                var grd = new StackLayout() { Padding = 0, Spacing = 0 };

                grd.Children.Add(grdDetail);                      
                grd.Children.Add(separtor);

                return grd;
            });
        }
    }
}
