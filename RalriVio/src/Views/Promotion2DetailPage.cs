/*
 * Shows one Promotion2 record read-only, chosen by the Promotion2Id query parameter of Shell
 * navigation. The constructor builds a code-defined list header and row template, then binds the
 * page to itself so the XAML can bind to its properties. Each time the page appears it loads the
 * item dictionary and, if an id is present, the promotion, its customer types joined as text and
 * its item rows, each given a readable description. The dictionary is loaded first because
 * free-quantity rows look up the give item's name in it.
 */
using RalriVio.Controls;
using RalriVio.Helpers;
using RalriVio.Models;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [QueryProperty("Promotion2Id", "Promotion2Id")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Promotion2DetailPage : ContentPage
    {
        #region ParamProperties
        /// <summary>
        /// Filled by Shell from the navigation query. It must parse as a Guid, or GetPromotion
        /// reports the format error through its error dialog.
        /// </summary>
        private string promotion2Id;
        public string Promotion2Id
        {
            get { return promotion2Id; }
            set { promotion2Id = value; OnPropertyChanged(nameof(Promotion2Id)); }
        }

        private Promotion2 promotion2;
        public Promotion2 Promotion2
        {
            get { return promotion2; }
            set { promotion2 = value; OnPropertyChanged(nameof(Promotion2)); }
        }

        /// <summary>
        /// Controls whether the item list is shown. It is true only after a load that left at least
        /// one row.
        /// </summary>
        private bool isVisibleList;
        public bool IsVisibleList
        {
            get { return isVisibleList; }
            set { isVisibleList = value; OnPropertyChanged(nameof(IsVisibleList)); }
        }

        /// <summary>
        /// Holds the customer types joined with ", ", so ["Retail", "Wholesale"] becomes "Retail,
        /// Wholesale".
        /// </summary>
        private string cusTypes;
        public string CusTypes
        {
            get { return cusTypes; }
            set { cusTypes = value; OnPropertyChanged(nameof(CusTypes)); }
        }

        /// <summary>
        /// Holds the rows shown by the page. GetPromotion clears it and then fills it with one
        /// ReplaceRange call, so the view gets one bulk update.
        /// </summary>
        public ObservableRangeCollection<Promotion2Item> Promotion2ItemList { get; set; }
        /// <summary>
        /// Replaced by GetRequiredData on each load. It is keyed by item id and supplies the give
        /// item's name for FQ rows.
        /// </summary>
        public Dictionary<Guid, ItemSync> Item_Dict { get; set; }
        #endregion


        #region Constructor
        public Promotion2DetailPage()
        {
            // InitializeItemView must run after InitializeComponent, because it adds to
            // headerLayout and binableLayout, which the XAML creates.
            this.InitializeComponent();
            this.InitializeItemView();
            Promotion2ItemList = new ObservableRangeCollection<Promotion2Item>();
            Item_Dict = new Dictionary<Guid, ItemSync>();
            //Attach Params
            BindingContext = this;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The flag is true only while a load is in progress, so a second appearance cannot
            // start overlapping loads. It is reset at the end, so every later appearance reloads
            // the data.
            if (isInitialized)
                return;

            isInitialized = true;

            await GetRequiredData();

            // Without an id, only the dictionary is loaded and the page stays empty.
            if (!string.IsNullOrWhiteSpace(Promotion2Id))
            {
                // Load existing data
                await GetPromotion();
            }

            isInitialized = false;
        }

        private bool isInitialized = false;
        #endregion


        #region Functions
        private async System.Threading.Tasks.Task GetRequiredData()
        {
            Item_Dict = await Globals.DataManager.GetItemDictionary();
        }

        private async System.Threading.Tasks.Task GetPromotion()
        {
            try
            {
                await Controls.AlertDialog.ShowLoading(RalriVio.Resources.AppResources.Loading + "...");

                // Guid.Parse throws on a malformed id. The catch below then hides the loading
                // overlay and shows the message.
                Promotion2 = await Globals.ObjectDataManager.GetPromotion2(Guid.Parse(Promotion2Id));
                // When no record is found, the overlay is hidden and the earlier list and customer
                // types are left as they were.
                if (Promotion2 == null)
                {
                    await Controls.AlertDialog.HideLoading();
                    return;
                }

                if (Promotion2.custypes != null && Promotion2.custypes.Length > 0)
                {
                    // CusTypes is rebuilt from an empty string. The separator is added only once
                    // it holds non-blank text, so the first type has no leading comma.
                    CusTypes = "";
                    foreach (string ct in Promotion2.custypes)
                    {
                        CusTypes += (string.IsNullOrWhiteSpace(CusTypes) ? "" : ", ") + ct;
                    }
                }

                Promotion2ItemList.Clear();

                var itemsP2 = await DataAccess.Promotion2Item.GetWithChildrenAsync(Promotion2.promotion2id);
                if (itemsP2 != null)
                {
                    // Rows without a buy item are dropped because the row template binds to
                    // buy_item.item_code.
                    itemsP2 = itemsP2.FindAll(pi => pi.buy_item != null);

                    foreach (Promotion2Item p2 in itemsP2)
                    {
                        // Params: pro_type, P= %, A = Like Amount, P+ = % Plus
                        if (p2.pro_type == "P")
                        {
                            // With buyqty 3 and pro_value 10, this gives "Buy 3 Save 10 % For Each
                            // ", with the value written through DcPercentDecFormat. The trailing
                            // space is part of the text.
                            p2.promo_value = string.Format("Buy {0} Save {1} % For Each ", p2.buyqty, string.Format(Globals.Options.options.DcPercentDecFormat, p2.pro_value));
                        }
                        else if (p2.pro_type == "P+")
                        {
                            p2.promo_value = string.Format("Buy {0} Save {1} % Plus For Each ", p2.buyqty, string.Format(Globals.Options.options.DcPercentDecFormat, p2.pro_value));
                        }
                        else if (p2.pro_type == "A")
                        {
                            // Amount rows use the plain decimal format and put the default
                            // currency id after the value.
                            p2.promo_value = string.Format("Buy {0} Save {1} {2} For Each ", p2.buyqty, string.Format(Globals.Options.options.DcDecFormat, p2.pro_value), Globals.Variables.DefaultCurrencyId);
                        }
                        else if (p2.pro_type == "FQ")
                        {
                            // An FQ row gets text only when its give item id is set and found in
                            // Item_Dict. Otherwise, as with any unlisted pro_type, its promo_value
                            // is left as loaded.
                            if (p2.giveitemid.HasValue)
                            {
                                if (Item_Dict.ContainsKey(p2.giveitemid.Value))
                                {
                                    p2.promo_value = string.Format("Buy {0} Get {1} {2}", p2.buyqty, p2.giveqty, Item_Dict[p2.giveitemid.Value].item_name);
                                }
                            }
                        }
                    }

                    Promotion2ItemList.ReplaceRange(itemsP2);
                }

                // When no rows came back, the list was already cleared, so this yields false and
                // hides the list.
                IsVisibleList = Promotion2ItemList.Count > 0;

                await Controls.AlertDialog.HideLoading();
            }
            catch (Exception ex)
            {
                // The overlay is hidden on this failure path as well, before the message is shown.
                await Controls.AlertDialog.HideLoading();
                await Controls.AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Builds the list header and row template in code. The style keys FrameBoldTextStyle,
        /// HFrame, TextStyle and SeparatorLine must exist in the application resources.
        /// </summary>
        private void InitializeItemView()
        {
            var promoItemHeader = new Label { Text = RalriVio.Resources.AppResources.ItemName + "/" + RalriVio.Resources.AppResources.Unit, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            var promoValueHeader = new Label { Text = RalriVio.Resources.AppResources.Barcode, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };

            // The header columns use the same 2:1 star widths as the row grid, so the two header
            // labels sit over the item name and barcode columns.
            var headerGrid = new Grid { BackgroundColor = Color.Transparent, Padding = new Thickness(10, 7, 10, 7), RowSpacing = 0 };
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            headerGrid.Children.Add(promoItemHeader, 0, 0);
            headerGrid.Children.Add(promoValueHeader, 1, 0);
            var headerHolder = new Frame { Style = (Style)Application.Current.Resources["HFrame"], Content = new StackLayout { Children = { headerGrid } } };

            var itemTemplate = new DataTemplate(() =>
            {
                var promoItem = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.CharacterWrap };
                promoItem.SetBinding(Label.TextProperty, new Binding("buy_itemname"));
                var promoItemBarcode = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                promoItemBarcode.SetBinding(Label.TextProperty, new Binding("buy_item.item_code"));
                var promoValue = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                promoValue.SetBinding(Label.TextProperty, new Binding("promo_value"));

                // Each row places the item name top-left, the promotion text below it, and the
                // barcode top-right in the narrower column, followed by a separator line.
                var layout = new Grid { Padding = new Thickness(10, 5, 10, 5), RowSpacing = 0.0 };
                layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                layout.Children.Add(promoItem, 0, 0);
                layout.Children.Add(promoValue, 0, 1);
                layout.Children.Add(promoItemBarcode, 1, 0);

                var borderTop = new BoxView { Style = (Style)Application.Current.Resources["SeparatorLine"] };

                var sl = new StackLayout() { Padding = 0, Spacing = 0 };
                sl.Children.Add(layout);
                sl.Children.Add(borderTop);

                return sl;
            });

            // The template is applied to each item of binableLayout's items source, and its
            // bindings resolve against that item.
            BindableLayout.SetItemTemplate(binableLayout, itemTemplate);

            headerLayout.Children.Add(headerHolder);
        }

        #endregion
    }
}
