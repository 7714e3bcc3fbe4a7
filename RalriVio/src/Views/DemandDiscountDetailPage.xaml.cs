/*
 * Shows one demand's discount record and its discounted items, with a column layout that switches
 * between phone and tablet arrangements. Setting DemandId, for example from the query string,
 * queues GetDemandDiscount on the main thread. That method loads the discount, then refills the
 * item list with entries whose item is loaded, sorted by item name. The constructor builds the
 * header grid and the row template in code. These share the same column and row definition objects
 * held in fields, so OnSizeAllocated can resize every grid that holds them by changing those
 * objects. The page is its own binding context, and its visibility flags decide which header and
 * row labels show.
 */
using RalriVio.Controls;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(DemandId), "DemandId")]
    public partial class DemandDiscountDetailPage : ContentPage
    {
        /// <summary>
        /// Raw text from navigation; it is only parsed into a Guid when GetDemandDiscount runs.
        /// </summary>
        string demandId;
        DemandDiscount demandDiscount;
        /// <summary>
        /// Kept as one instance: GetDemandDiscount clears and refills it rather than assigning a
        /// new collection, and the setter raises no change notification.
        /// </summary>
        ObservableRangeCollection<DemandDiscountItem> demandDiscountItemList;

        public ObservableRangeCollection<DemandDiscountItem> DemandDiscountItemList
        {
            set
            {
                demandDiscountItemList = value;
            }
            get
            {
                return demandDiscountItemList;
            }
        }

        string discountFormat;
        bool isVisibleList;
        bool isVisibleTabletLabel;
        bool isVisibleMobileLabel;
        public string DemandId
        {
            set
            {
                demandId = value;
                // The load is posted, not awaited, so the setter returns and raises its
                // notification before any data arrives.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await GetDemandDiscount();
                });
                OnPropertyChanged(nameof(DemandId));
            }
            get
            {
                return demandId;
            }
        }

        public DemandDiscount DemandDiscount
        {
            set
            {
                demandDiscount = value;
                OnPropertyChanged(nameof(DemandDiscount));
            }
            get
            {
                return demandDiscount;
            }
        }

        public string DiscountFormat
        {
            set
            {
                discountFormat = value;
                OnPropertyChanged(nameof(DiscountFormat));
            }
            get
            {
                return discountFormat;
            }
        }

        public bool IsVisibleList
        {
            get { return isVisibleList; }
            set
            {
                isVisibleList = value;
                OnPropertyChanged(nameof(IsVisibleList));
            }
        }

        public bool IsVisibleTabletLabel
        {
            set
            {
                isVisibleTabletLabel = value;
                OnPropertyChanged(nameof(IsVisibleTabletLabel));
            }
            get { return isVisibleTabletLabel; }
        }

        public bool IsVisibleMobileLabel
        {
            set
            {
                isVisibleMobileLabel = value;
                OnPropertyChanged(nameof(IsVisibleMobileLabel));
            }
            get { return isVisibleMobileLabel; }
        }

        /// <summary>
        /// These definitions are shared with the header grid and every row grid. cold holds the
        /// barcode column, multi_cold holds the phone-only header name column, and itemunit_cold
        /// holds the tablet-only header name/unit column.
        /// </summary>
        ColumnDefinition cold = new ColumnDefinition();
        ColumnDefinition multi_cold = new ColumnDefinition();
        ColumnDefinition itemunit_cold = new ColumnDefinition();
        /// <summary>
        /// Second row of each item row, where the phone layout shows the code under the name. It
        /// starts at 35 until the first size pass sets it.
        /// </summary>
        RowDefinition rowd = new RowDefinition() { Height = 35 };

        public DemandDiscountDetailPage()
        {
            InitializeComponent();

            InitializeItemDiscountView();

            // Assigned before BindingContext is set, so bindings resolved afterwards see this
            // instance.
            DemandDiscountItemList = new ObservableRangeCollection<DemandDiscountItem>();
            // The percent sign is appended to the configured discount format text for bindings to
            // use.
            DiscountFormat = Globals.Options.options.DcDecFormat + " %";
            BindingContext = this;
        }

        protected override async void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // The column and row changes below run 50 ms after the base layout pass, not inside
            // it.
            await Task.Delay(50);

            // Phone header columns become 0, 2*, 0, 1*, so the name takes 2/3 and the quantity
            // 1/3. Row columns become 2*, 0, 1*, and the second row grows to fit the code.
            if (Globals.Variables.isPhone)
            {
                cold.Width = 0;
                rowd.Height = GridLength.Auto;
                itemunit_cold.Width = 0;
                multi_cold.Width = new GridLength(2, GridUnitType.Star);
                IsVisibleTabletLabel = false;
                IsVisibleMobileLabel = true;
            }
            else
            {
                // Tablet header columns become 2*, 0, 1*, 1*, giving name/unit 2/4, barcode 1/4
                // and quantity 1/4. Row columns become 2*, 1*, 1*, which matches the header, and
                // the second row collapses to zero height.
                cold.Width = new GridLength(1, GridUnitType.Star);
                rowd.Height = 0;
                itemunit_cold.Width = new GridLength(2, GridUnitType.Star);
                multi_cold.Width = 0;
                IsVisibleTabletLabel = true;
                IsVisibleMobileLabel = false;
            }
        }

        async Task GetDemandDiscount()
        {
            try
            {
                await AlertDialog.ShowLoading(AppResources.Loading + "...");
                // A null or malformed id makes Guid.Parse throw. The catch block below hides the
                // loader and shows the message.
                DemandDiscount = await Globals.ObjectDataManager.GetDemandDiscounts(Guid.Parse(demandId));
                
                // When no discount is found, the previous items and IsVisibleList are left as they
                // were.
                if (DemandDiscount == null)
                {
                    await AlertDialog.HideLoading();
                    return;
                }

                // Cleared before the fetch, so a missing item result leaves an empty list instead
                // of the last demand's rows.
                DemandDiscountItemList.Clear();
                var demandDiscountItems = await DataAccess.DemandDiscountItem.GetWithChildrenAsync(DemandDiscount.demandid);
                if (demandDiscountItems != null)
                {
                    // Rows without a loaded item are dropped, because the row template reads
                    // item.item_code.
                    DemandDiscountItemList.ReplaceRange(demandDiscountItems.FindAll(pi => pi.item != null).OrderBy(d => d.itemname));
                }

                // True only when at least one item passed the filter.
                IsVisibleList = (DemandDiscountItemList.Count > 0);

                await AlertDialog.HideLoading();
            }
            catch (Exception ex)
            {
                await AlertDialog.HideLoading();
                // The error is shown and not rethrown, so the page stays open with whatever it
                // held.
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        void InitializeItemDiscountView()
        {
            Label itemNameLabel = new Label()
            {
                Text = AppResources.Item,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };

            // This binding has no explicit source, so it resolves against the inherited binding
            // context, which the constructor sets to this page after this method returns.
            itemNameLabel.SetBinding(IsVisibleProperty, "IsVisibleMobileLabel");

            Label itemNameUnitLabel = new Label()
            {
                Text = AppResources.ItemNameUnit,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };

            itemNameUnitLabel.SetBinding(IsVisibleProperty, "IsVisibleTabletLabel");

            Label itemCodeLabel = new Label()
            {
                Text = AppResources.Barcode,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };
            // Same target as the binding two labels above, but with the page named as the source
            // explicitly.
            itemCodeLabel.SetBinding(IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: this));

            Label qtyLabel = new Label()
            {
                Text = AppResources.Qty,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.End
            };

            Grid headerGrid = new Grid()
            {
                BackgroundColor = Color.Transparent,
                RowSpacing = 0,
                ColumnSpacing = 5,
                Padding = new Thickness(10, 10, 10, 5),
            };
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(itemunit_cold);
            headerGrid.ColumnDefinitions.Add(multi_cold);
            headerGrid.ColumnDefinitions.Add(cold);
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Each label sits in its own column, and on either layout the hidden labels' columns
            // have zero width.
            headerGrid.Children.Add(itemNameUnitLabel, 0, 0);
            headerGrid.Children.Add(itemNameLabel, 1, 0);
            headerGrid.Children.Add(itemCodeLabel, 2, 0);
            headerGrid.Children.Add(qtyLabel, 3, 0);

            Frame headerFrame = new Frame
            {
                Style = (Style)Application.Current.Resources["HFrame"],
                Content = new StackLayout()
                {
                    Children = { headerGrid }
                }
            };

            headerLayout.Children.Add(headerFrame);


            // The factory runs once per item, and each row's binding context is its
            // DemandDiscountItem. Text bindings therefore read item fields, while visibility
            // bindings name this page as their source.
            DataTemplate bodyTemplate = new DataTemplate(() =>
            {
                Label itemNameLabel = new Label()
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start
                };
                itemNameLabel.SetBinding(Label.TextProperty, "itemname");

                Label itemUnitLabel = new Label()
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start
                };
                // This label and the next both show item.item_code. This one sits in column 1 on
                // tablets, and the other sits in row 1 under the name on phones, so only one is
                // visible at a time.
                itemUnitLabel.SetBinding(Label.TextProperty, "item.item_code");
                itemUnitLabel.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: this));

                Label itemCodeLabel = new Label()
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start
                };
                itemCodeLabel.SetBinding(Label.TextProperty, "item.item_code");
                itemCodeLabel.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleMobileLabel", source: this));

                Label qtyLabel = new Label()
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.End
                };
                // The quantity uses the configured quantity format as its binding string format.
                qtyLabel.SetBinding(Label.TextProperty, new Binding("qty", stringFormat: Globals.Options.options.QtDecFormat));

                Grid grid = new Grid()
                {
                    RowSpacing = 0,
                    Padding = new Thickness(10, 5, 10, 5)
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(rowd);//2Row 보여줄라고
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                // Sharing cold keeps the row's middle column the same width as the header's
                // barcode column.
                grid.ColumnDefinitions.Add(cold);
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                grid.Children.Add(itemNameLabel, 0, 0);
                grid.Children.Add(itemCodeLabel, 0, 1);
                grid.Children.Add(itemUnitLabel, 1, 0);
                grid.Children.Add(qtyLabel, 2, 0);

                BoxView boxView = new BoxView()
                {
                    Style = (Style)Application.Current.Resources["SeparatorLine"]
                };

                StackLayout component = new StackLayout() { Padding = 0, Spacing = 0, Children = { grid, boxView } };

                return component;
            });
            // Item rows for binableLayout are built from this template.
            BindableLayout.SetItemTemplate(binableLayout, bodyTemplate);
        }
    }
}
