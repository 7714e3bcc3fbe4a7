/*
 * Builds the column-heading row for the transfer detail list. It is a single-row grid of bold
 * labels, wrapped in a styled frame and appended to headerLayout. The first three headings are
 * always present, and the rest depend on the page's Type string. Several labels bind IsVisible to
 * properties of their inherited binding context, so which headings show is decided at runtime.
 */
using RalriVio.Resources;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class WarehouseTransferDetailPage : ContentPage
    {
        /// <summary>
        /// Type is read only once, here, so a later change to Type does not rebuild the columns.
        /// Each call appends another frame to headerLayout, so calling it twice shows two header
        /// rows.
        /// </summary>
        void InitializeDetailHeader()
        {
            var noLBL = new Label() { Text = AppResources.ListNo, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            var codeLBL = new Label() { Text = AppResources.Item, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            var gpLBL = new Label() { Text = AppResources.Group + "/" + AppResources.SubGroup, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            // The binding path is resolved against the label's inherited BindingContext. If that
            // context lacks the property, the binding fails and the label keeps its default
            // visibility of true.
            gpLBL.SetBinding(Label.IsVisibleProperty, "IsVisibleTabletLabel");
            var qtyLBL = new Label() { Text = AppResources.Quantity, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.End };
            var remarkLBL = new Label() { Text = AppResources.Quantity, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.End };
            remarkLBL.SetBinding(Label.IsVisibleProperty, "IsVisibleTabletLabel");
            var unitLBL = new Label() { Text = AppResources.Quantity, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.End };
            unitLBL.SetBinding(Label.IsVisibleProperty, "IsVisibleMobileLabel");
            var whtaLBL = new Label() { Text = AppResources.WarehoustTransferAdjustment, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.End };
            whtaLBL.SetBinding(Label.IsVisibleProperty, "IsVisibleTabletLabel");
            var recivedqtyLBL = new Label() { Text = AppResources.ReceivedQty, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.End };
            recivedqtyLBL.SetBinding(Label.IsVisibleProperty, "IsVisibleTabletLabel");
            var vnoLBL = new Label() { Text = AppResources.VoucherId, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.End };
            vnoLBL.SetBinding(Label.IsVisibleProperty, "IsVisibleVnoLabel");
            // Children.Add(view, left, top) takes the column first and then the row, and every
            // label here sits in row 0.
            var grid = new Grid { RowSpacing = 0, BackgroundColor = Color.Transparent, Padding = new Thickness(10, 10, 10, 5) };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Column 0 has a fixed width of 35 units. Column 1 gets a 1.5 share of whatever width
            // the star-sized columns divide.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 35 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(cold);
            grid.Children.Add(noLBL, 0, 0);
            grid.Children.Add(codeLBL, 1, 0);
            grid.Children.Add(gpLBL, 2, 0);
            // Each branch must add its column definitions so that the label indexes match: "in"
            // adds four columns and fills indexes 3 to 6. If Type matches no branch, the grid
            // keeps three columns and qtyLBL is never placed.
            if (Type == "in")
            {
                grid.ColumnDefinitions.Add(stockin_qty_cold);
                grid.ColumnDefinitions.Add(stockin_qty_cold);
                grid.ColumnDefinitions.Add(stockin_qty_cold);
                grid.ColumnDefinitions.Add(stockin_multi_qty_cold);
                grid.Children.Add(remarkLBL, 3, 0);
                grid.Children.Add(whtaLBL, 4, 0);
                grid.Children.Add(recivedqtyLBL, 5, 0);
                grid.Children.Add(unitLBL, 6, 0);
            }
            else if (Type == "out")
            {
                // The "out" and "sdr" branches build the same layout: one 70-unit quantity column
                // at index 3.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 70 });
                grid.Children.Add(qtyLBL, 3, 0);
            }
            else if (Type == "sdo")
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 70 });
                // The extra column gives the voucher label index 4, and that label's visibility
                // comes from IsVisibleVnoLabel.
                grid.ColumnDefinitions.Add(vno_cold);
                grid.Children.Add(qtyLBL, 3, 0);
                grid.Children.Add(vnoLBL, 4, 0);
            }
            else if (Type == "sdr")
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 70 });
                grid.Children.Add(qtyLBL, 3, 0);
            }
            var headerFrame = new Frame
            {
                Style = (Style)Application.Current.Resources["HFrame"],
                Content = new StackLayout { Children = { grid } }
            };
            // headerLayout must already exist when this runs, since it is used directly.
            headerLayout.Children.Add(headerFrame);
        }
    }
}
