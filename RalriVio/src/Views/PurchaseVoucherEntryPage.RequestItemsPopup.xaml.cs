/*
 * Builds and shows a code-constructed popup that lists purchase request items, lets the user tick
 * rows, and turns the ticked rows into purchase voucher detail lines.
 * OpenPurchaseRequestItemsPopup assembles a toolbar (back, select-all, clear, save), a header grid
 * and a CollectionView whose rows come from viewModel.DataPurchaseRequestItemList. It sets the
 * popup's BindingContext to viewModel, so relative bindings resolve there, and it runs
 * LoadRequestItemsCommand whenever the popup appears. Page-level flags (IsOpenedRequestItems,
 * IsTappedYes, IsTappedClearSelect, IsTappedSelectAll) stop a second tap from re-entering a
 * handler while the first is still running. Saving replaces the voucher's existing detail lines,
 * passes each chosen item to Item_Tapped, then closes the popup.
 */
using AzureBlobHelper;
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using Microsoft.AspNetCore.SignalR.Client;
using Model;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Messaging;
using Rg.Plugins.Popup.Services;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using static RalriVio.Globals.Variables;
using ZXingScannerPage = ZXing.Net.Mobile.Forms.ZXingScannerPage;

namespace RalriVio.Views
{
    public partial class PurchaseVoucherEntryPage : ContentPage
    {
        /// <summary>
        /// Builds the whole popup in code each time it is called and pushes it. It returns once the
        /// push finishes, not when the user closes the popup.
        /// </summary>
        private async Task OpenPurchaseRequestItemsPopup()
        {
            // Re-entry guard: a second call made while this one is still building or pushing the
            // popup returns at once, so two popups are not stacked.
            if (IsOpenedRequestItems)
                return;
            IsOpenedRequestItems = true;
            // Starts with IsSelectedAll false, so the select-all icon is the one shown and the
            // clear icon is hidden. Row checkbox states are not reset here.
            viewModel.IsSelectedAll = false;


            var toolbaritem_save = new Image()
            {
                Source = "save.png",
                HeightRequest = 30,
                WidthRequest = 30
            };

            var tap_gesture_recognizer_save = new TapGestureRecognizer();
            // Save handler. It copies every ticked row into the voucher through Item_Tapped, then
            // closes the popup whatever the outcome.
            tap_gesture_recognizer_save.Tapped += async (sd, er) =>
            {
                // Ignores taps that arrive while an earlier save is still awaiting Item_Tapped or
                // the popup close.
                if (IsTappedYes)
                    return;

                try
                {
                    IsTappedYes = true;

                    // Lazy query over the loaded rows. It is evaluated once by Any and again by
                    // the foreach, so both see the isselectedrow values as they are at that
                    // moment.
                    var selected_items = viewModel.DataPurchaseRequestItemList.Where(d => d.isselectedrow);

                    // With no ticked rows the voucher details stay untouched, but the finally
                    // block still closes the popup.
                    if (selected_items.Any())
                    {
                        // Existing voucher details are dropped in favour of the selection: the
                        // detail array becomes empty and the bound list is cleared before the
                        // selected items are added back.
                        PurchaseVoucher.purchase_vouchers_details = new Model.purchase_voucher_detail[0];
                        PurchaseVoucherDetailList.Clear();

                        foreach (var item in selected_items)
                        {

                            // Rows without an itemid are skipped silently. Item_Tapped is called
                            // only for rows that point to an item.
                            if (item.itemid.HasValue)
                            {
                                // Builds an item view object mostly from the request row's nested
                                // item. Code, barcode and color come from the row itself, price
                                // starts at zero and the currency is the app default, so prices
                                // are left for later entry.
                                var item_to = new ItemListVir()
                                {
                                    itemid = item.itemid.Value,

                                    costing_sorting_no = item.item.costing_sorting_no,
                                    costing_require_qty = item.item.costing_require_qty,
                                    costing_itemid = item.item.costing_itemid,
                                    parent_require_qty = item.item.parent_require_qty,
                                    parent_itemid = item.item.parent_itemid,
                                    @lock = item.item.@lock,
                                    is_selected_to_print = item.item.is_selected_to_print,
                                    unit = item.item.unit,
                                    item_code = item.item_code,
                                    barcode = item.barcode,
                                    color = item.color,
                                    size = item.item.size,
                                    item_name = item.item.item_name,
                                    item_type = item.item.item_type,
                                    subgroupid = item.item.subgroupid,
                                    groupid = item.item.groupid,
                                    item_subgroup = item.item.item_subgroup,
                                    item_group = item.item.item_group,
                                    has_pro = item.item.has_pro,
                                    pro_type = item.item.pro_type,
                                    pro_value = item.item.pro_value,
                                    expire = item.item.expire,
                                    serial = item.item.serial,
                                    imgurl = item.item.imgurl,
                                    imgsource = item.item.imgurl != null ? Functions.GetFilePathFromLocal(Variables.LocalItemImageUrlFolderName, Path.GetFileNameWithoutExtension(item.item.imgurl) + "_t" + Path.GetExtension(item.item.imgurl)) ?? "noitemimage.png" : "noitemimage.png",
                                    weight = item.item.weight,
                                    isshowimageview = Options.options.SiiMa,
                                    mo = item.item.mo,
                                    currid = Variables.DefaultCurrencyId,

                                    price = decimal.Zero,

                                    package = item.item.package
                                };

                                // Awaited one item at a time, so items are added in list order,
                                // and an exception stops the loop and skips the items that remain.
                                await Item_Tapped(item_to, item);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while adding items is shown to the user instead of being
                    // rethrown. Items already added before the failure stay in the voucher.
                    await AlertDialog.ShowErrorDialog(ex.Message);
                }
                finally
                {
                    // Closes the popup in every case: items added, nothing selected, or an error.
                    // The guard is released only after the close completes.
                    await PopupNavigation.Instance.PopAsync(true);
                    IsTappedYes = false;
                }
            };

            // The save icon is a plain Image, so the tap recognizer is what makes it act as a
            // button.
            toolbaritem_save.GestureRecognizers.Add(tap_gesture_recognizer_save);

            var clear = new Image()
            {
                Source = "clear_select.png",
                HeightRequest = 23,
                WidthRequest = 23
            };
            // The clear icon is visible only while IsSelectedAll is true. The select-all icon
            // below uses the inverse, so exactly one of the two shows at any time.
            clear.SetBinding(Image.IsVisibleProperty, new Binding("IsSelectedAll", source: viewModel));

            var tap_gesture_recognizer_clear = new TapGestureRecognizer();
            // Clear handler. It unticks every loaded row and switches the toolbar back to showing
            // the select-all icon.
            tap_gesture_recognizer_clear.Tapped += async (sd, er) =>
            {
                if (IsTappedClearSelect)
                    return;
                try
                {
                    IsTappedClearSelect = true;
                    // ForEach is the Xamarin.Forms.Internals extension over IEnumerable. Each
                    // row's isselectedrow changes, and the bound checkboxes follow.
                    viewModel.DataPurchaseRequestItemList.ForEach(d => d.isselectedrow = false);
                    viewModel.IsSelectedAll = false;
                }
                catch (Exception ex)
                {
                    await AlertDialog.ShowErrorDialog(ex.Message);
                }
                finally
                {
                    // Released in finally so a failed clear does not leave the icon permanently
                    // unresponsive.
                    IsTappedClearSelect = false;
                }
            };

            clear.GestureRecognizers.Add(tap_gesture_recognizer_clear);

            var select_all = new Image()
            {
                Source = "select_all.png",
                HeightRequest = 25,
                WidthRequest = 25
            };
            // The InverseBoolConverter flips IsSelectedAll, so this icon shows only while not
            // everything is selected.
            select_all.SetBinding(Image.IsVisibleProperty, new Binding("IsSelectedAll", source: viewModel, converter: new Converters.InverseBoolConverter()));

            var tap_gesture_recognizer_select_all = new TapGestureRecognizer();
            // Select-all handler. It ticks every loaded row and sets IsSelectedAll, which swaps
            // the visible icon to clear.
            tap_gesture_recognizer_select_all.Tapped += async (sd, er) =>
            {
                if (IsTappedSelectAll)
                    return;

                try
                {
                    IsTappedSelectAll = true;
                    // Marks only rows that are loaded at this moment. Rows loaded later by a
                    // refresh are not affected by this tap.
                    viewModel.DataPurchaseRequestItemList.ForEach(d => d.isselectedrow = true);
                    viewModel.IsSelectedAll = true;
                }
                catch (Exception ex)
                {
                    await AlertDialog.ShowErrorDialog(ex.Message);
                }
                finally
                {
                    IsTappedSelectAll = false;
                }
            };
            select_all.GestureRecognizers.Add(tap_gesture_recognizer_select_all);

            // EndAndExpand pushes the action icons to the right edge of the toolbar. Of its three
            // children, only two are visible at a time because select_all and clear toggle.
            var stack_btnsave = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children =
                        {
                            select_all,//selectall
                            clear,//clear select
                            toolbaritem_save
                        },
                Spacing = 25,
                Padding = 0
            };

            var icon = new IconView()
            {

                Foreground = Color.White,
                Source = "back.png",
                HeightRequest = 30,
                WidthRequest = 30,
            };
            // Back closes the popup without any guard or save, so ticked rows are not added to the
            // voucher.
            var back_page = new TapGestureRecognizer();
            back_page.Tapped += async (_, s) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
            };
            icon.GestureRecognizers.Add(back_page);

            // Top bar: back icon, the title label and the action icons, on the app's Primary
            // resource color.
            var toolbartop = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["Primary"],
                Children =
                {
                    icon,
                    new Label{Text=AppResources.RequestedItems,FontSize= 18, Style=(Style)Xamarin.Forms.Application.Current.Resources["BoldTextStyle"], TextColor=Color.White, Padding= new Thickness(10,0,0,0) },//name
                    stack_btnsave
                }
            };

            // Header
            var label_itemname = new Label { Text = AppResources.ItemNameUnit, Style = (Style)Xamarin.Forms.Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            // Tablet and mobile header labels are switched by two view-model flags. Each layout
            // shows its own subset of columns, for example item name and unit on tablet and item
            // on mobile.
            label_itemname.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: viewModel));
            var label_item = new Label { Text = AppResources.Item, Style = (Style)Xamarin.Forms.Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            label_item.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleMobileLabel", source: viewModel));
            var label_barcode = new Label { Text = AppResources.Barcode, Style = (Style)Xamarin.Forms.Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            label_barcode.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: viewModel));

            var label_group = new Label { Text = AppResources.Group + "/" + AppResources.SubGroup, Style = (Style)Xamarin.Forms.Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            label_group.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: viewModel));

            var label_remark = new Label { Text = AppResources.Remark, Style = (Style)Xamarin.Forms.Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            label_remark.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: viewModel));

            var label_expecteddate = new Label { Text = "Expected Date", Style = (Style)Xamarin.Forms.Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            // This binding has no explicit source, so it resolves against the inherited
            // BindingContext, which the popup sets to viewModel.
            label_expecteddate.SetBinding(Label.IsVisibleProperty, "IsVisibleTabletLabel");

            var label_expecteddate_remark = new Label { Text = "Expected Date/" + AppResources.Remark, Style = (Style)Xamarin.Forms.Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            label_expecteddate_remark.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleMobileLabel", source: viewModel));

            var label_qty = new Label { Text = AppResources.Qty, Style = (Style)Xamarin.Forms.Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.End };

            // One-row header grid with eight columns. Each label sits in its own column, and the
            // last column is a fixed 70 units for quantity, matching the 70-unit last column of
            // each item row.
            var header = new Grid
            {
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(10, 10, 10, 5),
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions =
                        {
                            new RowDefinition{Height=GridLength.Auto },
                        },
                ColumnDefinitions =
                        {
                             itemunit_cold,
                             pi_multi_cold,
                             barcode_cold,
                             group_cold,
                             remark_cold,
                             pi_cold,
                             expdate_remark_cold,
                             new ColumnDefinition{Width=70 },
                        },
                Children =
                        {
                            {label_itemname,0,0 },
                            {label_item,1,0 },
                            {label_barcode,2,0 },
                            {label_group,3,0 },
                            {label_remark,4,0 },
                            {label_expecteddate,5,0 },
                            {label_expecteddate_remark,6,0 },
                            {label_qty,7,0 }
                        },
            };

            // Wraps the header grid in a frame using the HFrame style from application resources.
            var headerview = new Frame { Style = (Style)Xamarin.Forms.Application.Current.Resources["HFrame"], Content = new StackLayout { Children = { header } } };

            var stack_header = new StackLayout
            {
                Padding = new Thickness(5, 0, 5, 0),
                Spacing = 0,
                Children =
                        {
                           headerview
                        }
            };

            // Item Template 
            var suppliers_template = new DataTemplate(() =>
            {
                // Row template. It is run once per displayed item, and its relative bindings
                // resolve against that item, while the viewModel-sourced bindings toggle tablet
                // and mobile columns. LineHeight 0.6 tightens line spacing when long names wrap.
                var column_itemname = new Label { Style = (Style)Xamarin.Forms.Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.CharacterWrap, LineHeight = 0.6 };
                column_itemname.SetBinding(Label.TextProperty, "itemname");
                var column_itemcode = new Label { Style = (Style)Xamarin.Forms.Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                column_itemcode.SetBinding(Label.TextProperty, "item_code");
                column_itemcode.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: viewModel));
                var column_item_code = new Label { Style = (Style)Xamarin.Forms.Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                column_item_code.SetBinding(Label.TextProperty, "item_code");
                column_item_code.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleMobileLabel", source: viewModel));

                var column_the_itemgroup = new Label { Style = (Style)Xamarin.Forms.Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.CharacterWrap, LineHeight = 0.6 };
                // Dotted path reaches into the row's nested item and group objects.
                column_the_itemgroup.SetBinding(Label.TextProperty, "item.item_group.group_name");
                column_the_itemgroup.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: viewModel));
                var column_itemsubgroup = new Label { Style = (Style)Xamarin.Forms.Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.CharacterWrap, LineHeight = 0.6 };
                column_itemsubgroup.SetBinding(Label.TextProperty, "item.item_subgroup.subgroupname");
                column_itemsubgroup.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: viewModel));
                var column_quantity = new Label { Style = (Style)Xamarin.Forms.Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                // Despite the variable name, this label shows the expected date, formatted with
                // the app's date format.
                column_quantity.SetBinding(Label.TextProperty, "expecteddate", stringFormat: Variables.DateFormat);
                var column_remark = new Label { Style = (Style)Xamarin.Forms.Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                column_remark.SetBinding(Label.TextProperty, "remark");
                column_remark.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: viewModel));

                var column_remark_mobile = new Label { Style = (Style)Xamarin.Forms.Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                column_remark_mobile.SetBinding(Label.TextProperty, "remark");
                column_remark_mobile.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleMobileLabel", source: viewModel));


                var column_required_qty = new Label { Style = (Style)Xamarin.Forms.Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.End };
                // Required quantity is formatted with the decimal format configured in Options.
                column_required_qty.SetBinding(Label.TextProperty, "qty", stringFormat: Options.options.QtDecFormat);



                var check_box = new CheckBox { HorizontalOptions = LayoutOptions.StartAndExpand };
                // CheckBox.IsChecked binds two-way by default, so ticking a row writes back to the
                // item's isselectedrow, which the save handler later reads.
                check_box.SetBinding(CheckBox.IsCheckedProperty, new Binding("isselectedrow"));
                check_box.CheckedChanged += CheckBox_CheckedChanged;

                // Three-row grid per item: name, then code (mobile) or subgroup, then the checkbox
                // in the first column. Row definitions and some column definitions are reused from
                // page fields.
                var row = new Grid
                {
                    Padding = new Thickness(10, 5, 10, 5),
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    BackgroundColor = Color.White,
                    RowDefinitions =
                              {
                                  new RowDefinition{Height=GridLength.Auto},
                                  rowd,
                                  new RowDefinition{Height=GridLength.Auto},
                              },

                    ColumnDefinitions =
                                {
                                      new ColumnDefinition{Width=new GridLength(1.5,GridUnitType.Star)},
                                     barcode_cold,
                                     group_cold ,
                                     remark_cold,
                                     new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)},
                                     new ColumnDefinition{Width=new GridLength(70)},
                                }

                };
                // Row background comes from the item's backgroundcolor property and overrides the
                // White set above.
                row.SetBinding(Grid.BackgroundColorProperty, "backgroundcolor");
                row.Children.Add(column_itemname, 0, 0);
                row.Children.Add(column_item_code, 0, 1);
                row.Children.Add(check_box, 0, 2);

                row.Children.Add(column_itemcode, 1, 0);
                // Tablet code, remark and the mobile remark span several rows so they line up with
                // the stacked cells in the first column.
                Grid.SetRowSpan(column_itemcode, 3);

                row.Children.Add(column_the_itemgroup, 2, 0);
                row.Children.Add(column_itemsubgroup, 2, 1);
                Grid.SetRowSpan(column_itemsubgroup, 2);

                row.Children.Add(column_remark, 3, 0);
                Grid.SetRowSpan(column_remark, 3);

                row.Children.Add(column_quantity, 4, 0);
                row.Children.Add(column_remark_mobile, 4, 1);//remark
                Grid.SetRowSpan(column_remark_mobile, 2);
                row.Children.Add(column_required_qty, 5, 0);

                // Each row is followed by a separator line using the SeparatorLine style.
                var boxview_line = new BoxView() { Style = (Style)Xamarin.Forms.Application.Current.Resources["SeparatorLine"] };

                var stack = new StackLayout
                {
                    Padding = 0,
                    Spacing = 0,
                    Children =
                                {
                                   row,
                                   boxview_line
                                }
                };

                return stack;
            });

            // Stored in a page field so other handlers can reach the list. Single selection routes
            // taps to RequestItemCollectionView_SelectionChanged, separately from the checkboxes.
            PurchaseRequest_CollectionView = new CollectionView
            {
                SelectionMode = SelectionMode.Single,
                ItemTemplate = suppliers_template
            };
            // Relative path, resolved against the popup's BindingContext (viewModel).
            PurchaseRequest_CollectionView.SetBinding(ItemsView.ItemsSourceProperty, "DataPurchaseRequestItemList");
            PurchaseRequest_CollectionView.SelectionChanged += RequestItemCollectionView_SelectionChanged;

            var refreshview = new RefreshView
            {
                Content = PurchaseRequest_CollectionView,
            };
            // Pull-to-refresh runs LoadRequestItemsCommand. The spinner follows IsBusyRequestItems
            // one way, so the view model alone decides when refreshing ends.
            refreshview.SetBinding(RefreshView.CommandProperty, "LoadRequestItemsCommand");
            refreshview.SetBinding(RefreshView.IsRefreshingProperty, "IsBusyRequestItems", BindingMode.OneWay);


            var stack_body = new StackLayout
            {
                Padding = new Thickness(5, 0, 5, 5),
                Spacing = 0,
                Children =
                        {
                            refreshview
                        }
            };
            // Outer white frame that fills the popup and stacks toolbar, header and list
            // vertically.
            var frame = new Frame() { Content = new StackLayout { Children = { toolbartop, stack_header, stack_body } }, BackgroundColor = Color.White, Padding = 0, CornerRadius = 0, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };

            // Tapping the background does not close the popup, so it closes only through the back
            // icon or the save handler.
            var lw = new Rg.Plugins.Popup.Pages.PopupPage
            {
                Content = frame,
                BindingContext = viewModel,
                HasKeyboardOffset = false,
                CloseWhenBackgroundIsClicked = false,
            };

            // Reloads the request items every time the popup appears, including the first showing.
            lw.Appearing += (sd, er) =>
            {
                viewModel.LoadRequestItemsCommand.Execute(null);
            };
            // Pushed without animation, while both close paths pop with animation.
            await PopupNavigation.Instance.PushAsync(lw, false);
            // Cleared once the push has completed, so the guard covers opening only and does not
            // stay set while the popup is on screen.
            IsOpenedRequestItems = false;
        }

    }
}
