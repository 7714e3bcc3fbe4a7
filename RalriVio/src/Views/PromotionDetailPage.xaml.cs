/*
 * Shows one promotion's details on a page that is its own binding source. Navigation sets
 * PromotionId through the query property, and its setter queues GetPromotion on the main thread.
 * GetPromotion loads the promotion, picks the unit label, fills the sorted item list, and shows
 * either the free item or the discount text. The constructor builds the list header and row
 * template before any promotion exists. Each row's discount format reads Promotion when the row is
 * created, so rows can only be built after a load has set it.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(PromotionId), nameof(PromotionId))]
    public partial class PromotionDetailPage : ContentPage
    {
        private string promotionId;
        private Promotion promotion;
        private string proType;
        private string discount;
        private Item focItem;

        private bool isVisibleDiscount,isVisibleFocItem,isVisibleList;

        public string PromotionId
        {
            get { return promotionId; }
            set
            {
                promotionId = value;
                // The setter does not wait for the load. The change notification fires and the
                // setter returns while GetPromotion is still running, and each new id starts
                // another load.
                Device.BeginInvokeOnMainThread(async () =>  await GetPromotion());
                OnPropertyChanged(nameof(PromotionId));
            }
        }

        public Promotion Promotion { 
            get { return promotion; }
            set
            {
                promotion = value;
                OnPropertyChanged(nameof(Promotion));
            }    
        }  
        public string ProType
        {
            get { return proType; }
            set
            {
                proType = value;
                OnPropertyChanged(nameof(ProType));
            }
        }
        public string Discount
        {
            get { return discount; }
            set
            {
                discount = value;
                OnPropertyChanged(nameof(Discount));
            }
        }
        public Item FocItem
        {
            get { return focItem; }
            set
            {
                focItem = value;
                OnPropertyChanged(nameof(FocItem));
            }
        }

        public bool IsVisibleDiscount 
        {
            get { return isVisibleDiscount;}
            set 
            { 
                isVisibleDiscount = value;
                OnPropertyChanged(nameof(IsVisibleDiscount));
            }
        }
        public bool IsVisibleFocItem
        {
            get { return isVisibleFocItem;}
            set 
            { 
                isVisibleFocItem = value;
                OnPropertyChanged(nameof(IsVisibleFocItem));
            }
        }
        public bool IsVisibleList
        {
            get { return isVisibleList;}
            set 
            { 
                isVisibleList = value;
                OnPropertyChanged(nameof(IsVisibleList));
            }
        }

        public ObservableRangeCollection<PromotionItem> PromotionItemList { get; set; }
        public PromotionDetailPage()
        {
            // The header built next is added to headerLayout, a XAML element, so
            // InitializeComponent must run first.
            InitializeComponent();
            InitializeItemDiscountView();
            PromotionItemList = new ObservableRangeCollection<PromotionItem>();
            // An empty Item gives bindings on FocItem's members a non-null source until a free
            // item is loaded.
            FocItem = new Item();
            // The page binds to itself, so XAML bindings read these properties and refresh when
            // their setters raise OnPropertyChanged.
            BindingContext = this;
        }

        private async System.Threading.Tasks.Task GetPromotion()
        {
            try
            {
                await Controls.AlertDialog.ShowLoading(AppResources.Loading + "...");
                // A null id gives a null Promotion and the early return below. A string that is
                // not a GUID makes Guid.Parse throw, and the catch block handles it.
                Promotion = PromotionId != null ? await ObjectDataManager.GetPromotion(Guid.Parse(PromotionId)) : null;
                if (Promotion == null) 
                { 
                    // The loading dialog is closed here because returning skips the HideLoading
                    // call at the end of the try block.
                    await Controls.AlertDialog.HideLoading(); 
                    return; 
                }

                // Type "A" uses the default currency id as the unit. Types "P" and "FQ" use the
                // matching entry's name from _default_promotion_type, or null if there is none.
                // Any other type leaves ProType unchanged from earlier loads.
                if (Promotion.pro_type == "A")
                {
                    ProType = Variables.DefaultCurrencyId;
                }
                else if (Promotion.pro_type == "P" || Promotion.pro_type == "FQ")
                {
                    ProType = Model.variables._default_promotion_type.FirstOrDefault(p => p.id == Promotion.pro_type)?.name;
                }

                // The list is cleared before the fetch, so it ends up empty even when the fetch
                // returns null and ReplaceRange is skipped.
                PromotionItemList.Clear();
                var promotionItems = await DataAccess.PromotionItem.GetWithChildrenAsync(Promotion.promotionid);
                if(promotionItems != null)
                    PromotionItemList.ReplaceRange(promotionItems.FindAll(pi => pi.item != null).OrderBy(d => d.itemname));

                // A free-quantity item id decides the display. When it is set, the free item is
                // fetched and shown; otherwise the formatted discount is shown.
                if (Promotion.fqitemid != null)
                {
                    FocItem = await ObjectDataManager.GetItem((Guid)Promotion.fqitemid);
                    IsVisibleFocItem = true;
                }
                else
                {
                    // The discount is formatted with SpDecFormat and followed by a space and the
                    // unit. For example, if the format gives "10.00" and ProType is "%", the text
                    // is "10.00 %".
                    Discount = string.Format(Options.options.SpDecFormat, Promotion.discount) + " " + ProType;
                    IsVisibleDiscount = true;
                }

                // The list is shown only when at least one item survived the null-item filter.
                IsVisibleList = PromotionItemList.Count > 0;
                await Controls.AlertDialog.HideLoading();
            }
            catch(Exception e)
            {
                // The loading dialog is closed before the error dialog opens, so it does not stay
                // up after a failure.
                await Controls.AlertDialog.HideLoading();
                await Controls.AlertDialog.ShowErrorDialog(e.Message);
            }
        }

        /// <summary>
        /// Builds the list UI in code. A fixed header frame goes into headerLayout, and a row
        /// factory is set as binableLayout's item template.
        /// </summary>
        private void InitializeItemDiscountView()
        {
            var lblItemName = new Label
            {
                Text = $"{AppResources.ItemName}/{AppResources.Unit}",
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
            };
            var lblBarcode = new Label
            {
                Text = AppResources.Barcode,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
            };
            var lblUnit = new Label
            {
                Text = AppResources.Unit,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
            };
            var lblDiscount = new Label
            {
                Text = AppResources.Discount,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.End
            };
            var headerGrid = new Grid
            {
                RowSpacing = 0,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(10, 7, 10, 7)
            };
            // The single header row is 37 units high. The 2* and 1* columns give the item name two
            // thirds of the width and the barcode one third, matching the row grid below.
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = 37 });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            headerGrid.Children.Add(lblItemName, 0, 0);
            headerGrid.Children.Add(lblBarcode, 1, 0);
            var header = new Frame
            {
                Style = (Style)Application.Current.Resources["HFrame"],
            };
            header.Content = new StackLayout { Children = { headerGrid } };
            headerLayout.Children.Add(header);

            // The factory runs once per row the layout creates. Each row's string bindings resolve
            // against that row's PromotionItem.
            var dataTest = new DataTemplate(() =>
            {
                var lblName = new Label
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.CharacterWrap,
                };
                // The item name wraps at any character, so long names stay inside the first column
                // instead of running into the barcode column.
                lblName.SetBinding(Label.TextProperty, "itemname");

                var lblItemBarcode = new Label
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start,
                };
                // This path goes through the item child, which the filter in GetPromotion
                // guarantees is non-null.
                lblItemBarcode.SetBinding(Label.TextProperty, "item.item_code");

                var lblItemDiscount = new Label
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.End,
                };
                // The format depends on the promotion type when the row is created: "P" uses
                // DcPercentDecFormat and every other type uses DcDecFormat. Promotion must be
                // non-null here, which holds once GetPromotion has filled the list.
                lblItemDiscount.SetBinding(Label.TextProperty, "discount", stringFormat: Promotion.pro_type == "P" ? Options.options.DcPercentDecFormat : Options.options.DcDecFormat);

                var grid = new Grid
                {
                    RowSpacing = 0,
                    Padding = new Thickness(10, 5, 10, 5)
                };
                // An auto-height row lets a wrapped item name make the row taller, unlike the
                // header's fixed 37-unit row.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.Children.Add(lblName, 0, 0);
                grid.Children.Add(lblItemBarcode, 1, 0);

                var lineBreak = new BoxView
                {
                    Style = (Style)Application.Current.Resources["SeparatorLine"],
                };


                // Each row stacks its grid above a separator line, with no padding or spacing
                // between them.
                return new StackLayout { Padding = 0, Spacing = 0, Children = { grid, lineBreak } };
            });
            BindableLayout.SetItemTemplate(binableLayout, dataTest);
        }
    }
}
