/*
 * Builds a full-screen popup in code that lists purchase request items with checkboxes, and copies
 * the checked items into the page's warehouse transfer details. The page is the popup's binding
 * context. The item list, refresh state, selection flags and tablet/mobile label visibility all
 * come from the page's own properties. Items load through LoadRequestItemsCommand when the popup
 * appears. Select-all and clear-select set the isselectedrow flag on every loaded row, and set the
 * IsSelectedAll flag that decides which of those two icons shows. Save rebuilds
 * WarehouseTransferDetailList from the checked rows and closes the popup; back closes it with no
 * changes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using RalriVio.Controls;
using RalriVio.Converters;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.ViewModels;
using RalriVio.Views;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class WarehouseTransferDetailPage : ContentPage
    {
        /// <summary>
        /// Returns once the popup has been pushed, not when it closes. The tap handlers built here
        /// close the popup later, using PopupNavigation.
        /// </summary>
        async Task OpenPurchaseRequestItemsPopup()
        {
            // IsOpenedRequestItems is raised before any view is built and lowered only after
            // PushAsync returns, so a call made during that window returns at once.
            if (IsOpenedRequestItems) return;


            IsOpenedRequestItems = true;
            // Each opening starts with IsSelectedAll false, so the select-all icon shows and the
            // clear-select icon is hidden until select-all is tapped.
            IsSelectedAll = false;
            var imgsave = new Image
            {
                Source = "save.png",
                HeightRequest = 30,
                WidthRequest = 30
            };

            var imgSaveTapGestureRecognizer = new TapGestureRecognizer();
            imgSaveTapGestureRecognizer.Tapped += async (sd, er) =>
             {
                 // IsTappedYes drops repeated taps while a save runs. It is cleared in finally
                 // only after PopAsync has finished, so a second tap cannot start another rebuild
                 // or another pop.
                 if (IsTappedYes) return;
                 try
                 {
                     IsTappedYes = true;
                     // Where is lazy, so the filter runs once for Any and again for the foreach.
                     // Both passes read the current isselectedrow values.
                     var datalist = DataPurchaseRequestItemList.Where(d => d.isselectedrow);
                     // With nothing checked, the existing detail array and list are left as they
                     // were, and the finally block still closes the popup.
                     if (datalist.Any())
                     {
                         // Both the detail array and the list are reset, so save replaces the
                         // earlier transfer lines with the checked rows rather than appending to
                         // them.
                         WarehouseTransfer.detail = new Model.warehouse_transfer_detail[0];
                         WarehouseTransferDetailList.Clear();
                         foreach (var s in datalist)
                         {
                             // Checked rows with no itemid are skipped and produce no detail line.
                             if (s.itemid.HasValue)
                             {

                                 // detailno continues from the highest number already in the list.
                                 // Because the list was just cleared, checked rows A, B, C get 1,
                                 // 2, 3 in the order DataPurchaseRequestItemList yields them. The
                                 // remark always starts empty; barcode, color and size are read
                                 // through s.item.
                                 var tmp = new WarehouseTransferDetail
                                 {
                                     stocktransferid = WarehouseTransfer.stocktransferid,
                                     itemid = s.itemid,
                                     item_name = s.item_name,
                                     item_code = s.item_code,
                                     barcode = s.item.barcode,
                                     color = s.item.color,
                                     size = s.item.size,
                                     qty = s.qty,
                                     prdid = s.prdid,
                                     item = s.item,
                                     remark = "",
                                     detailno = WarehouseTransferDetailList.Count > 0 ? WarehouseTransferDetailList.Max(v => v.detailno) + 1 : 1
                                 };
                                 WarehouseTransferDetailList.Add(tmp);
                                 // CalculateListNo runs after each single add, not once after the
                                 // loop, so it sees the list at every size along the way.
                                 CalculateListNo();
                             }
                         }
                     }
                 }
                 catch (Exception ex)
                 {
                     // Any exception thrown while building the lines is shown as an error dialog,
                     // and then the finally block closes the popup.
                     await AlertDialog.ShowErrorDialog(ex.Message);
                 }
                 finally
                 {
                     // Closing happens in finally, so the popup goes away on success, on an empty
                     // selection and after an error alike.
                     await PopupNavigation.Instance.PopAsync();
                     IsTappedYes = false;
                 }
             };

            imgsave.GestureRecognizers.Add(imgSaveTapGestureRecognizer);

            var imgclearselect = new Image
            {
                Source = "clear_select.png",
                HeightRequest = 23,
                WidthRequest = 23
            };

            // Shown only while IsSelectedAll is true. The select-all icon below binds the same
            // flag through InverseBoolConverter, so one of the two icons shows at a time.
            imgclearselect.SetBinding(IsVisibleProperty, new Binding(nameof(IsSelectedAll), source: this));

            var imgclearselectTapGestureRecognizer = new TapGestureRecognizer();
            imgclearselectTapGestureRecognizer.Tapped += async (sd, er) =>
             {
                 // Same re-entry guard as save, but with its own flag, so a running save does not
                 // block this icon.
                 if (IsTappedClearSelect) return;
                 try
                 {
                     IsTappedClearSelect = true;
                     // Clears only the rows currently loaded in DataPurchaseRequestItemList. Each
                     // row's checkbox is bound to isselectedrow.
                     DataPurchaseRequestItemList.ForEach(d => d.isselectedrow = false);
                     IsSelectedAll = false;
                 }
                 catch (Exception ex)
                 {
                     await AlertDialog.ShowErrorDialog(ex.Message);
                 }
                 finally
                 {
                     IsTappedClearSelect = false;
                 }
             };

            imgclearselect.GestureRecognizers.Add(imgclearselectTapGestureRecognizer);

            var imgselectall = new Image
            {
                Source = "select_all.png",
                HeightRequest = 25,
                WidthRequest = 25
            };
            // Inverse of the clear-select binding. Tapping one icon flips IsSelectedAll, which
            // hides that icon and shows the other.
            imgselectall.SetBinding(IsVisibleProperty, new Binding(nameof(IsSelectedAll), source: this, converter: new InverseBoolConverter()));
            var imgselectallTapGestureRecognizer = new TapGestureRecognizer();
            imgselectallTapGestureRecognizer.Tapped += async (sd, er) =>
            {
                if (IsTappedSelectAll) return;
                try
                {
                    IsTappedSelectAll = true;
                    // Checks every loaded row, then sets IsSelectedAll so the icon pair swaps to
                    // clear-select.
                    DataPurchaseRequestItemList.ForEach(d => d.isselectedrow = true);
                    IsSelectedAll = true;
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
            imgselectall.GestureRecognizers.Add(imgselectallTapGestureRecognizer);

            // Icons run left to right as select-all, clear-select, save. EndAndExpand pushes them
            // to the right end of the title bar.
            var stklisttemplateaction = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children =
                  {
                      imgselectall,
                      imgclearselect,
                      imgsave
                  },
                Spacing = 25,
                Padding = 0
            };

            var imgback = new IconView
            {
                Foreground = Color.White,
                Source = "back.png",
                HeightRequest = 30,
                WidthRequest = 30
            };
            var imgbackTapGestureRecognizer = new TapGestureRecognizer();
            imgbackTapGestureRecognizer.Tapped += async (sd, er) =>
            {
                // Back only pops the popup. Nothing is copied, and the rows' checks are left as
                // they are.
                await PopupNavigation.Instance.PopAsync();
            };

            imgback.GestureRecognizers.Add(imgbackTapGestureRecognizer);
            var stktitle = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = (Color)Application.Current.Resources["Primary"],
                Children =
                {
                     imgback,
                     new Label {
                           Text = AppResources.RequestedItems,
                           Style = (Style)Application.Current.Resources["BoldTextStyle"],
                           FontSize =18,
                           TextColor = Color.White,
                           Padding = new Thickness(10,0,0,0)
                     }
                }
            };
            // Added after the back icon and the title label, so the action icons sit to their
            // right.
            stktitle.Children.Add(stklisttemplateaction);

            var lbitem = new Label { Text = AppResources.ItemNameUnit, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            // Header labels bound to IsVisibleTabletLabel form the wide layout and those bound to
            // IsVisibleMobileLabel the compact one. Each label has its own grid column.
            lbitem.SetBinding(IsVisibleProperty, new Binding(nameof(IsVisibleTabletLabel), source: this));
            var lbitem_mobile = new Label { Text = AppResources.Item, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            lbitem_mobile.SetBinding(IsVisibleProperty, new Binding(nameof(IsVisibleMobileLabel), source: this));
            var lbbarcode = new Label { Text = AppResources.Barcode, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            lbbarcode.SetBinding(IsVisibleProperty, new Binding(nameof(IsVisibleTabletLabel), source: this));
            var lbgroup = new Label { Text = AppResources.Group + "/" + AppResources.SubGroup, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            lbgroup.SetBinding(IsVisibleProperty, new Binding(nameof(IsVisibleTabletLabel), source: this));
            var lbremark = new Label { Text = AppResources.Remark, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            lbremark.SetBinding(IsVisibleProperty, new Binding(nameof(IsVisibleTabletLabel), source: this));
            var exprmk = new Label { Text = "Expected Date", Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            // Unlike its siblings, this binding has no explicit source. It resolves through the
            // inherited binding context, which the PopupPage below sets to this page, so it reads
            // the same IsVisibleTabletLabel property.
            exprmk.SetBinding(IsVisibleProperty, nameof(IsVisibleTabletLabel));

            var exprmkremark = new Label { Text = "Expected Date/" + AppResources.Remark, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            exprmkremark.SetBinding(IsVisibleProperty, new Binding(nameof(IsVisibleMobileLabel), source: this));

            var lbqty = new Label { Text = AppResources.Qty, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.End };


            // The header grid has eight columns, one per header label. The barcode_cold,
            // group_cold and remark_cold instances added here are also added to every row grid in
            // the template below.
            var lh = new Grid
            {
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(10, 10, 10, 5),
                RowSpacing = 0,
                ColumnSpacing = 0
            };

            lh.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            lh.ColumnDefinitions.Add(itemunit_cold);
            lh.ColumnDefinitions.Add(pi_multi_cold);
            lh.ColumnDefinitions.Add(barcode_cold);
            lh.ColumnDefinitions.Add(group_cold);
            lh.ColumnDefinitions.Add(remark_cold);
            lh.ColumnDefinitions.Add(pi_cold);
            lh.ColumnDefinitions.Add(expdate_remark_cold);
            // A fixed 70-unit quantity column, matching the last column of each row grid, so the
            // right-aligned Qty header sits above the right-aligned values.
            lh.ColumnDefinitions.Add(new ColumnDefinition { Width = 70 });

            lh.Children.Add(lbitem, 0, 0);
            lh.Children.Add(lbitem_mobile, 1, 0);
            lh.Children.Add(lbbarcode, 2, 0);
            lh.Children.Add(lbgroup, 3, 0);
            lh.Children.Add(lbremark, 4, 0);
            lh.Children.Add(exprmk, 5, 0);
            lh.Children.Add(exprmkremark, 6, 0);
            lh.Children.Add(lbqty, 7, 0);

            var framelh = new Frame
            {
                Style = (Style)Application.Current.Resources["HFrame"],
                Content = new StackLayout
                {
                    Children = {
                                lh
                            }
                }
            };

            var stklh = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(5, 0, 5, 0),
                Children = {
                                framelh
                            }
            };

            // The template runs once per realized row. Inside it, `this` is still the page, so
            // bindings with source: this read page properties, while bindings without a source
            // read the row item.
            var itemTemplate = new DataTemplate(() =>
            {
                var lbitemname = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineHeight = 0.6, LineBreakMode = LineBreakMode.CharacterWrap };
                lbitemname.SetBinding(Label.TextProperty, "itemname");
                var lbitemcode = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                lbitemcode.SetBinding(Label.TextProperty, "item_code");
                // The item code appears twice: this tablet copy spans column 1, and a mobile copy
                // sits under the name in column 0. The visibility flags pick which copy shows.
                lbitemcode.SetBinding(IsVisibleProperty, new Binding(nameof(IsVisibleTabletLabel), source: this));
                var lbitemcode_mobile = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                lbitemcode_mobile.SetBinding(Label.TextProperty, "item_code");
                lbitemcode_mobile.SetBinding(IsVisibleProperty, new Binding(nameof(IsVisibleMobileLabel), source: this));
                var lbfgroup = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineHeight = 0.6, LineBreakMode = LineBreakMode.CharacterWrap };
                // A nested path through item and item_group, so the group name comes from the
                // row's related item rather than from the row itself.
                lbfgroup.SetBinding(Label.TextProperty, "item.item_group.group_name");
                lbfgroup.SetBinding(IsVisibleProperty, new Binding(nameof(IsVisibleTabletLabel), source: this));
                var lbsgroup = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineHeight = 0.6, LineBreakMode = LineBreakMode.CharacterWrap };
                lbsgroup.SetBinding(Label.TextProperty, "item.item_subgroup.subgroupname");
                lbsgroup.SetBinding(IsVisibleProperty, new Binding(nameof(IsVisibleTabletLabel), source: this));
                var lbexpected = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                // The date and quantity texts use the app-wide formats Variables.DateFormat and
                // Options.options.QtDecFormat.
                lbexpected.SetBinding(Label.TextProperty, "expecteddate", stringFormat: Variables.DateFormat);
                var lbremark_tablet = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                lbremark_tablet.SetBinding(Label.TextProperty, "remark");
                lbremark_tablet.SetBinding(IsVisibleProperty, new Binding(nameof(IsVisibleTabletLabel), source: this));
                var lbremark_mobile = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                lbremark_mobile.SetBinding(Label.TextProperty, "remark");
                lbremark_mobile.SetBinding(IsVisibleProperty, new Binding(nameof(IsVisibleMobileLabel), source: this));

                var lbqty_value = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.End };
                lbqty_value.SetBinding(Label.TextProperty, "qty", stringFormat: Options.options.QtDecFormat);

                var chkk = new CheckBox { HorizontalOptions = LayoutOptions.StartAndExpand };
                // CheckBox.IsChecked binds two-way by default, so ticking a box writes
                // isselectedrow back to the row that the save handler filters on.
                chkk.SetBinding(CheckBox.IsCheckedProperty, nameof(PurchaseRequestItem.isselectedrow));
                // Every row's checkbox reports to CheckBox_CheckedChanged. This includes changes
                // that arrive through the binding from select-all and clear-select.
                chkk.CheckedChanged += CheckBox_CheckedChanged;
                var gd = new Grid
                {
                    Padding = new Thickness(10, 5, 10, 5),
                    BackgroundColor = Color.White,
                    RowSpacing = 0,
                    ColumnSpacing = 0
                };
                // Once the binding resolves, the row background comes from the item's
                // backgroundcolor, replacing the white set just above.
                gd.SetBinding(VisualElement.BackgroundColorProperty, "backgroundcolor");
                gd.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // The middle row's height comes from rowd, the same instance added to every row
                // grid.
                gd.RowDefinitions.Add(rowd);
                gd.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Six columns: the item column (1.5 star), the three columns shared with the
                // header, an expected-date/remark column (1 star) and the fixed 70-unit quantity
                // column.
                gd.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });
                gd.ColumnDefinitions.Add(barcode_cold);
                gd.ColumnDefinitions.Add(group_cold);
                gd.ColumnDefinitions.Add(remark_cold);
                gd.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                gd.ColumnDefinitions.Add(new ColumnDefinition { Width = 70 });

                // Column 0 stacks the name, the mobile item code and the checkbox in rows 0 to 2.
                gd.Children.Add(lbitemname, 0, 0);
                gd.Children.Add(lbitemcode_mobile, 0, 1);
                gd.Children.Add(chkk, 0, 2);

                gd.Children.Add(lbitemcode, 1, 0);
                // The tablet item code spans all three rows of column 1.
                Grid.SetRowSpan(lbitemcode, 3);

                gd.Children.Add(lbfgroup, 2, 0);
                gd.Children.Add(lbsgroup, 2, 1);
                // The group name takes row 0, and the subgroup spans rows 1 and 2 below it.
                Grid.SetRowSpan(lbsgroup, 2);

                gd.Children.Add(lbremark_tablet, 3, 0);
                // The tablet remark fills all of column 3, while the mobile remark shares column 4
                // with the expected date.
                Grid.SetRowSpan(lbremark_tablet, 3);

                gd.Children.Add(lbexpected, 4, 0);
                gd.Children.Add(lbremark_mobile, 4, 1);
                Grid.SetRowSpan(lbremark_mobile, 2);

                gd.Children.Add(lbqty_value, 5, 0);


                var sep = new BoxView
                {
                    Style = (Style)Application.Current.Resources["SeparatorLine"]
                };

                var ss = new StackLayout();
                ss.Children.Add(gd);
                ss.Children.Add(sep);
                ss.Padding = 0;
                ss.Spacing = 0;
                return ss;

            });

            // This field is replaced on every opening. Single selection is reported to
            // CollectionView_SelectionChanged.
            PurchaseRequest_CollectionView = new CollectionView { SelectionMode = SelectionMode.Single, ItemTemplate = itemTemplate };

            // A path-only binding, resolved against the popup's binding context, which is this
            // page.
            PurchaseRequest_CollectionView.SetBinding(ItemsView.ItemsSourceProperty, "DataPurchaseRequestItemList");
            PurchaseRequest_CollectionView.SelectionChanged += CollectionView_SelectionChanged;

            var refreshView = new RefreshView { Content = PurchaseRequest_CollectionView };
            // Pulling down the list runs the same LoadRequestItemsCommand that fires when the
            // popup appears.
            refreshView.SetBinding(RefreshView.CommandProperty, "LoadRequestItemsCommand");
            // OneWay: the spinner follows IsBusyRequestItems, but a pull that sets IsRefreshing on
            // the view is not written back into IsBusyRequestItems.
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsBusyRequestItems", BindingMode.OneWay);

            var stkcontentlist = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(5, 0, 5, 5),
                Children =
                {
                    refreshView
                }
            };


            var frmData = new StackLayout
            {
                Children = {
                                stktitle,
                                stklh,
                                stkcontentlist
                    }
            };
            var frm = new Frame
            {
                BackgroundColor = Color.White,
                Content = frmData,
                Padding = 0,
                CornerRadius = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // With CloseWhenBackgroundIsClicked false, only the back and save icons close the
            // popup. Setting BindingContext to this is what every path-only binding above resolves
            // against.
            var page = new PopupPage
            {
                Content = frm,
                BindingContext = this,
                HasKeyboardOffset = false,
                CloseWhenBackgroundIsClicked = false
            };

            // Runs each time the popup appears, not only when it is first built.
            page.Appearing += (sd, er) =>
            {
                LoadRequestItemsCommand.Execute(null);
            };
            // The popup is pushed without animation.
            await PopupNavigation.Instance.PushAsync(page, false);
            // Lowered as soon as the push completes, while the popup is still on screen.
            IsOpenedRequestItems = false;
        }
    }
}
