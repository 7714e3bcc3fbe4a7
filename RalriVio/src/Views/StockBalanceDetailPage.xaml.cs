/*
 * Shows the stock detail of one item whose id arrives as a navigation query value, and rebuilds
 * its product-code or expiry-balance list each time the page appears. OnAppearing calls
 * GetRequiredData, which reads the user's default warehouse, then loads the item from the server
 * or, when not connected, from the local store. With a server connection it also fetches the
 * item's group, subgroup and prices, plus product codes for serial items and expiry balances for
 * expiry-tracked items in that warehouse. After removing any views left from a previous load, it
 * calls InitializeHeader and InitializeBody, which build a header frame and a CollectionView whose
 * bindings resolve against the page itself as BindingContext.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using APIAccess;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(ItemId), nameof(ItemId))]
    public partial class StockBalanceDetailPage : ContentPage
    {
        /// <summary>
        /// Created by InitializeHeader and kept so the next load can find and remove its enclosing
        /// frame; null when no header is shown.
        /// </summary>
        Grid headerGrid;
        /// <summary>
        /// The list that InitializeBody adds to bodyLayout, kept so a reload can remove it before
        /// building a new one.
        /// </summary>
        CollectionView collectionView;
        private string itemId;
        private Item item;
        private Warehouse current_warehouse;
        private List<Model.report.item_expire_balance> item_Expire_Balances;
        private List<string> item_Product_Codes;
        /// <summary>
        /// Height requested for the code or expiry list, at 45 units per row of whichever list was
        /// assigned last.
        /// </summary>
        private decimal proCodeExpireListHeight;

        /// <summary>
        /// Set from the navigation query and must parse as a Guid, because GetRequiredData calls
        /// Guid.Parse on it and a bad value ends in the error dialog.
        /// </summary>
        public String ItemId
        {
            get { return itemId; } 
            set
            {
                itemId = value;
                OnPropertyChanged(nameof(ItemId));
            }
        }
        public Item Item
        {
            get { return item; }
            set
            {
                item = value;
                OnPropertyChanged(nameof(Item));
            }
        }

        public Warehouse Current_Warehouse
        {
            get { return current_warehouse; }
            set 
            {
                current_warehouse = value;
                OnPropertyChanged(nameof(Current_Warehouse));
            }
        }

        public List<Model.report.item_expire_balance> Item_Expire_Balances
        {
            get { return item_Expire_Balances; }
            set
            {
                item_Expire_Balances = value;
                // Assigning a list also resizes the bound CollectionView: for example, 4 expiry
                // rows give a height of 180. The value must not be null, because Count is read
                // here.
                ProCodeExpireListHeight = 45 * item_Expire_Balances.Count;
                OnPropertyChanged(nameof(Item_Expire_Balances));
            }
        }

        public List<string> Item_Product_Codes
        {
            get { return item_Product_Codes; }
            set
            {
                item_Product_Codes = value;
                // This overwrites any height set from the expiry list, so whichever list is
                // assigned last decides the height; 3 codes give 135.
                ProCodeExpireListHeight = 45* item_Product_Codes.Count;
                OnPropertyChanged(nameof(Item_Product_Codes));
            }
        }
        public decimal ProCodeExpireListHeight
        {
            get { return proCodeExpireListHeight; }
            set 
            {
                proCodeExpireListHeight = value;
                OnPropertyChanged(nameof(ProCodeExpireListHeight));
            }
        }

        /// <summary>
        /// Both lists start empty so the Count checks in GetRequiredData work even when no server
        /// data is fetched, and the height starts at 0. BindingContext is the page itself, so
        /// bindings by property name such as Item_Product_Codes resolve here.
        /// </summary>
        public StockBalanceDetailPage()
        {
            InitializeComponent();
            Item_Expire_Balances = new List<Model.report.item_expire_balance>();
            Item_Product_Codes = new List<string>();
            Title = AppResources.StockBalanceDetail;
            BindingContext = this;
        }

        /// <summary>
        /// The loading indicator is hidden in finally, so it is cleared after the early return for
        /// a missing item and after any exception, whose message is shown in an error dialog.
        /// </summary>
        private async Task GetRequiredData()
        {
            try
            {
                await AlertDialog.ShowLoading(AppResources.Loading);
                // The warehouse is only loaded when the user has a default warehouse; the server
                // branch below fetches codes and expiry rows only when a warehouse is loaded.
                if(Variables.CurrentUser.default_warehouseid!= null)
                {
                    // The Guid.Empty fallback only satisfies the non-nullable parameter, since the
                    // surrounding check already excludes null.
                    Current_Warehouse =await ObjectDataManager.GetWarehouse(Variables.CurrentUser.default_warehouseid??Guid.Empty);
                }
                if (await Functions.IsConnectedWithServer())
                {
                    // Guid.Parse throws on a value that is not a Guid, which lands in the catch
                    // block below.
                    var item_model = await APIAccess.item.GetAsync(Guid.Parse(ItemId));
                    // The API model is converted to the app's Item type, and assigning through the
                    // property raises change notification for bindings.
                    Item = item_model != null ? item_model.ToDerived<Model.item, Item>() : null;
                    if (item != null)
                    {
                        if (item.groupid != null)
                        {
                            // Group, subgroup and prices are attached to the same object the page
                            // shows, so they are loaded before slItemInfoView receives it.
                            item.item_group = await ObjectDataManager.GetItemGroup(item.groupid ?? Guid.Empty);
                        }
                        if(item.subgroupid != null)
                        {
                            item.item_subgroup = await ObjectDataManager.GetItemSubGroup(item.subgroupid ?? Guid.Empty);
                        }

                        var item_prices = await ObjectDataManager.GetItemPriceByItem(item.itemid);
                        if(item_prices != null)
                        {
                            item.item_prices = item_prices.ToArray();
                        }
                    }
                    // Product codes are only requested for serial items, and only when a warehouse
                    // was loaded above.
                    if(Item != null && Item.serial && Current_Warehouse != null)
                    {
                        var item_product_codes = await APIAccess.report.Get_Product_Code_By_Item_Warehouse(Item.itemid, Current_Warehouse.warehouseid);
                        // A null reply is stored as an empty list so the Count checks stay valid.
                        Item_Product_Codes = item_product_codes != null ? item_product_codes.ToList() : new List<string>();
                    }
                    if(Item != null && Item.expire && Current_Warehouse != null)
                    {
                        var item_expires = await APIAccess.report.Get_Item_Expire_By_Item_Warehouse(Item.itemid, Current_Warehouse.warehouseid);
                        // Because this assignment comes after the product codes, an item that is
                        // both serial and expiry-tracked ends with the height of the expiry list,
                        // which is also the list the body shows.
                        Item_Expire_Balances = item_expires != null ? item_expires.ToList() : new List<Model.report.item_expire_balance>();
                    }
                    // The section holding the list becomes visible when either list has rows.
                    if (Item_Product_Codes.Count > 0 || Item_Expire_Balances.Count > 0)
                    {
                        slProCodeExpire.IsVisible = true;
                    }
                }
                else
                {
                    // Offline, only the item is read from the local store; group, prices, codes
                    // and expiry rows are not fetched in this branch, so the lists keep their
                    // earlier contents.
                    Item = await ObjectDataManager.GetItem(Guid.Parse(ItemId));
                }

                if (Item == null)
                {
                    await AlertDialog.ShowInformationDialog("No item found.");
                    return;
                }
                slItemInfoView.Item = Item;
                // Header and body are built on every load; OnAppearing runs again each time the
                // page reappears, so the previous frame and list are removed first.
                if (headerGrid != null)
                {
                    // The header grid sits in a StackLayout inside a Frame, so its grandparent is
                    // the frame that InitializeHeader added to headerLayout.
                    headerLayout.Children.Remove((View)headerGrid.Parent.Parent);
                    headerGrid = null;
                }
                if (collectionView != null)
                {
                    bodyLayout.Children.Remove(collectionView);
                    collectionView = null;
                }
                // Items that are neither serial nor expiry-tracked get no header and no list.
                if (Item.serial || Item.expire)
                {
                    InitializeHeader();
                    InitializeBody();
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                await AlertDialog.HideLoading();
            }
        }
        /// <summary>
        /// Builds a one-column product-code header for serial-only items, or a two-column
        /// expiry-date and quantity header for expiry items, and wraps it in a styled frame. Relies
        /// on Item being non-null and on the style keys being present in the application resources.
        /// </summary>
        private void InitializeHeader()
        {
            headerGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(10, 10, 10, 5)
            };

            if (Item.serial && !Item.expire)
            {
                Label lbl_ProCode = new Label()
                {
                    Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                    Text = AppResources.ProductCode,
                    HorizontalTextAlignment = TextAlignment.Start,
                };
                headerGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                headerGrid.Children.Add(lbl_ProCode, 0, 0);
            }
            // When an item is both serial and expiry-tracked, only this expiry header is built,
            // matching the body list.
            if (Item.expire)
            {
                Label lbl_Expire = new Label()
                {
                    Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                    Text = AppResources.ExpireDate,
                    HorizontalTextAlignment = TextAlignment.Start,
                };
                Label lbl_Balance = new Label()
                {
                    Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                    Text = AppResources.Quantity,
                    HorizontalTextAlignment = TextAlignment.End,
                };
                headerGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                headerGrid.Children.Add(lbl_Expire, 0, 0);
                headerGrid.Children.Add(lbl_Balance, 1, 0);
            }
            
            // GetRequiredData walks up this frame, stack and grid nesting when it removes the
            // header on a later load.
            Frame frame_header = new Frame()
            {
                Style = (Style)Application.Current.Resources["HFrame"],
                Content = new StackLayout
                {
                    Children =
                    {
                        headerGrid
                    }
                }
            };

            headerLayout.Children.Add(frame_header);
        }
        /// <summary>
        /// Creates a non-selectable CollectionView whose item template, items source and height
        /// depend on the item's flags, then adds it to bodyLayout, where it takes the page as its
        /// binding context.
        /// </summary>
        private void InitializeBody()
        {
            collectionView = new CollectionView()
            {
                SelectionMode = SelectionMode.None,
            };
            if (Item.serial)
            {
                collectionView.ItemTemplate = new DataTemplate(() =>
                {
                    Label lbl_ProCode = new Label()
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                    };
                    // The path "." binds to the row object itself, which here is a product code
                    // string.
                    lbl_ProCode.SetBinding(Label.TextProperty, ".", BindingMode.Default);

                    Grid contentgrid = new Grid()
                    {
                        RowSpacing = 0,
                        ColumnSpacing = 0,
                        Padding = 10
                    };
                    contentgrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                    contentgrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    contentgrid.Children.Add(lbl_ProCode, 0, 0);

                    BoxView boxView = new BoxView()
                    {
                        Style = (Style)Application.Current.Resources["SeparatorLine"]
                    };
                    StackLayout bodylayout = new StackLayout()
                    {
                        Padding = 0d,
                        Spacing = 0d,
                        Children =
                        {
                            contentgrid,
                            boxView
                        },
                        VerticalOptions = LayoutOptions.Start
                    };


                    return bodylayout;
                });
                // ItemsSource and HeightRequest bind by property name to the page, so later
                // assignments to Item_Product_Codes or ProCodeExpireListHeight update the list.
                collectionView.SetBinding(CollectionView.ItemsSourceProperty, nameof(Item_Product_Codes));
                collectionView.SetBinding(CollectionView.HeightRequestProperty, nameof(ProCodeExpireListHeight));
            }
            if (Item.expire)
            {
                // For an item that is also serial, this replaces the template and bindings set
                // above, so only expiry rows are shown.
                collectionView.ItemTemplate = new DataTemplate(() =>
                {
                    Label lbl_Expire = new Label()
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                    };
                    // Binds the row's expire property, formatted with the app's date-time format
                    // string.
                    lbl_Expire.SetBinding(Label.TextProperty, "expire", BindingMode.Default, null, Variables.DateTimeFormat);

                    Label lbl_Balance = new Label()
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.End,
                    };
                    // The balance is formatted with the configured quantity decimal format.
                    lbl_Balance.SetBinding(Label.TextProperty, "balance", BindingMode.Default, null, Options.options.QtDecFormat);

                    Grid contentgrid = new Grid()
                    {
                        RowSpacing = 0,
                        ColumnSpacing = 0,
                        Padding = 10
                    };
                    contentgrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                    contentgrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    contentgrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    contentgrid.Children.Add(lbl_Expire, 0, 0);
                    contentgrid.Children.Add(lbl_Balance, 1, 0);

                    BoxView boxView = new BoxView()
                    {
                        Style = (Style)Application.Current.Resources["SeparatorLine"]
                    };
                    StackLayout bodylayout = new StackLayout()
                    {
                        Padding = 0d,
                        Spacing = 0d,
                        Children =
                        {
                            contentgrid,
                            boxView
                        }
                    };
                    return bodylayout;
                });
                collectionView.SetBinding(CollectionView.ItemsSourceProperty, nameof(Item_Expire_Balances));
                collectionView.SetBinding(CollectionView.HeightRequestProperty, nameof(ProCodeExpireListHeight));
            }
            bodyLayout.Children.Add(collectionView);
        }

        /// <summary>
        /// Data is loaded on every appearance, not only the first, which is why GetRequiredData
        /// removes the old views before rebuilding. Nothing loads until ItemId has a non-blank
        /// value.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (!string.IsNullOrWhiteSpace(ItemId))
            {
                await GetRequiredData();
            }
        }
    }
}
