/*
 * Builds the voucher list page in code: toolbar buttons, a bound filter summary, four tappable
 * voucher-type tabs with count badges, a body area and a bound total footer.
 */
using RalriVio.Controls;
using RalriVio.Helpers;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class SaleVoucherListPage : ContentPage
    {
        ContentPage @this;
        StackLayout bodyLayout;
        Grid gridInfoLayout;
        StackLayout sloCustomer;
        StackLayout sloDate;
        StackLayout sloSalePerson;
        StackLayout sloTag;
        Frame fTempSale;
        Frame fSale;
        Frame fSaleReturn;
        Frame fOrder;
        Label lblTempSale;
        Label lblSale;
        Label lblSaleReturn;
        Label lblOrder;

        /// <summary>
        /// Each count badge shares a one-row grid cell with its tab frame, so the badge sits on top
        /// of the tab.
        /// </summary>
        private void InitializeComponent()
        {
            string Translate(string key) => (string)new TranslateExtension { Text = key }.ProvideValue(null);
            T Resource<T>(string key) => (T)Application.Current.Resources[key];

            Label CaptionLabel(string caption) => new Label
            {
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                FormattedText = new FormattedString
                {
                    Spans = { new Span { Text = caption }, new Span { Text = " : " } }
                }
            };

            Label ValueLabel(string path)
            {
                var label = new Label
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Center
                };
                label.SetBinding(Label.TextProperty, path);
                return label;
            }

            DateTimeView DateLabel(string path)
            {
                var view = new DateTimeView
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Center
                };
                view.SetBinding(DateTimeView.DateProperty, path);
                view.SetValue(DateTimeView.IsJustLabelProperty, true);
                view.SetValue(DateTimeView.TextColorProperty, Color.Black);
                return view;
            }

            Label TypeLabel(string key, Color textColor) => new Label
            {
                Text = Translate(key),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(0, 5, 0, 0),
                TextColor = textColor,
                Style = Resource<Style>("TextStyle")
            };

            Frame TypeFrame(Label label, EventHandler tapped)
            {
                var frame = new Frame
                {
                    Padding = new Thickness(10, 5, 10, 5),
                    BackgroundColor = Color.LightGray,
                    CornerRadius = 5,
                    HorizontalOptions = LayoutOptions.Start,
                    Content = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { label }
                    }
                };
                var tap = new TapGestureRecognizer();
                tap.Tapped += tapped;
                frame.GestureRecognizers.Add(tap);
                return frame;
            }

            Frame CountFrame(string visiblePath, string countPath)
            {
                var countLabel = new Label
                {
                    TextColor = Color.White,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Style = Resource<Style>("TextStyle")
                };
                countLabel.SetBinding(Label.TextProperty, countPath);
                var frame = new Frame
                {
                    Style = Resource<Style>("CountFrameStyle"),
                    Content = countLabel
                };
                frame.SetBinding(IsVisibleProperty, visiblePath);
                return frame;
            }

            Grid TypeGrid(Frame typeFrame, Frame countFrame)
            {
                var grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.Children.Add(typeFrame);
                grid.Children.Add(countFrame);
                return grid;
            }

            @this = this;
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            this.SetBinding(TitleProperty, "Title");

            var addItem = new HideableToolbarItem
            {
                Priority = 0,
                Text = "Add",
                IconImageSource = "plus.png",
                Order = ToolbarItemOrder.Primary
            };
            addItem.Clicked += Plus_Clicked;
            addItem.FormParent = this;
            addItem.SetBinding(HideableToolbarItem.IsVisibleProperty, "ShowPlus");
            ToolbarItems.Add(addItem);

            var searchItem = new ToolbarItem
            {
                Priority = 1,
                IconImageSource = "search.png",
                Order = ToolbarItemOrder.Primary
            };
            searchItem.Clicked += SearchBtn_Clicked;
            ToolbarItems.Add(searchItem);

            gridInfoLayout = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(5, 7, 5, 0)
            };
            for (int row = 0; row < 4; row++)
                gridInfoLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridInfoLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            sloCustomer = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { CaptionLabel(Translate("Customer")), ValueLabel("CusName") }
            };
            Grid.SetRow(sloCustomer, 0);
            gridInfoLayout.Children.Add(sloCustomer);

            sloSalePerson = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { CaptionLabel(Translate("SalePerson")), ValueLabel("SalePersonName") }
            };
            Grid.SetRow(sloSalePerson, 1);
            gridInfoLayout.Children.Add(sloSalePerson);

            sloTag = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { CaptionLabel("Tag"), ValueLabel("TagName") }
            };
            Grid.SetRow(sloTag, 2);
            gridInfoLayout.Children.Add(sloTag);

            var toLabel = CaptionLabel(Translate("To"));
            toLabel.Margin = new Thickness(20, 0, 0, 0);
            sloDate = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    CaptionLabel(Translate("From")),
                    DateLabel("SelectedsDate"),
                    toLabel,
                    DateLabel("SelectedeDate")
                }
            };
            sloDate.SetBinding(IsVisibleProperty, "IsDateFilter");
            Grid.SetRow(sloDate, 3);
            gridInfoLayout.Children.Add(sloDate);

            lblTempSale = TypeLabel("Temporary", Color.White);
            fTempSale = TypeFrame(lblTempSale, TempSale_Tapped);
            fTempSale.BackgroundColor = Resource<Color>("Primary");
            fTempSale.IsClippedToBounds = true;

            lblSale = TypeLabel("Sale", Color.Black);
            fSale = TypeFrame(lblSale, Sale_Tapped);
            fSale.IsClippedToBounds = true;

            lblSaleReturn = TypeLabel("SaleReturn", Color.Black);
            fSaleReturn = TypeFrame(lblSaleReturn, SaleReturn_Tapped);

            lblOrder = TypeLabel("Order", Color.Black);
            fOrder = TypeFrame(lblOrder, Order_Tapped);

            var typeLayout = new StackLayout
            {
                Padding = new Thickness(5, 20, 5, 0),
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,
                Children =
                {
                    TypeGrid(fTempSale, CountFrame("IsVisibleTempFrame", "TotalTempVoucherCount")),
                    TypeGrid(fSale, CountFrame("IsVisibleSaleFrame", "TotalVoucherCount")),
                    TypeGrid(fSaleReturn, CountFrame("IsVisibleReturnFrame", "TotalReturnVoucherCount")),
                    TypeGrid(fOrder, CountFrame("IsVisibleOrderFrame", "TotalOrderCount"))
                }
            };

            bodyLayout = new StackLayout
            {
                Padding = new Thickness(5, 0, 5, 0),
                Spacing = 0,
                BackgroundColor = Color.White
            };

            var totalCountLabel = new Label { Style = Resource<Style>("FooterTextStyle") };
            totalCountLabel.SetBinding(Label.TextProperty, new Binding("Count", stringFormat: ": {0:#,0}"));

            var footerLayout = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    bodyLayout,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Padding = new Thickness(5),
                        Children =
                        {
                            new Label { Text = Translate("Total"), Style = Resource<Style>("FooterTextStyle") },
                            totalCountLabel
                        }
                    }
                }
            };

            Content = new StackLayout
            {
                Children = { gridInfoLayout, typeLayout, footerLayout }
            };
        }
    }
}
