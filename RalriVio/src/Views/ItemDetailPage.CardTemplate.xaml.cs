/*
 * Builds, in code, the DataTemplate for item cards. Each card is a gray-bordered frame with
 * corners of radius 20, holding a one-column grid of four styled labels bound to an item's name,
 * code, unit and costing quantity. FindResource supplies the label style by looking in the page's
 * resources and then the application's. It is called inside the template factory, so "TextStyle"
 * must be resolvable whenever a card is created, not only when LoadDataTemplate runs.
 */
using RalriVio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class ItemDetailPage : ContentPage
    {   
        /// <summary>
        /// Page-level resources win over application-level ones with the same key. If neither
        /// dictionary has the key, the application dictionary's indexer throws KeyNotFoundException
        /// rather than returning null.
        /// </summary>
        private object FindResource(string key)
        {
            return Resources.TryGetValue(key, out var value) ? value : Application.Current.Resources[key];
        }

        /// <summary>
        /// The factory runs once for each item that needs a view, so every card gets its own
        /// controls. The bindings resolve against that item's Item through its
        /// BindingContext.
        /// </summary>
        public DataTemplate LoadDataTemplate()
        {
            // Only this factory is kept, and nothing in it runs until the template is used, so
            // each card gets new controls.
            DataTemplate framTemp = new DataTemplate(() =>
            {
                // Thickness(5, 5, 0, 0) gives 5 on the left and top and 0 on the right and bottom.
                StackLayout stkOuter = new StackLayout()
                {
                    Padding = new Thickness(5, 5, 0, 0)
                };

	            Frame fram = new Frame
                {
                    CornerRadius = 20,
                    Padding = new Thickness(5),
                    HasShadow = false,
                    BorderColor = Color.Gray,
                };

                StackLayout stkMain = new StackLayout()
                {
                    Orientation = StackOrientation.Vertical,
                    Spacing = 0
                };

                // The single "*" column takes the full width. Each "Auto" row is as tall as its
                // label, so the four rows stack with no fixed heights.
                Grid grdMain = new Grid()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(10),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition{ Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") },
                    },
                    RowDefinitions =
                    {
                        new RowDefinition{ Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") },
                        new RowDefinition{ Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") },
                        new RowDefinition{ Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") },
                        new RowDefinition{ Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") }
                    }
                };

                // CharacterWrap lets a long name break between any characters, not only at spaces.
                // The other labels keep the style's line breaking.
                Controls.HideEmptyLabel lbl = new Controls.HideEmptyLabel()
                {
                    Style = (Style)FindResource("TextStyle"),
                    LineBreakMode = LineBreakMode.CharacterWrap
                };
                // Rows 0 to 3 put name, code, unit and costing quantity in that top-to-bottom
                // order.
                Grid.SetRow(lbl, 0);
                lbl.SetBinding(Controls.HideEmptyLabel.TextProperty, new Binding(nameof(Models.Item.item_name)));
                grdMain.Children.Add(lbl);

                Controls.HideEmptyLabel lblCode = new Controls.HideEmptyLabel()
                {
                    Style = (Style)FindResource("TextStyle"),
                };
                Grid.SetRow(lblCode, 1);
                lblCode.SetBinding(Controls.HideEmptyLabel.TextProperty, new Binding(nameof(Models.Item.item_code)));
                grdMain.Children.Add(lblCode);

                Controls.HideEmptyLabel lblUnit = new Controls.HideEmptyLabel()
                {
                    Style = (Style)FindResource("TextStyle")
                };
                Grid.SetRow(lblUnit, 2);
                lblUnit.SetBinding(Controls.HideEmptyLabel.TextProperty, new Binding(nameof(Models.Item.unit)));
                grdMain.Children.Add(lblUnit);


                Controls.HideEmptyLabel lblCostingQty = new Controls.HideEmptyLabel()
                {
                    Style = (Style)FindResource("TextStyle")
                };
                Grid.SetRow(lblCostingQty, 3);
                lblCostingQty.SetBinding(Controls.HideEmptyLabel.TextProperty, new Binding(nameof(Models.Item.f_costing_require_qty)));
                grdMain.Children.Add(lblCostingQty);

                // Nesting is built from the inside out: grid in stkMain, stkMain in the frame,
                // frame in stkOuter.
                stkMain.Children.Add(grdMain);
                fram.Content = stkMain;
                stkOuter.Children.Add(fram);
                // stkOuter is the root view of each card, so its padding sits outside the frame's
                // border.
                return stkOuter;
            });
            return framTemp;
        }

    }
}
