/*
 * Shows a list of demand discounts as a header row above a pull-to-refresh list, builds both in
 * code, and opens a detail page when an item is tapped. The header grid and every item grid share
 * the same ColumnDefinition and RowDefinition objects. Because of that, OnSizeAllocated can switch
 * between the phone and tablet layouts by setting those widths and heights once, and it also flips
 * two visibility flags on the view model that the labels bind to. The constructor builds the views
 * before it sets BindingContext. OnAppearing reloads data through the view model's load command
 * when the list is empty or a global flag asks for it.
 */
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

    public partial class DemandDiscountListPage : ContentPage
    {
        /// <summary>
        /// Also serves as the page's BindingContext, so the header labels, the list and the refresh
        /// view all bind to its members.
        /// </summary>
        private DemandDiscountViewModel viewModel;
        /// <summary>
        /// Set while a navigation to the detail page is awaited, so a second selection in that time
        /// is ignored.
        /// </summary>
        bool IsTappedListView;
        /// <summary>
        /// Kept as a field so the selection handler can clear its selection and the item template
        /// can bind through its BindingContext.
        /// </summary>
        CollectionView collectionView;
        /// <summary>
        /// Shared by the header grid and the item grids. The header orders them name_cold,
        /// multi_name_cold, cold three times, multi_cold; each item grid uses a fixed 2* column,
        /// then cold three times, then multi_cold. Their widths are set only in OnSizeAllocated.
        /// </summary>
        ColumnDefinition
                name_cold = new ColumnDefinition(),
                cold = new ColumnDefinition(),
                multi_name_cold = new ColumnDefinition(),
                multi_cold = new ColumnDefinition();

        /// <summary>
        /// Second row of each item grid, holding the phone-only labels; the starting 35 is replaced
        /// by Auto or 0 at the first size allocation.
        /// </summary>
        RowDefinition rowd = new RowDefinition() { Height = 35 };
        public DemandDiscountListPage()
        {
            // Must run first, because InitializeHeader and InitializeBody add children to
            // headerLayout and bodyLayout, which come from the XAML.
            InitializeComponent();
            InitializeHeader();
            InitializeBody();
            // Bindings created in the two methods above resolve once this context is set.
            BindingContext = viewModel = new DemandDiscountViewModel();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Loads on the first appearance, or again when another part of the app has set the
            // shared refresh flag.
            if (viewModel.DataList.Count < 1 || Globals.ShouldRefresh.IsShouldRefreshDemandDiscount)
            {
                viewModel.LoadItemsCommand.Execute(null);
                // Cleared after the load starts, so later appearances skip reloading until the
                // flag is set again.
                Globals.ShouldRefresh.IsShouldRefreshDemandDiscount = false;
            }
        }
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Phone trace: header columns 0, 2, 3 and 4 become 0 wide, column 1 gets 2* and column
            // 5 gets 1*. In each item, columns 1-3 collapse, column 4 gets 1* and row 1 becomes
            // Auto, so name sits over price level in column 0 and from sits over to in column 4.
            if (Globals.Variables.isPhone)
            {
                rowd.Height = GridLength.Auto;
                cold.Width = 0;
                multi_cold.Width = new GridLength(1, GridUnitType.Star);
                multi_name_cold.Width = new GridLength(2, GridUnitType.Star);
                name_cold.Width = 0;
                viewModel.IsVisibleTabletLabel = false;
                viewModel.IsVisibleMobileLabel = true;
            }
            else
            {
                // Tablet trace: row 1 collapses to 0, header column 0 gets 2* and columns 2-4 get
                // 1* each, and columns 1 and 5 collapse. Each item then shows name, price level,
                // from and to across columns 0-3 in a single row.
                rowd.Height = 0;
                name_cold.Width = new GridLength(2, GridUnitType.Star);
                // Chained assignment sets both phone-only columns to zero width.
                multi_cold.Width =  multi_name_cold.Width = 0;
                cold.Width = new GridLength(1, GridUnitType.Star);
                viewModel.IsVisibleTabletLabel = true;
                viewModel.IsVisibleMobileLabel = false;
            }
        }

        async void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // Setting SelectedItem to null below raises this event again with an empty selection,
            // and this check returns on it.
            if (args.CurrentSelection == null || args.CurrentSelection.Count < 1)
                return;
            DemandDiscount obj = args.CurrentSelection.First() as DemandDiscount;
            if (obj is null)
                return;
            // Set before the await, so a second tap that arrives while navigation is in progress
            // returns here.
            if (IsTappedListView) return;
            IsTappedListView = true;
            // Passes the item's demandid as the DemandId query parameter of the detail route.
            await Shell.Current.GoToAsync($"DemandDiscountDetailPage?DemandId={obj.demandid}");
            // Clearing the selection lets the same item be tapped again, since SelectionChanged
            // fires only when the selection changes.
            collectionView.SelectedItem = null;
            IsTappedListView = false;
        }

        void InitializeHeader()
        {
            #region 사업자명(태블릿)
            Label name_label = new Label()
            {
                Text = AppResources.Name,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
            };
            // Header labels have no explicit source, so they resolve against the page's
            // BindingContext, the view model.
            name_label.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleTabletLabel"));
            #endregion
            #region 사업자명/여신등급(모바일)
            Label name_label2 = new Label()
            {
                Text = AppResources.Name + "/" + AppResources.PriceLevel,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
            };
            name_label2.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleMobileLabel"));
            #endregion

            #region 여신등급(태블릿)
            Label pricelevel_label = new Label()
            {
                Text = AppResources.PriceLevel,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
            };
            pricelevel_label.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleTabletLabel"));
            #endregion

            #region 유효기간시작(태블릿)
            Label validfrom_label = new Label()
            {
                Text = AppResources.From,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
            };
            validfrom_label.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleTabletLabel"));
            #endregion

            #region 유효기간종료(태블릿)
            Label validattobel_label = new Label()
            {
                Text = AppResources.To,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
            };
            validattobel_label.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleTabletLabel"));
            #endregion

            #region 유효기간시작/종료(모바일)
            Label valid_label = new Label()
            {
                Text = AppResources.From + "/" + AppResources.To,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
            };
            valid_label.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleMobileLabel"));
            #endregion

            // Column 0 holds the tablet name label, column 1 the phone name/price-level label,
            // columns 2-4 the tablet price level, from and to labels, and column 5 the phone
            // from/to label.
            headerLayout.Children.Add(new Frame
            {
                Style = (Style)Application.Current.Resources["HFrame"],

                Content = new StackLayout
                {
                    Children = {
                       new Grid{
                            Padding=new Thickness(10,10,10,5),
                            RowSpacing=0,
                            ColumnSpacing=5,
                            RowDefinitions =
                            {
                                new RowDefinition{ Height=GridLength.Auto },
                            },
                            ColumnDefinitions=
                            {
                                 name_cold,
                                 multi_name_cold,
                                 cold,
                                 cold,
                                 cold,
                                 multi_cold
                        },
                            Children={
                                {name_label,0,0 },
                                {name_label2,1,0 },
                                {pricelevel_label,2,0 },
                                {validfrom_label,     3,0 },
                                {validattobel_label,  4,0 },
                                {valid_label,5 , 0 }
                            },
                       }
                    },
                }
            });


        }

        void InitializeBody()
        {

            // The template delegate runs for each realized item and returns a fresh set of labels.
            collectionView = new CollectionView()
            {
                SelectionMode = SelectionMode.Single,
                ItemTemplate = new DataTemplate(() =>
                {
                    #region 사업자명(모바일,태블릿)

                    Label name_Title = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                    };
                    // Inside an item the BindingContext is the DemandDiscount, so text paths are
                    // relative to that item.
                    name_Title.SetBinding(Label.TextProperty, "name");
                    #endregion
                    #region 여신등급(태블릿)
                    Label pricelevel_Title1 = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                    };
                    pricelevel_Title1.SetBinding(Label.TextProperty, "price_type.price_name");
                    // The item's own context is the DemandDiscount, so the view-model flag is
                    // reached through collectionView.BindingContext. The delegate runs only when
                    // items are realized, after collectionView has been assigned.
                    pricelevel_Title1.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));
                    #endregion

                    #region 여신등급(모바일)
                    Label pricelevel_Title2 = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                    };
                    pricelevel_Title2.SetBinding(Label.TextProperty, "price_type.price_name");
                    pricelevel_Title2.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleMobileLabel", source: collectionView));
                    #endregion

                    #region 유효기간시작(태블릿)
                    Label validfrom_Title = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                    };
                    // Has no visibility binding; on phones it is hidden because column 2 is zero
                    // wide.
                    validfrom_Title.SetBinding(Label.TextProperty, "active_from", stringFormat: Globals.Variables.DateTimeFormat);
                    #endregion

                    #region 유효기간시작(모바일)
                    Label validfromMobile_Title = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                    };
                    // Has no visibility binding; on tablets it is hidden because column 4
                    // (multi_cold) is zero wide.
                    validfromMobile_Title.SetBinding(Label.TextProperty, "active_from", stringFormat: Globals.Variables.DateTimeFormat);
                    #endregion
                    #region 유효기간종료(태블릿)
                    Label validtoMobile_Title = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                    };
                    validtoMobile_Title.SetBinding(Label.TextProperty, "active_to", stringFormat: Globals.Variables.DateTimeFormat);
                    // Bound to the tablet flag and placed in column 3.
                    validtoMobile_Title.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

                    #endregion
                    #region 유효기간종료(모바일)
                    Label validto_Title = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                    };
                    validto_Title.SetBinding(Label.TextProperty, "active_to", stringFormat: Globals.Variables.DateTimeFormat);
                    validto_Title.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleMobileLabel", source: collectionView));

                    #endregion
                    // Column 0 always has 2*, so the name shows on both layouts. The other columns
                    // and row 1 follow the shared definitions set in OnSizeAllocated.
                    var grid = new Grid
                    {
                        Padding=10,
                        ColumnSpacing=0,
                        RowSpacing=0,
                        RowDefinitions=
                        {
                            new RowDefinition{Height=GridLength.Auto },
                            rowd,

                        },
                        ColumnDefinitions=
                        {
                            new ColumnDefinition { Width=new GridLength(2, GridUnitType.Star) },
                            cold,
                            cold,
                            cold,multi_cold
                        },
                        Children =
                        {
                            {name_Title,0,0 },
                            {pricelevel_Title2,          0,1 },
                            {pricelevel_Title1,1,0 },
                            {validfrom_Title,            2,0 },
                            {validtoMobile_Title,        3,0 },
                            {validfromMobile_Title,      4,0 },
                            {validto_Title,              4,1 },
                        }
                    };

                    // Wraps the grid with a separator line under each item.
                    return new StackLayout()
                    {
                        Padding = 0,
                        Spacing = 0,
                        Children =
                        {
                       grid, new BoxView{Style= (Style)Application.Current.Resources["SeparatorLine"]},
                    },
                    };
                }),
            };
            // Resolved by name against the inherited BindingContext, the view model.
            collectionView.SetBinding(CollectionView.ItemsSourceProperty, nameof(DemandDiscountViewModel.DataList));
            collectionView.SelectionChanged += CollectionView_SelectionChanged;
            RefreshView refreshView = new RefreshView
            {
                Content = collectionView
            };
            // A pull gesture runs the view model's LoadItemsCommand.
            refreshView.SetBinding(RefreshView.CommandProperty, nameof(DemandDiscountViewModel.LoadItemsCommand));
            // One-way, so the spinner follows IsBusy and stops when the view model clears it.
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, nameof(DemandDiscountViewModel.IsBusy), BindingMode.OneWay);
            // The refresh view, holding the list, goes into bodyLayout from the XAML.
            bodyLayout.Children.Add(refreshView);

        }

    }
}
