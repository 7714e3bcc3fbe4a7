/*
 * Builds, in code, the column headers and scrolling row lists for this page's credit-note and
 * warranty views, plus the header for the sale-activity view. Header methods put a framed grid of
 * bold captions into headerLayout. Body methods build a single-selection CollectionView whose item
 * template lays each record out as a grid over a separator line, wrap it in a pull-to-refresh
 * RefreshView and append it to bodyLayout. Header and row grids reuse the page's column
 * definitions cold, nocold and cus_cold so captions line up with cells. Body methods also store
 * their list in the collectionView field, which the warranty template reads back for one binding.
 */
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;
using RalriVio.ViewModels;
using Plugin.Media.Abstractions;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class SaleCustomerDashboardDetailPage : ContentPage
    {
        #region CreditNote
        /// <summary>
        /// Builds the credit-note list; every row shows reference id and creation date on the left,
        /// the note in the middle and the amount on the right.
        /// </summary>
        void InitializeCreditNoteBody()
        {
            var all = new CollectionView
            {
                SelectionMode = SelectionMode.Single,
                ItemTemplate = new DataTemplate(() =>
                {
                    // Inside the template the binding context is the credit-note item, so these
                    // paths are looked up on each item.
                    var cnote_ref_id = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                    cnote_ref_id.SetBinding(Label.TextProperty, new Binding("cnote_ref_id"));

                    var createdate = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                    createdate.SetBinding(Label.TextProperty, new Binding("createdate", stringFormat: Variables.DateTimeFormat));

                    var note = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.TailTruncation };
                    note.SetBinding(Label.TextProperty, new Binding("note"));
                    // Setting source to the page makes the note follow the page's own
                    // IsVisibleTabletLabel instead of looking that property up on the item.
                    note.SetBinding(IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: this));

                    var paid_amount = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.End };
                    // Despite its variable name, this cell shows total_amount, formatted with
                    // SpDecFormat and right-aligned in the last column.
                    paid_amount.SetBinding(Label.TextProperty, new Binding("total_amount", stringFormat: Options.options.SpDecFormat));

                    // Three columns: two star columns around the shared cold column, so the middle
                    // column's width comes from cold and the outer two split what remains.
                    var grid = new Grid
                    {
                        RowSpacing = 0,
                        ColumnSpacing = 5,
                        Padding = new Thickness(10, 5, 10, 5),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        RowDefinitions =
                    {
                        new RowDefinition {Height = GridLength.Auto },
                        new RowDefinition {Height = GridLength.Auto },
                    },
                        ColumnDefinitions =
                    {
                        new ColumnDefinition {Width = GridLength.Star },
                        cold,
                        new ColumnDefinition {Width= GridLength.Star}
                    }
                    };

                    // Reference id sits over the date in column 0, the note spans both rows of
                    // column 1, and the amount takes only the top row of column 2.
                    grid.Children.Add(cnote_ref_id, 0, 0);
                    grid.Children.Add(createdate, 0, 1);
                    grid.Children.Add(note, 1, 0);
                    Grid.SetRowSpan(note, 2);
                    grid.Children.Add(paid_amount, 2, 0);

                    var sep = new BoxView { Style = (Style)Application.Current.Resources["SeparatorLine"] };

                    var layout = new StackLayout
                    {
                        Padding = 0,
                        Spacing = 0,
                        Children = { grid, sep }
                    };

                    return layout;
                })
            };

            // The field is overwritten by whichever body method ran last, so it refers to the list
            // currently on screen.
            collectionView = all;

            // Resolved on the BindingContext the list inherits, so the page's context must expose
            // CreditNoteList.
            all.SetBinding(ItemsView.ItemsSourceProperty, new Binding("CreditNoteList"));

            all.SelectionChanged += CreditNoteCollectionView_SelectionChanged;

            var refreshView = new RefreshView
            {
                Content = all
            };
            // Pulling down runs LoadItemsCommand; the two-way IsRefreshing binding lets the pull
            // set it to true and lets the context set it back to false to hide the spinner.
            refreshView.SetBinding(RefreshView.CommandProperty, new Binding("LoadItemsCommand"));
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, new Binding("IsRefreshing", BindingMode.TwoWay));

            // Adds to bodyLayout rather than replacing its content.
            bodyLayout.Children.Add(refreshView);
        }
        #endregion 
        #region Warranty
        /// <summary>
        /// Builds the warranty caption row, whose four columns match the row grid in
        /// InitializeWarrantyBody.
        /// </summary>
        void InitializeWarrantyHeader()
        {
            // One caption covers both values because column 0 of each row stacks the warranty
            // number over its date.
            var warranty_no = new Label { Text = $"{AppResources.WarrantyId}/{AppResources.Date}", Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };

            var wcus = new Label { Text = AppResources.Customer, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            // With no source these bindings resolve on the header's inherited BindingContext; rows
            // read IsVisibleCustomerLabel from the same kind of context, so caption and cells hide
            // together.
            wcus.SetBinding(IsVisibleProperty, new Binding("IsVisibleCustomerLabel"));

            var wsp = new Label { Text = AppResources.SalePerson, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            wsp.SetBinding(IsVisibleProperty, new Binding("IsVisibleTabletLabel"));

            var wroute = new Label { Text = AppResources.Route, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };

            wroute.SetBinding(IsVisibleProperty, new Binding("IsVisibleTabletLabel"));

            // Column order nocold, cus_cold, star, cold is repeated in the row grid; changing one
            // without the other misaligns captions and cells.
            var grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 5,
                Padding = new Thickness(10, 10, 10, 5),
                RowDefinitions =
            {
                new RowDefinition {Height = GridLength.Auto },
            },
                ColumnDefinitions =
            {
                nocold,
                cus_cold,
                new ColumnDefinition {Width=new GridLength(1, GridUnitType.Star)},
                cold,
                }
            };

            grid.Children.Add(warranty_no, 0, 0);
            grid.Children.Add(wcus, 1, 0);
            grid.Children.Add(wsp, 2, 0);
            grid.Children.Add(wroute, 3, 0);

            var frame = new Frame
            {
                Style = (Style)Application.Current.Resources["HFrame"],
                Content = new StackLayout
                {
                    Children = { grid }
                }
            };

            headerLayout.Children.Add(frame);
        }
        /// <summary>
        /// Builds the warranty list; every row shows number and date, then customer, sales person
        /// and route, each from the bound warranty item.
        /// </summary>
        void InitializeWarrantyBody()
        {
            var all = new CollectionView
            {
                SelectionMode = SelectionMode.Single,
                ItemTemplate = new DataTemplate(() =>
                {
                    var warranty_no = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                    warranty_no.SetBinding(Label.TextProperty, new Binding("warranty_no"));

                    var wdate = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.TailTruncation };
                    wdate.SetBinding(Label.TextProperty, new Binding("wdate", stringFormat: Variables.DateTimeFormat));

                    var wcus = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.TailTruncation };
                    // Dotted paths read the name from the nested customer, sales person and route
                    // objects of each warranty.
                    wcus.SetBinding(Label.TextProperty, new Binding("sale_customer.name"));
                    // The collectionView field is read when each row is built, after it was set to
                    // this list at 212, so this follows IsVisibleCustomerLabel on the list's
                    // BindingContext rather than on the item.
                    wcus.SetBinding(IsVisibleProperty, new Binding("BindingContext.IsVisibleCustomerLabel", source: collectionView));

                    var wsp = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.TailTruncation };
                    wsp.SetBinding(Label.TextProperty, new Binding("sale_person.name"));
                    // Sales person and route follow the page's own IsVisibleTabletLabel, matching
                    // their header captions.
                    wsp.SetBinding(IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: this));

                    var wroute = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                    wroute.SetBinding(Label.TextProperty, new Binding("route.name"));

                    wroute.SetBinding(IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: this));

                    var grid = new Grid
                    {
                        RowSpacing = 0,
                        ColumnSpacing = 5,
                        Padding = 10,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        RowDefinitions =
                    {
                        new RowDefinition {Height = GridLength.Auto },
                        new RowDefinition {Height = GridLength.Auto },
                    },
                        ColumnDefinitions =
                    {
                        nocold,
                        cus_cold,
                        new ColumnDefinition {Width=new GridLength(1, GridUnitType.Star) },
                        cold,
                    }
                    };

                    // Number over date in column 0; customer, sales person and route each span
                    // both rows so they sit beside that two-line block.
                    grid.Children.Add(warranty_no, 0, 0);
                    grid.Children.Add(wdate, 0, 1);
                    grid.Children.Add(wcus, 1, 0);
                    Grid.SetRowSpan(wcus, 2);
                    grid.Children.Add(wsp, 2, 0);
                    Grid.SetRowSpan(wsp, 2);
                    grid.Children.Add(wroute, 3, 0);
                    Grid.SetRowSpan(wroute, 2);

                    var sep = new BoxView { Style = (Style)Application.Current.Resources["SeparatorLine"] };

                    var layout = new StackLayout
                    {
                        Padding = 0,
                        Spacing = 0,
                        Children = { grid, sep }
                    };

                    return layout;
                })
            };

            // Needed before rows are realized, because the customer-visibility binding above uses
            // this field as its source.
            collectionView = all;

            // The context behind the list must expose WarrantyList.
            all.SetBinding(ItemsView.ItemsSourceProperty, new Binding("WarrantyList"));

            all.SelectionChanged += WarrantyCollectionView_SelectionChanged;

            var refreshView = new RefreshView
            {
                Content = all
            };
            // Same pull-to-refresh contract as the credit-note list: the command reloads, and the
            // context clears IsRefreshing when done.
            refreshView.SetBinding(RefreshView.CommandProperty, new Binding("LoadItemsCommand"));
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, new Binding("IsRefreshing", BindingMode.TwoWay));

            bodyLayout.Children.Add(refreshView);
        }
        #endregion 
        #region SaleActivity
        /// <summary>
        /// Builds the caption row for the sale-activity view: action type and date, description,
        /// media used and recipient.
        /// </summary>
        void InitializeActivityHeader()
        {
            var adate = new Label { Text = AppResources.ActionTypeDate, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };

            var des = new Label { Text = AppResources.Description, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            // Description and media captions hide when IsVisibleTabletLabel is false on the
            // header's inherited context; the other two stay visible.
            des.SetBinding(IsVisibleProperty, new Binding("IsVisibleTabletLabel"));

            var media = new Label { Text = AppResources.UsedMedia, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            media.SetBinding(IsVisibleProperty, new Binding("IsVisibleTabletLabel"));

            var to = new Label { Text = AppResources.CustomerActivityTo, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };

            // Unlike the warranty grids, columns 1 and 2 both use cold and column spacing is 0;
            // the two star columns share the remaining width equally.
            var grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(10, 10, 10, 5),
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Auto },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width=new GridLength(1, GridUnitType.Star)},
                    cold,
                    cold,
                    new ColumnDefinition {Width=new GridLength(1, GridUnitType.Star) }
                }
            };

            grid.Children.Add(adate, 0, 0);
            grid.Children.Add(des, 1, 0);
            grid.Children.Add(media, 2, 0);
            grid.Children.Add(to, 3, 0);

            var frame = new Frame
            {
                Style = (Style)Application.Current.Resources["HFrame"],
                Content = new StackLayout
                {
                    Children = { grid }
                }
            };

            // Wrapped in an HFrame-styled frame like the warranty header before being added to
            // headerLayout.
            headerLayout.Children.Add(frame);
        }
        #endregion 
    }
}
