/*
 * Builds the page's detail list in code: a single-selection CollectionView whose template lays out
 * each row as a five-column grid with a separator line beneath, wrapped in a RefreshView that is
 * added to itemVieBodyLayout. Each row's labels bind to fields of that row's item. Paired tablet
 * and mobile labels show or hide by binding back through the collection view to flags on the
 * page's BindingContext. Items come from DataDetailList, and selection goes to
 * Item_CollectionView_SelectionChanged. Pull-to-refresh runs LoadItemsCommand, with IsBusy
 * tracking the refresh state in both directions.
 */
using RalriVio.Globals;
using RalriVio.ViewModels;
using Xamarin.Forms;

namespace RalriVio.Views
{
    public partial class PurchaseRequestListPage : ContentPage
    {
        /// <summary>
        /// Adds its result to itemVieBodyLayout as the last step, so that container must already
        /// exist when this runs or the call throws.
        /// </summary>
        void InitializeDetailBody()
        {
            // The template lambda below reads this field but only runs when rows are realized,
            // which is after the assignment completes, so the bindings that use it as a source see
            // the finished collection view.
            item_collectionView = new CollectionView
            {
                SelectionMode = SelectionMode.Single,
                ItemTemplate = new DataTemplate(() =>
                {
                    #region Labels
                    // Labels with no IsVisible binding, such as this one, the item code, the
                    // request reference and the quantity, appear in both the tablet and the mobile
                    // layout.
                    var itemname_label = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.TailTruncation,
						LineHeight = .6
                    };
                    // Paths without an explicit source resolve against the row's own item, not the
                    // page's view model.
                    itemname_label.SetBinding(Label.TextProperty, "itemname");

                    var itemid_label = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start
                    };
                    itemid_label.SetBinding(Label.TextProperty, "item_code");

                    var tab_group_label = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        LineHeight = .6
                    };
                    // A nested path: if item or item_group is null along the way, the binding
                    // resolves to no value and the label stays blank.
                    tab_group_label.SetBinding(Label.TextProperty, "item.item_group.group_name");
                    // The source is item_collectionView, so the path starts at the collection view
                    // and reads its BindingContext, letting a row reach a page-level flag even
                    // though its own context is the item.
                    tab_group_label.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: item_collectionView));

                    // Same text as the tablet group label but placed in column 0, rows 2 and 3, so
                    // the mobile layout keeps grouping under the item name.
                    var mob_group_label = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        LineHeight = .6
                    };
                    mob_group_label.SetBinding(Label.TextProperty, "item.item_group.group_name");
                    mob_group_label.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleMobileLabel", source: item_collectionView));

                    var tab_subgroup_label = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.TailTruncation,
						LineHeight = .6
                    };
                    tab_subgroup_label.SetBinding(Label.TextProperty, "item.item_subgroup.subgroupname");
                    tab_subgroup_label.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: item_collectionView));

                    var mob_subgroup_label = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.TailTruncation,
						LineHeight = .6
                    };
                    mob_subgroup_label.SetBinding(Label.TextProperty, "item.item_subgroup.subgroupname");
                    mob_subgroup_label.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleMobileLabel", source: item_collectionView));

                    var tab_pr_ref_label = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.TailTruncation,
                    };
                    tab_pr_ref_label.SetBinding(Label.TextProperty, "refid");

                    var tab_prdate_label = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.TailTruncation,
                    };
                    // The same prdate value is bound twice, once for each layout, because the
                    // tablet and mobile copies sit in different grid cells.
                    tab_prdate_label.SetBinding(Label.TextProperty, "prdate", stringFormat: Variables.DateTimeFormat);
                    tab_prdate_label.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: item_collectionView));

                    var mob_prdate_label = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.TailTruncation,
                    };
                    mob_prdate_label.SetBinding(Label.TextProperty, "prdate", stringFormat: Variables.DateTimeFormat);
                    mob_prdate_label.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleMobileLabel", source: item_collectionView));

                    var tab_exdate_label = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                    };
                    // The prefix is concatenated into the format string that String.Format
                    // receives, so the date only appears if Variables.DateFormat itself carries
                    // the placeholder.
                    tab_exdate_label.SetBinding(Label.TextProperty, "expecteddate", stringFormat: "Expected in " + Variables.DateFormat);
                    tab_exdate_label.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: item_collectionView));

                    var mob_exdate_label = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.TailTruncation,
                    };
                    mob_exdate_label.SetBinding(Label.TextProperty, "expecteddate", stringFormat: "Expected in " + Variables.DateFormat);
                    mob_exdate_label.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleMobileLabel", source: item_collectionView));

                    var tab_uid = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.TailTruncation,
                    };
                    tab_uid.SetBinding(Label.TextProperty, "requestby_name");
                    tab_uid.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: item_collectionView));

                    var mob_uid = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.TailTruncation,
                    };
                    mob_uid.SetBinding(Label.TextProperty, "requestby_name");
                    mob_uid.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleMobileLabel", source: item_collectionView));


                    var qty_label = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.End
                    };
                    // Quantity uses the decimal format from Options.options and is right-aligned
                    // inside the fixed 70-unit last column.
                    qty_label.SetBinding(Label.TextProperty, "qty", stringFormat: Options.options.QtDecFormat);
                    #endregion

                    // Four auto-height rows and five columns. The columns are 1.5 star for the
                    // name, group_cold, 1 star, cold, and 70 units for the quantity. Example: if
                    // group_cold and cold took no width and 250 units remained after the fixed
                    // column, column 0 would get 150 and column 2 would get 100. group_cold and
                    // cold are page fields reused by every row's grid.
                    var grid = new Grid()
                    {
                        RowSpacing = 0,
                        ColumnSpacing = 0,
                        Padding = new Thickness(10),
                        BackgroundColor = Color.White,
                        RowDefinitions =
                        {
                            new RowDefinition{Height = GridLength.Auto},
                            new RowDefinition{Height = GridLength.Auto},
                            new RowDefinition{Height = GridLength.Auto},
                            new RowDefinition{Height = GridLength.Auto}
                        },
                        ColumnDefinitions =
                        {
                            new ColumnDefinition{Width = new GridLength(1.5, GridUnitType.Star)},
                            group_cold,
                            new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)},
                            cold,
                            new ColumnDefinition{Width = new GridLength(70)},
                        },
                    };

                    // Column 0 always holds the name and code; rows 2 and 3 receive the group and
                    // subgroup only when the mobile flag makes them visible.
                    grid.Children.Add(itemname_label, 0, 0);
                    grid.Children.Add(itemid_label, 0, 1);
                    grid.Children.Add(mob_group_label, 0, 2);
                    grid.Children.Add(mob_subgroup_label, 0, 3);

                    grid.Children.Add(tab_group_label, 1, 0);
                    grid.Children.Add(tab_subgroup_label, 1, 1);

                    grid.Children.Add(tab_pr_ref_label, 2, 0);
                    // Cells (2,1) and (2,2) each hold one mobile and one tablet label. Only one
                    // label per cell shows when exactly one of IsVisibleTabletLabel and
                    // IsVisibleMobileLabel is true; if both are true, the two labels draw on top
                    // of each other.
                    grid.Children.Add(mob_uid, 2, 1);
                    grid.Children.Add(tab_prdate_label, 2, 1);
                    grid.Children.Add(tab_exdate_label, 2, 2);
                    grid.Children.Add(mob_prdate_label, 2, 2);
                    grid.Children.Add(mob_exdate_label, 2, 3);

                    // Requester goes to column 3 in tablet mode. In mobile mode the requester
                    // moves to (2,1) and column 3 stays empty.
                    grid.Children.Add(tab_uid, 3, 0);
                    grid.Children.Add(qty_label, 4, 0);
                    var boxView = new BoxView();
                    boxView.Style = (Style)Application.Current.Resources["SeparatorLine"];


                    // Zero padding and spacing keep the separator directly under each row's grid.
                    var frame = new StackLayout()
                    {
                        Padding = 0,
                        Spacing = 0,
                        Children = { grid, boxView },
                    };

                    return frame;
                })
                ,
            };

            #region Methodsss
            // Resolved against the page's BindingContext, the same object whose visibility flags
            // the row labels read.
            item_collectionView.SetBinding(ItemsView.ItemsSourceProperty, "DataDetailList");
            // With single selection mode, the handler gets at most one selected item at a time.
            item_collectionView.SelectionChanged += Item_CollectionView_SelectionChanged;
            #endregion

            RefreshView refresh_layout = new RefreshView
            {
                Content = item_collectionView
            };
            // Pulling the list executes LoadItemsCommand from the view model.
            refresh_layout.SetBinding(RefreshView.CommandProperty, "LoadItemsCommand");
            // TwoWay lets the RefreshView set IsBusy to true when the user pulls, and lets the
            // view model stop the spinner by setting IsBusy back to false.
            refresh_layout.SetBinding(RefreshView.IsRefreshingProperty, "IsBusy", BindingMode.TwoWay);

            // Added only after the collection view and its bindings are fully set up.
            itemVieBodyLayout.Children.Add(refresh_layout);
        }
    }
}
