/*
 * Builds the delivery-order balance section of a customer dashboard page in code, as a header row
 * of column titles above a pull-to-refresh list whose rows use the same four-column grid. The
 * header and row template bind barcode and subgroup visibility to IsVisibleTabletLabel, and a
 * second item-code label to IsVisibleMobileLabel, so the layout can switch between a wide and a
 * narrow form. FilterDeliverOrderData rebuilds DeliveryItemBalanceList from
 * AllDeliveryItemBalanceList by totalling balances per item and adding display fields from the
 * item and subgroup dictionaries. It keeps only the totals that match SelectedStockRemainingType.
 * Two small helpers recolor a tab's underline BoxView and Label for its selected and unselected
 * states.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class SaleCustomerDashboardDetailPage : ContentPage
    {
        /// <summary>
        /// Adds one framed row of column headings to headerLayout; the balance heading is
        /// end-aligned to sit over the end-aligned balance values in the list.
        /// </summary>
        void InitializeDeliveryOrderHeader()
        {
            var item = new Label { Text = RalriVio.Resources.AppResources.ItemNameUnit, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            var barcode = new Label { Text = RalriVio.Resources.AppResources.Barcode, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            // The binding path resolves against the page's BindingContext, so these headings show
            // or hide together with the matching body columns.
            barcode.SetBinding(IsVisibleProperty, nameof(IsVisibleTabletLabel));

            var subgroup = new Label { Text = RalriVio.Resources.AppResources.SubGroup, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            subgroup.SetBinding(IsVisibleProperty, nameof(IsVisibleTabletLabel));

            var balance = new Label { Text = RalriVio.Resources.AppResources.ItemBalance, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.End };
            // Columns are 2* for the name, two cold columns for barcode and subgroup, and 1* for
            // the balance, the same order the row template uses, so headings line up with values.
            var grid1 = new Grid
            {
                ColumnSpacing = 5,
                RowSpacing = 0,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(10, 10, 10, 5),
                RowDefinitions =
                {
                    new RowDefinition{Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{Width=new GridLength(2,GridUnitType.Star)},cold,cold,
                    new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star) }
                }
            };
            grid1.Children.Add(item, 0, 0);
            grid1.Children.Add(barcode, 1, 0);
            grid1.Children.Add(subgroup, 2, 0);
            grid1.Children.Add(balance, 3, 0);

            var frame = new Frame
            {
                Style = (Style)Application.Current.Resources["HFrame"],
                Content = new StackLayout
                {
                    Children =
                    {
                       grid1
                    }
                }

            };
            headerLayout.Children.Add(frame);
        }

        void InitializeDeliveryOrderBody()
        {

            // Each row is a grid plus a separator line; the template runs only when rows are
            // created, which is after collectionView is assigned below, so the bindings that use
            // it as a source find it set.
            var dataTemplate = new DataTemplate(() =>
            {
                var itemname = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                itemname.SetBinding(Label.TextProperty, "item_d_name");
                var code = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                code.SetBinding(Label.TextProperty, "item_code");
                // Inside a row the BindingContext is the balance item, so the page-level
                // visibility flags are reached through the collection view's own BindingContext
                // instead.
                code.SetBinding(IsVisibleProperty, new Binding("BindingContext." + nameof(IsVisibleTabletLabel), source: collectionView));
                var codei = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                codei.SetBinding(Label.TextProperty, "item_code");
                // codei shows the same item_code as code, but under the item name in row 1, bound
                // to the mobile flag instead of the tablet flag.
                codei.SetBinding(IsVisibleProperty, new Binding("BindingContext." + nameof(IsVisibleMobileLabel), source: collectionView));
                var subg = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                subg.SetBinding(Label.TextProperty, "subgroupname");
                subg.SetBinding(IsVisibleProperty, new Binding("BindingContext." + nameof(IsVisibleTabletLabel), source: collectionView));
                var balance = new HideEmptyLabel
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.End
                };
                // The balance text is formatted with the quantity format from Options.options.
                balance.SetBinding(Label.TextProperty, "stock_balance", stringFormat: Options.options.QtDecFormat);
                var grid1 = new Grid
                {
                    ColumnSpacing = 5,
                    RowSpacing = 0,
                    Padding = new Thickness(10, 5, 10, 5),
                    RowDefinitions =
                    {
                        new RowDefinition{Height=GridLength.Auto},
                        rowd
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition{Width=new GridLength(2,GridUnitType.Star)},cold,cold,
                        new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star) }
                    }
                };
                grid1.Children.Add(itemname, 0, 0);
                // Row 1 of column 0 holds the item code beneath the name.
                grid1.Children.Add(codei, 0, 1);
                grid1.Children.Add(code, 1, 0);
                grid1.Children.Add(subg, 2, 0);
                grid1.Children.Add(balance, 3, 0);
                var deli = new BoxView { Style = (Style)Application.Current.Resources["SeparatorLine"] };
                var layout = new StackLayout { Padding = 0, Spacing = 0, Children = { grid1, deli } };
                return layout;
            });
            collectionView = new CollectionView
            {
                SelectionMode = SelectionMode.None,
                ItemTemplate = dataTemplate
            };
            // The list shows DeliveryItemBalanceList, which FilterDeliverOrderData clears and
            // refills.
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, nameof(DeliveryItemBalanceList));

            RefreshView refreshView = new RefreshView
            {
                Content = collectionView
            };
            // Pulling to refresh runs LoadItemsCommand, and the TwoWay binding lets the gesture
            // write IsRefreshing back to the bound property.
            refreshView.SetBinding(RefreshView.CommandProperty, nameof(LoadItemsCommand));
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, nameof(IsRefreshing), BindingMode.TwoWay);
            bodyLayout.Children.Add(refreshView);
        }

        /// <summary>
        /// Works from AllDeliveryItemBalanceList and the two dictionaries, so it needs the balance
        /// rows loaded before it is called.
        /// </summary>
        async Task FilterDeliverOrderData()
        {
            // The list is cleared before the awaits, so it stays empty until the new rows are
            // added at the end.
            DeliveryItemBalanceList.Clear();
            var item_dict = await DataManager.GetItemDictionary();
            var dict = await DataManager.GetItemSubGroupDictionary();
            List<ItemBalanceRemaining> itemBalanceRemainingListNew = new List<ItemBalanceRemaining>();
            // Rows are totalled per itemid; for example two rows for one item with balances 4 and
            // -1 become a single entry of 3.
            foreach (var g in AllDeliveryItemBalanceList.GroupBy(bal => bal.itemid, (key, g) => new { key, values = g }))
            {
                ItemBalanceRemaining newBalance = new ItemBalanceRemaining
                {
                    itemid = g.key,
                    stock_balance = g.values.Sum(d => d.stock_balance)
                };
                // Items missing from the item dictionary, or with a null entry, are dropped
                // entirely.
                if (item_dict.ContainsKey(newBalance.itemid))
                {
                    ItemSync itemSync = item_dict[newBalance.itemid];
                    if (itemSync != null)
                    {
                        newBalance.item_d_name = Functions.GenerateItemName(itemSync.item_name, itemSync.unit, itemSync.color, itemSync.size);
                        newBalance.item_code = itemSync.item_code;
                        if (itemSync.subgroupid.HasValue)
                        {
                            if (dict.ContainsKey(itemSync.subgroupid.Value))
                            {
                                // subgroupname stays unset when the item has no subgroup id or the
                                // id is not in the dictionary, and becomes empty when the entry is
                                // null.
                                newBalance.subgroupname = dict[itemSync.subgroupid.Value]?.subgroupname ?? "";
                            }
                        }
                        // Receivable shows only net negative balances, flipped to positive for
                        // display; for example rows of -3 and -2 sum to -5 and show as 5.
                        if (SelectedStockRemainingType == StockRemainingType.Receivable && newBalance.stock_balance < 0)
                        {
                            newBalance.stock_balance = Math.Abs(newBalance.stock_balance);
                            itemBalanceRemainingListNew.Add(newBalance);
                        }
                        else if (SelectedStockRemainingType == StockRemainingType.Payable && newBalance.stock_balance > 0)
                        {

                            // Payable keeps positive totals unchanged; a total of exactly zero
                            // matches neither branch and is never listed.
                            itemBalanceRemainingListNew.Add(newBalance);
                        }
                    }
                }
            }
            // The filtered rows are added in one AddRange call marked as an Add action.
            DeliveryItemBalanceList.AddRange(itemBalanceRemainingListNew, NotifyCollectionChangedAction.Add);
        }

        /// <summary>
        /// Marks an option as selected with a white underline and white label text.
        /// </summary>
        void ChangeSelectedOptionUI(BoxView boxView, Label label)
        {
            boxView.BackgroundColor = Color.White;
            label.TextColor = Color.White;
        }

        /// <summary>
        /// Resets an option to the Primary resource color for the BoxView and black label text.
        /// </summary>
        void ChangeUnSelectedOptionUI(BoxView boxView, Label label)
        {
            boxView.BackgroundColor = (Color)Application.Current.Resources["Primary"];
            label.TextColor = Color.Black;
        }
    }
}
