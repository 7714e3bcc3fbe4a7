/*
 * Builds the row template for the page's bindable list of transfer lines, where each row is a
 * swipeable grid whose columns depend on the page's Type value ("in", "out", "sdo" or "sdr").
 * Labels bind to fields of each line item, while paired tablet and mobile labels show or hide
 * through the page's IsVisibleTabletLabel and IsVisibleMobileLabel properties. Tapping a row
 * passes its item and grid to SwipeItemView_Tapped, and on "out", "sdo" and "sdr" rows a right
 * swipe reveals a delete action that passes the item to OnDelButtonCommand. Each built row also
 * subscribes to CloseSwipeView, so raising that event closes the open swipe views.
 */
using RalriVio.Globals;
using RalriVio.Resources;
using RalriVio.Services;
using static Model.Response;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Text.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class WarehouseTransferDetailPage : ContentPage
    {
        private void InitializeDetailBody()
        {
            // The factory runs once for each row created, so Type and the shared column
            // definitions are read when a row is built, not when InitializeDetailBody runs.
            DataTemplate itemTemplate = new DataTemplate(() =>
            {
                // --------create label and bind with data--------

                var itemcode = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center };
                // This label is placed in the 35-wide first column and spans both grid rows (see
                // the row span below).
                itemcode.SetBinding(Label.TextProperty, new Binding("no"));

                var itemname = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.TailTruncation, LineHeight = 0.6 };
                itemname.SetBinding(Label.TextProperty, new Binding("itemname"));

                var barcode = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                barcode.SetBinding(Label.TextProperty, new Binding("item_code"));

                var itemGroup = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.TailTruncation, LineHeight = 0.6 };
                itemGroup.SetBinding(Label.TextProperty, new Binding("item.item_group.group_name"));
                // The visibility binding uses the page itself as its source, so one page property
                // shows or hides this label on every row at once, regardless of the item.
                itemGroup.SetBinding(Label.IsVisibleProperty, new Binding(nameof(IsVisibleTabletLabel), source: this));

                var itemSubGroup = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.TailTruncation, LineHeight = 0.6 };
                itemSubGroup.SetBinding(Label.TextProperty, new Binding("item.item_subgroup.subgroupname"));
                itemSubGroup.SetBinding(Label.IsVisibleProperty, new Binding(nameof(IsVisibleTabletLabel), source: this));

                var quantity = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Center };
                // Unlike qty below, this label has no visibility binding. It is the only quantity
                // shown on "out", "sdo" and "sdr" rows.
                quantity.SetBinding(Label.TextProperty, new Binding("qty", stringFormat: Options.options.QtDecFormat));

                var qty = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Center };
                qty.SetBinding(Label.TextProperty, new Binding("qty", stringFormat: Options.options.QtDecFormat));
                qty.SetBinding(Label.IsVisibleProperty, new Binding(nameof(IsVisibleTabletLabel), source: this));

                var qty_mobile = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Center };
                // The format string puts the localized caption before the quantity format, so the
                // mobile label carries its own caption in place of a column header.
                qty_mobile.SetBinding(Label.TextProperty, new Binding("qty", stringFormat: AppResources.Quantity + ": " + Options.options.QtDecFormat));
                qty_mobile.SetBinding(Label.IsVisibleProperty, new Binding(nameof(IsVisibleMobileLabel), source: this));

                var adj_qty = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Center };
                adj_qty.SetBinding(Label.TextProperty, new Binding("adj_qty", stringFormat: Options.options.QtDecFormat));
                adj_qty.SetBinding(Label.IsVisibleProperty, new Binding(nameof(IsVisibleTabletLabel), source: this));

                var adj_qty_mobile = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Center };
                adj_qty_mobile.SetBinding(Label.TextProperty, new Binding("adj_qty", stringFormat: AppResources.StockAdjustment + ": " + Options.options.QtDecFormat));
                adj_qty_mobile.SetBinding(Label.IsVisibleProperty, new Binding(nameof(IsVisibleMobileLabel), source: this));

                var rec_qty = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Center };
                rec_qty.SetBinding(Label.TextProperty, new Binding("received_qty", stringFormat: Options.options.QtDecFormat));
                rec_qty.SetBinding(Label.IsVisibleProperty, new Binding(nameof(IsVisibleTabletLabel), source: this));

                var rec_qty_mobile = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Center, LineBreakMode = LineBreakMode.TailTruncation, LineHeight = 0.6 };
                rec_qty_mobile.SetBinding(Label.TextProperty, new Binding("received_qty", stringFormat: AppResources.ReceivedQty + ": " + Options.options.QtDecFormat));
                rec_qty_mobile.SetBinding(Label.IsVisibleProperty, new Binding(nameof(IsVisibleMobileLabel), source: this));

                // The voucher label is bound to the mobile flag, so on a tablet layout the "sdo"
                // voucher column is laid out but stays empty.
                var vnolbl = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Center, LineBreakMode = LineBreakMode.TailTruncation, LineHeight = 0.6 };
                vnolbl.SetBinding(Label.TextProperty, new Binding("voucher_ref_id"));
                vnolbl.SetBinding(Label.IsVisibleProperty, new Binding(nameof(IsVisibleMobileLabel), source: this));

                // Stacks the three captioned mobile quantities in one column, three rows high. It
                // is only placed into "in" rows.
                var passrateGrid = new Grid() { RowSpacing = 0, HorizontalOptions = LayoutOptions.EndAndExpand };
                passrateGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                passrateGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                passrateGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                passrateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                passrateGrid.Children.Add(qty_mobile, 0, 0);
                passrateGrid.Children.Add(adj_qty_mobile, 0, 1);
                passrateGrid.Children.Add(rec_qty_mobile, 0, 2);

                Grid bodygrid = new Grid
                {
                    RowSpacing = 0,
                    Padding = new Thickness(10, 5, 10, 5),
                    BackgroundColor = Color.White,
                };
                bodygrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                bodygrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Columns 0 to 2 are common to every Type, so type-specific quantity columns start
                // at index 3.
                bodygrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 35 });
                bodygrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });
                // cold is a page field, so the same ColumnDefinition instance is added to every
                // row's grid.
                bodygrid.ColumnDefinitions.Add(cold);

                bodygrid.Children.Add(itemcode, 0, 0);
                Grid.SetRowSpan(itemcode, 2);
                bodygrid.Children.Add(itemname, 1, 0);
                bodygrid.Children.Add(barcode, 1, 1);
                bodygrid.Children.Add(itemGroup, 2, 0);
                bodygrid.Children.Add(itemSubGroup, 2, 1);

                // For "in", columns 3 to 5 hold the tablet quantities and column 6 holds the
                // stacked mobile quantities. Both sets are always in the grid, and the visibility
                // bindings decide which set shows.
                if (Type == "in")
                {
                    // The same stockin_qty_cold instance is added three times, so the three tablet
                    // quantity columns share one width setting.
                    bodygrid.ColumnDefinitions.Add(stockin_qty_cold);
                    bodygrid.ColumnDefinitions.Add(stockin_qty_cold);
                    bodygrid.ColumnDefinitions.Add(stockin_qty_cold);
                    bodygrid.ColumnDefinitions.Add(stockin_multi_qty_cold);
                    bodygrid.Children.Add(qty, 3, 0);
                    bodygrid.Children.Add(adj_qty, 4, 0);
                    bodygrid.Children.Add(rec_qty, 5, 0);
                    bodygrid.Children.Add(passrateGrid, 6, 0);
                    Grid.SetRowSpan(passrateGrid, 2);
                }
                else if (Type == "out")
                {
                    // A Type other than these four gets only the three common columns and no
                    // quantity.
                    bodygrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 70 });
                    bodygrid.Children.Add(quantity, 3, 0);
                }
                else if (Type == "sdo")
                {
                    bodygrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 70 });
                    bodygrid.ColumnDefinitions.Add(vno_cold);
                    bodygrid.Children.Add(quantity, 3, 0);
                    bodygrid.Children.Add(vnolbl, 4, 0);
                    Grid.SetRowSpan(vnolbl, 2);
                }
                else if (Type == "sdr")
                {
                    bodygrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 70 });
                    bodygrid.Children.Add(quantity, 3, 0);
                    // The "sdr" quantity spans both rows, so it sits vertically across the item
                    // name and barcode lines.
                    Grid.SetRowSpan(quantity, 2);
                }

                // A red strip 60 wide with a centred delete icon forms the content of the single
                // swipe action.
                var deleteview = new StackLayout() { BackgroundColor = Color.Red, WidthRequest = 60, VerticalOptions = LayoutOptions.FillAndExpand };
                deleteview.Children.Add(new Image { Source = ImageSource.FromFile("delete.png"), WidthRequest = 50, HeightRequest = 50, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand });

                var swipeitemview = new SwipeItemView()
                {
                    Content = new StackLayout() { Children = { deleteview }, VerticalOptions = LayoutOptions.FillAndExpand, Padding = 0 },
                    Command = new Command((param) => { OnDelButtonCommand(param); }),
                };
                // The "." path binds to the row's own BindingContext, so the delete handler
                // receives the whole item object.
                swipeitemview.SetBinding(SwipeItemView.CommandParameterProperty, ".");

                var rightItem = new List<SwipeItemView> { swipeitemview };
                var swipeView = new SwipeView() { Content = bodygrid };
                // Only these three types get the right swipe item, so "in" rows expose no delete
                // action.
                if (Type == "out" || Type == "sdo" || Type == "sdr")
                {
                    swipeView.RightItems = new SwipeItems(rightItem);
                }

                // The handler receives the row's item, through the binding below, along with this
                // row's own grid, which the closure captures separately for each row.
                var tapgesture = new TapGestureRecognizer() { Command = new Command(async (param) => { await SwipeItemView_Tapped(param, bodygrid); }) };
                tapgesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                swipeView.GestureRecognizers.Add(tapgesture);
                // Each created row adds its own handler to CloseSwipeView, so one invocation of
                // that event closes the swipe view of every row built through this template.
                CloseSwipeView += () => { swipeView.Close(animated: true); };

                StackLayout view = new StackLayout
                {
                    Children =
                    {
                        swipeView
                    }
                };
                var separator = new BoxView { Style = (Style)Application.Current.Resources["SeparatorLine"] };
                // The separator sits under each row inside a zero-spacing stack, so rows are
                // divided only by this line.
                var stacklayout = new StackLayout { Padding = 0, Spacing = 0, Children = { view, separator } };
                return stacklayout;
            });
            // Assigning the template to binableLayout means each item in that layout's source is
            // rendered through the factory above.
            BindableLayout.SetItemTemplate(binableLayout, itemTemplate);
        }
    }
}
