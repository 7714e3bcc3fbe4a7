/*
 * Shows a modal popup where the user can search a list of items and pick one, then hands the pick
 * back to the caller that is waiting on it. ChooseItemData builds the popup around an
 * ItemChooseListView, pushes it, and waits on a TaskCompletionSource. That source is completed
 * with the selected item, or with null when the close icon is tapped. ItemChooseListView keeps the
 * full source list, rebuilds its displayed collection whenever SearchText changes, and raises
 * ItemSelected when a row is selected. Phone or tablet layout is applied on each size allocation
 * through static grid definitions shared by the header and every row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace RalriVio.Controls
{
    /// <summary>
    /// Serves only as the host of the static ChooseItemData entry point; it declares no instance
    /// members.
    /// </summary>
    public class ItemChooseDialog : PopupPage
    {
        /// <summary>
        /// Optional hook run each time a built popup raises Appearing; because it is static, one
        /// assignment applies to every later dialog.
        /// </summary>
        public static Action DialogAppearing { get; set; }
        /// <summary>
        /// Set on entry and cleared once PushAsync returns, so a call that arrives while the popup
        /// is still being pushed gets null instead of a second dialog.
        /// </summary>
        private static bool IsItemChooseOpen;
        /// <summary>
        /// Static and replaced on each call; the close and selection handlers read this field when
        /// they fire, so they complete whichever source the latest call created.
        /// </summary>
        private static TaskCompletionSource<ItemListVir> tcs;
        /// <summary>
        /// Returns the chosen item, or null if the close icon is tapped or another call is already
        /// pushing a dialog. Example: tapping a row pops the popup and completes the task with that
        /// row's item, and the caller's await resumes with it.
        /// </summary>
        public static async Task<ItemListVir> ChooseItemData(List<ItemSync> itemList)
        {
            if (IsItemChooseOpen)
            {
                return null;
            }
            IsItemChooseOpen = true;

            tcs = new TaskCompletionSource<ItemListVir>();

            BoxView boxViewTopLine = new BoxView() { Style = (Style)Application.Current.Resources["Line"] };
            BoxView boxViewBottomLine = new BoxView() { Style = (Style)Application.Current.Resources["Line"] };

            Image imgIconClose = new Image() { Style = (Style)Application.Current.Resources["ModalCloseImage"] };
            TapGestureRecognizer tapGestureRecognizerClose = new TapGestureRecognizer();
            // Pops first, then completes with null; TrySetResult means that if a selection has
            // already completed the task, this later completion is ignored instead of throwing.
            tapGestureRecognizerClose.Tapped += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync();
                tcs.TrySetResult(null);
            };

            imgIconClose.GestureRecognizers.Add(tapGestureRecognizerClose);

            StackLayout stackLayoutHeader = new StackLayout()
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label() { Text = AppResources.ChooseItem, FontSize = 18, Style = (Style)Application.Current.Resources["BoldTextStyle"]},
                    imgIconClose
                }
            };

            ItemChooseListView itemChooseListView = new ItemChooseListView(itemList) { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            // The argument is the ItemListVir copy built by FilterData, not the original ItemSync
            // from itemList.
            itemChooseListView.ItemSelected += async (object sd, ItemListVir args) =>
            {
                await PopupNavigation.Instance.PopAsync();
                tcs.TrySetResult(args);
            };
            StackLayout stackLayoutListView = new StackLayout
            {
                Children = { itemChooseListView }
            };

            Frame frameContainer = new Frame
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        stackLayoutHeader,
                        boxViewTopLine,
                        stackLayoutListView,
                        boxViewBottomLine

                    }
                },
                BackgroundColor = Color.White,
                Padding = 0,
                CornerRadius = 5,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            Popup modal = new Popup(false)
            {
                Content = frameContainer,
                Padding = new Thickness(20),
                CloseWhenBackgroundIsClicked = false,
            };

            // Subscribed before the push so that the hook also runs for the first appearance.
            modal.Appearing += (sd, er) =>
            {
                DialogAppearing?.Invoke();
            };

            // Awaiting the push waits only until the popup is shown, not for the user's choice;
            // the choice arrives through tcs below.
            await PopupNavigation.Instance.PushAsync(modal);

            IsItemChooseOpen = false;
            // Suspends until the close handler or the selection handler completes tcs.
            return await tcs.Task;
        }
    }

    /// <summary>
    /// Combines a SearchBar, a header row of column titles and a CollectionView, all bound to
    /// properties of this object because the constructor sets BindingContext to itself.
    /// </summary>
    public class ItemChooseListView : StackLayout
    {
        private ObservableRangeCollection<ItemListVir> dataItemList;
        private bool isVisibleTabletLabel;
        private bool isVisibleMobileLabel;
        private StackLayout headerLayout;
        private CollectionView collectionView;
        /// <summary>
        /// Static, so this one column definition sits in the header grid and in every row grid;
        /// changing its Width in OnSizeAllocated resizes the barcode column everywhere at once,
        /// across all instances.
        /// </summary>
        private static ColumnDefinition cold = new ColumnDefinition();
        /// <summary>
        /// Second row of each item grid, shared in the same way; its height is 0 on tablets and
        /// Auto on phones, where it shows the item code under the name.
        /// </summary>
        private static RowDefinition rowd = new RowDefinition() { Height = 35 };
        /// <summary>
        /// Re-entry guard for CollectionView_SelectionChanged.
        /// </summary>
        private bool IsTapped;

        /// <summary>
        /// Unfiltered source list; FilterData always filters from this list, so clearing the search
        /// brings back every item.
        /// </summary>
        public List<ItemSync> AllDataItemList { get; set; }
        public ObservableRangeCollection<ItemListVir> DataItemList
        {
            get { return dataItemList; }
            set
            {
                dataItemList = value;
                OnPropertyChanged(nameof(DataItemList));
            }
        }

        public bool IsVisibleTabletLabel
        {
            get
            { return isVisibleTabletLabel; }
            set
            {
                isVisibleTabletLabel = value;
                OnPropertyChanged(nameof(IsVisibleTabletLabel));
            }
        }

        public bool IsVisibleMobileLabel
        {
            get
            { return isVisibleMobileLabel; }
            set
            {
                isVisibleMobileLabel = value;
                OnPropertyChanged(nameof(IsVisibleMobileLabel));
            }
        }

        public event EventHandler<ItemListVir> ItemSelected;

        private string searchText;
        /// <summary>
        /// Bound to the SearchBar text, so each edit lands here and triggers a refilter.
        /// </summary>
        public string SearchText
        {
            get
            {
                return searchText;
            }
            set
            {
                searchText = value;
                OnPropertyChanged(nameof(SearchText));
                FilterData();
            }
        }
        /// <summary>
        /// DataItemList must exist before FilterData runs, since FilterData fills it with
        /// ReplaceRange. BindingContext is set last, and the bindings created in
        /// InitializeItemListView then resolve against this object.
        /// </summary>
        public ItemChooseListView(List<ItemSync> itemList)
        {
            AllDataItemList = itemList;
            DataItemList = new ObservableRangeCollection<ItemListVir>();
            FilterData();
            InitializeItemListView();
            BindingContext = this;
        }
        /// <summary>
        /// Rebuilds DataItemList from AllDataItemList. A null, empty or whitespace search keeps
        /// every item. Otherwise an item stays if its name, code or barcode matches in lower case.
        /// </summary>
        private void FilterData()
        {
            string lowerString = searchText?.ToLower();
            var tempListCollection = AllDataItemList;

            if (!string.IsNullOrWhiteSpace(lowerString))
            {
                // The ISMCM option selects substring matching; without it, a field must begin with
                // the search text. Example: searching "ab" keeps an item named "Cabbage" when
                // ISMCM is set but drops it otherwise, while "cab" keeps it in both modes.
                if (Globals.Options.options.ISMCM)
                    tempListCollection = tempListCollection.FindAll(d =>
                                d.item_name?.ToLower().Contains(lowerString) == true ||
                                d.item_code?.ToLower().Contains(lowerString) == true ||
                                d.barcode?.ToLower().Contains(lowerString) == true);
                else
                    tempListCollection = tempListCollection.FindAll(d =>
                              d.item_name?.ToLower().StartsWith(lowerString,StringComparison.Ordinal) == true ||
                              d.item_code?.ToLower().StartsWith(lowerString, StringComparison.Ordinal) == true ||
                              d.barcode?.ToLower().StartsWith(lowerString, StringComparison.Ordinal) == true);
            }
            // Each kept ItemSync is copied field by field into a new ItemListVir; these copies are
            // what the list displays and what ItemSelected hands out.
            IEnumerable<ItemListVir> tempItemListVir = tempListCollection.Select(x => new ItemListVir()
            {
                itemid = x.itemid,
                unit = x.unit,
                barcode = x.barcode,
                item_code = x.item_code,
                color = x.color,
                size = x.size,
                brand = x.brand,
                all_warehouse_stock = x.all_warehouse_stock,
                costing_item = x.costing_item,
                costing_itemid = x.costing_itemid,
                costing_require_qty = x.costing_require_qty,
                costing_sorting_no = x.costing_sorting_no,
                country = x.country,
                current_warehouse_stock = x.current_warehouse_stock,
                item_name = x.item_name,
                subgroupid = x.subgroupid,
                groupid = x.groupid,
                item_subgroup = x.item_subgroup,
                item_group = x.item_group,
                serial = x.serial,
                expire = x.expire,
                description = x.description,
                fqitemid = x.fqitemid,
            });

            // Swaps the contents of the existing collection rather than assigning a new one, so
            // the ItemsSource binding stays on the same instance.
            DataItemList.ReplaceRange(tempItemListVir);
        }
        private void InitializeItemListView()
        {
            SearchBar searchbar = new SearchBar
            {
                Placeholder = AppResources.Search
            };
            // The binding path resolves against this view, which the constructor sets as
            // BindingContext.
            searchbar.SetBinding(SearchBar.TextProperty, nameof(SearchText));

            InitializeHeader();
            InitializeBody();
            Spacing = 10;
            Padding = new Thickness(10, 13, 10, 10);
            Children.Add(searchbar);
            Children.Add(headerLayout);
            Children.Add(collectionView);
        }

        private void InitializeHeader()
        {
            Label txtItemName = new Label()
            {
                Text = AppResources.ItemNameUnit,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };
            Label txtBarcode = new Label()
            {
                Text = AppResources.Barcode,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };
            // The barcode title is shown only in the tablet layout, matching the barcode column in
            // each row.
            txtBarcode.SetBinding(VisualElement.IsVisibleProperty, nameof(IsVisibleTabletLabel));
            Label txtGroup = new Label()
            {
                Text = AppResources.Group,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };
            Label txtSubGroup = new Label()
            {
                Text = AppResources.SubGroup,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };


            Grid grid = new Grid()
            {
                RowSpacing = 0,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(10, 10, 10, 5),
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            // Shared barcode column; OnSizeAllocated sets its width to 0 on phones and to one star
            // on tablets.
            grid.ColumnDefinitions.Add(cold);
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            grid.Children.Add(txtItemName, 0, 0);
            grid.Children.Add(txtBarcode, 1, 0);
            grid.Children.Add(txtGroup, 2, 0);
            grid.Children.Add(txtSubGroup, 3, 0);


            var frame = new Frame
            {
                Style = (Style)Application.Current.Resources["HFrame"],
                Content = new StackLayout { Children = { grid } }
            };

            headerLayout = new StackLayout
            {
                Children = { frame }
            };
        }

        private void InitializeBody()
        {
            var collView = new CollectionView
            {
                SelectionMode = SelectionMode.Single,
                ItemTemplate = new DataTemplate(() =>
                {
                    Label txtItemName = new Label()
                    {
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment = TextAlignment.Start,
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        LineBreakMode = LineBreakMode.WordWrap
                    };
                    txtItemName.SetBinding(Label.TextProperty, nameof(ItemListVir.itemname));
                    Label txtBarcode = new Label()
                    {
                        HorizontalTextAlignment = TextAlignment.Start,
                        Style = (Style)Application.Current.Resources["TextStyle"]
                    };
                    txtBarcode.SetBinding(Label.TextProperty, nameof(ItemListVir.item_code));
                    // Each row gets its item as BindingContext, so visibility is read from the
                    // CollectionView, whose BindingContext is inherited from this view. The
                    // template runs when rows are created, after collectionView has been assigned
                    // below, so the source is set by then.
                    txtBarcode.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext." + nameof(IsVisibleTabletLabel), source: collectionView));
                    Label txtItemCodeVertical = new Label()
                    {
                        HorizontalTextAlignment = TextAlignment.Start,
                        Style = (Style)Application.Current.Resources["TextStyle"]
                    };
                    txtItemCodeVertical.SetBinding(Label.TextProperty, nameof(ItemListVir.item_code));
                    // Phone counterpart: the item code appears in the second row under the name
                    // while the barcode column is hidden.
                    txtItemCodeVertical.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext." + nameof(IsVisibleMobileLabel), source: collectionView));
                    Label txtGroup = new Label()
                    {
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment = TextAlignment.Start,
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        LineBreakMode = LineBreakMode.WordWrap
                    };
                    // Nested path through the item's group object to its group name.
                    txtGroup.SetBinding(Label.TextProperty, nameof(ItemListVir.item_group) + "." + nameof(ItemGroup.groupname));
                    Label txtSubGroup = new Label()
                    {
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment = TextAlignment.Start,
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        LineBreakMode = LineBreakMode.WordWrap
                    };
                    txtSubGroup.SetBinding(Label.TextProperty, nameof(ItemListVir.item_subgroup) + "." + nameof(ItemSubGroup.subgroupname));

                    Grid grid = new Grid()
                    {
                        RowSpacing = 0,
                        ColumnSpacing = 0,
                        Padding = 10,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand
                    };
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    // Shared static row, so its height follows the phone or tablet switch in every
                    // row.
                    grid.RowDefinitions.Add(rowd);
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                    grid.ColumnDefinitions.Add(cold);
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                    grid.Children.Add(txtItemName, 0, 0);
                    grid.Children.Add(txtItemCodeVertical, 0, 1);
                    grid.Children.Add(txtBarcode, 1, 0);
                    grid.Children.Add(txtGroup, 2, 0);
                    grid.Children.Add(txtSubGroup, 3, 0);

                    var boxView = new BoxView { Style = (Style)Application.Current.Resources["SeparatorLine"] };


                    return new StackLayout
                    {
                        Padding = 0,
                        Spacing = 0,
                        Children = { grid, boxView },
                    };
                })
            };
            // The field is assigned before any row template runs, which lets the row bindings
            // above use it as their source.
            this.collectionView = collView;
            this.collectionView.SetBinding(ItemsView.ItemsSourceProperty, nameof(DataItemList));
            this.collectionView.SelectionChanged += CollectionView_SelectionChanged;
        }
        /// <summary>
        /// Runs on every size allocation but checks only whether the device is a phone, so the
        /// layout does not depend on the allocated width or height.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (Globals.Variables.isPhone)
            {
                // Phone layout: the barcode column gets width 0 and the second row is sized to its
                // content, so the item code moves below the name. Because rowd and cold are
                // static, every ItemChooseListView shares this state.
                rowd.Height = GridLength.Auto;
                cold.Width = 0;
                IsVisibleTabletLabel = false;
                IsVisibleMobileLabel = true;
            }
            else
            {
                // Tablet layout: the second row is collapsed and the barcode column returns to one
                // star, giving name, barcode, group and subgroup columns in a 2:1:1:1 ratio.
                rowd.Height = 0;
                cold.Width = new GridLength(1, GridUnitType.Star);
                IsVisibleTabletLabel = true;
                IsVisibleMobileLabel = false;
            }
        }
        /// <summary>
        /// Forwards a single-selection change as ItemSelected and ignores empty selections and
        /// entries that are not ItemListVir. The selection is left in place, so selecting the same
        /// row again does not raise SelectionChanged.
        /// </summary>
        private void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            if (args.CurrentSelection is null || args.CurrentSelection.Count < 1)
            {
                return;
            }
            var item = args.CurrentSelection.First() as ItemListVir;
            if (item is null)
            {
                return;
            }
            // Blocks a nested call made while the ItemSelected handlers are still running. The
            // flag is cleared as soon as Invoke returns, which for an async handler happens at its
            // first await.
            if (IsTapped)
            {
                return;
            }
            IsTapped = true;
            ItemSelected?.Invoke(this, item);
            IsTapped = false;
        }
    }
}
