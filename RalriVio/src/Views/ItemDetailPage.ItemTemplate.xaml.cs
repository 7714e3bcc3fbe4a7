/*
 * Builds the cell template for an item list, where each cell is a four-row grid of labels for
 * name, code, unit and quantity inside a rounded gray frame. Every binding path resolves against
 * the cell's own binding context, which must expose a_item and f_a_qty; a path that does not
 * resolve leaves that label empty rather than throwing.
 */
using System;

using RalriVio.ViewModels;
using Xamarin.Forms;
using System.Net.Http;
using RalriVio.Models;
using RalriVio.Helpers;
using AzureBlobHelper;
using Rg.Plugins.Popup.Services;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using System.Web;
using Microsoft.AspNetCore.Http.Connections;
using RalriVio.Converters;
using RalriVio.Controls;
using static System.Math;
using Plugin.Messaging;
using Plugin.Media;
using SignaturePad.Forms;
using Xamarin.Essentials;

namespace RalriVio.Views
{
    public partial class ItemDetailPage : ContentPage
    {
        /// <summary>
        /// Static and parameterless, so the template holds no page state and depends only on each
        /// cell's binding context.
        /// </summary>
        private static DataTemplate CreateItemTemplate()
        {
            // The factory runs for every cell created, so each cell gets its own controls; a view
            // has one parent, so one grid could not be shared.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(10)
                };
                // One star column takes the full width, and four Auto rows fit their labels, so
                // the row indexes 0 to 3 below must stay within these.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var nameLabel = new Label();
                Grid.SetRow(nameLabel, 0);
                nameLabel.SetBinding(Label.TextProperty, "a_item.item_name");
                // A dynamic resource looks the style up by key at runtime and follows later
                // changes to that resource.
                nameLabel.SetDynamicResource(VisualElement.StyleProperty, "TextStyle");
                grid.Children.Add(nameLabel);

                var codeLabel = new Label();
                Grid.SetRow(codeLabel, 1);
                codeLabel.SetBinding(Label.TextProperty, "a_item.item_code");
                codeLabel.SetDynamicResource(VisualElement.StyleProperty, "TextStyle");
                grid.Children.Add(codeLabel);

                // The unit row uses HideEmptyLabel rather than Label, unlike the other three rows.
                var unitLabel = new HideEmptyLabel();
                Grid.SetRow(unitLabel, 2);
                unitLabel.SetBinding(Label.TextProperty, "a_item.unit");
                unitLabel.SetDynamicResource(VisualElement.StyleProperty, "TextStyle");
                grid.Children.Add(unitLabel);

                var qtyLabel = new Label();
                Grid.SetRow(qtyLabel, 3);
                // Quantity binds to f_a_qty on the context itself, not under a_item like the other
                // rows.
                qtyLabel.SetBinding(Label.TextProperty, "f_a_qty");
                qtyLabel.SetDynamicResource(VisualElement.StyleProperty, "TextStyle");
                grid.Children.Add(qtyLabel);

                var innerStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0
                };
                innerStack.Children.Add(grid);

                var frame = new Frame
                {
                    CornerRadius = 20,
                    Padding = new Thickness(5),
                    HasShadow = false,
                    BorderColor = Color.Gray,
                    Content = innerStack
                };

                // Padding of 5 on the left and top only offsets each frame; this stack is the
                // template's root view.
                var outerStack = new StackLayout
                {
                    Spacing = 0,
                    Padding = new Thickness(5, 5, 0, 0)
                };
                outerStack.Children.Add(frame);

                return outerStack;
            });
        }
    }
}
