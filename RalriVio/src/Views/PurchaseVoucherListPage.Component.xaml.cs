/*
 * Builds the offline purchase voucher list page in code. It adds toolbar items, a header showing
 * supplier, tag and an optional date range, three tappable type frames each topped by a count
 * badge, and a body area with a total footer. Static helpers create the labels, date views and
 * frames, taking text from TranslateExtension and styles from application resources. Nearly every
 * shown value comes from a binding, so the BindingContext must expose those property names.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalriVio.Controls;
using RalriVio.Helpers;

namespace RalriVio.Views
{
    public partial class PurchaseVoucherListPage : ContentPage
    {
        private PurchaseVoucherListPage @this;
        private Grid gridInfoLayout;
        private StackLayout sloCustomer;
        private StackLayout sloTag;
        private StackLayout sloDate;
        private Frame fSale;
        private Label lblSale;
        private Frame fSaleReturn;
        private Label lblSaleReturn;
        private Frame fOrder;
        private Label lblOrder;
        private StackLayout bodyLayout;

        private void InitializeComponent()
        {
            @this = this;
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            Title = Translate("OfflinePurchaseVoucher");

            var plusItem = new HideableToolbarItem
            {
                Priority = 0,
                Text = "Add",
                IconImageSource = "plus.png",
                Order = ToolbarItemOrder.Primary
            };
            plusItem.Clicked += Plus_Clicked;
            plusItem.FormParent = this;
            plusItem.SetBinding(HideableToolbarItem.IsVisibleProperty, "ShowPlus");
            ToolbarItems.Add(plusItem);

            var searchItem = new ToolbarItem
            {
                Priority = 1,
                IconImageSource = "search.png",
                Order = ToolbarItemOrder.Primary
            };
            searchItem.Clicked += SearchBtn_Clicked;
            ToolbarItems.Add(searchItem);

            var rootLayout = new StackLayout();

            gridInfoLayout = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(5, 7, 5, 0)
            };
            gridInfoLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridInfoLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridInfoLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridInfoLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            sloCustomer = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetRow(sloCustomer, 0);
            sloCustomer.Children.Add(CreateCaptionLabel(Translate("Supplier")));
            sloCustomer.Children.Add(CreateValueLabel("SupplierName"));
            gridInfoLayout.Children.Add(sloCustomer);

            sloTag = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetRow(sloTag, 1);
            sloTag.Children.Add(CreateCaptionLabel("Tag"));
            sloTag.Children.Add(CreateValueLabel("TagName"));
            gridInfoLayout.Children.Add(sloTag);

            sloDate = new StackLayout { Orientation = StackOrientation.Horizontal };
            sloDate.SetBinding(IsVisibleProperty, "IsDateFilter");
            Grid.SetRow(sloDate, 2);
            sloDate.Children.Add(CreateCaptionLabel(Translate("From")));
            sloDate.Children.Add(CreateDateView("SelectedsDate"));
            var toLabel = CreateCaptionLabel(Translate("To"));
            toLabel.Margin = new Thickness(20, 0, 0, 0);
            sloDate.Children.Add(toLabel);
            sloDate.Children.Add(CreateDateView("SelectedeDate"));
            gridInfoLayout.Children.Add(sloDate);

            rootLayout.Children.Add(gridInfoLayout);

            var typeLayout = new StackLayout
            {
                Padding = new Thickness(5, 20, 5, 0),
                Orientation = StackOrientation.Horizontal,
                Spacing = 10
            };

            lblSale = CreateTypeLabel(Translate("Purchase"), Color.White);
            fSale = new Frame
            {
                Padding = new Thickness(10, 5, 10, 5),
                BackgroundColor = (Color)FindResource("Primary"),
                CornerRadius = 5,
                HorizontalOptions = LayoutOptions.Start,
                IsClippedToBounds = true,
                Content = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { lblSale } }
            };
            var saleTap = new TapGestureRecognizer();
            saleTap.Tapped += Sale_Tapped;
            fSale.GestureRecognizers.Add(saleTap);
            typeLayout.Children.Add(CreateTypeGrid(fSale, CreateCountFrame("IsVisiblePurchaseFrame", "TotalVoucherCount")));

            lblSaleReturn = CreateTypeLabel(Translate("PurchaseReturnVoucher"), Color.Black);
            fSaleReturn = new Frame
            {
                Padding = new Thickness(10, 5, 10, 5),
                BackgroundColor = Color.LightGray,
                CornerRadius = 5,
                HorizontalOptions = LayoutOptions.Start,
                Content = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { lblSaleReturn } }
            };
            var saleReturnTap = new TapGestureRecognizer();
            saleReturnTap.Tapped += SaleReturn_Tapped;
            fSaleReturn.GestureRecognizers.Add(saleReturnTap);
            typeLayout.Children.Add(CreateTypeGrid(fSaleReturn, CreateCountFrame("IsVisibleReturnFrame", "TotalReturnVoucherCount")));

            lblOrder = CreateTypeLabel(Translate("PurchaseOrder"), Color.Black);
            fOrder = new Frame
            {
                Padding = new Thickness(10, 5, 10, 5),
                BackgroundColor = Color.LightGray,
                CornerRadius = 5,
                HorizontalOptions = LayoutOptions.Start,
                Content = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { lblOrder } }
            };
            var orderTap = new TapGestureRecognizer();
            orderTap.Tapped += Order_Tapped;
            fOrder.GestureRecognizers.Add(orderTap);
            typeLayout.Children.Add(CreateTypeGrid(fOrder, CreateCountFrame("IsVisibleOrderFrame", "TotalOrderCount")));

            rootLayout.Children.Add(typeLayout);

            var bodyContainer = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            bodyLayout = new StackLayout
            {
                Padding = new Thickness(5, 0, 5, 0),
                Spacing = 0,
                BackgroundColor = Color.White
            };
            bodyContainer.Children.Add(bodyLayout);

            var footerLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(5)
            };
            footerLayout.Children.Add(new Label
            {
                Text = Translate("Total"),
                Style = (Style)FindResource("FooterTextStyle")
            });
            var totalCountLabel = new Label { Style = (Style)FindResource("FooterTextStyle") };
            totalCountLabel.SetBinding(Label.TextProperty, new Binding("Count") { StringFormat = ": {0:#,0}" });
            footerLayout.Children.Add(totalCountLabel);
            bodyContainer.Children.Add(footerLayout);

            rootLayout.Children.Add(bodyContainer);

            Content = rootLayout;
        }

        private static string Translate(string key)
        {
            // Calls the markup extension directly with a null service provider, so keys are
            // translated outside any XAML context.
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        private static object FindResource(string key)
        {
            // Reads only application-level resources; a key missing from
            // Application.Current.Resources makes the indexer throw.
            return Application.Current.Resources[key];
        }

        private static Label CreateCaptionLabel(string caption)
        {
            // Two spans give bold text such as "Supplier : ", with the separator kept apart from
            // the translated caption.
            var formattedText = new FormattedString();
            formattedText.Spans.Add(new Span { Text = caption });
            formattedText.Spans.Add(new Span { Text = " : " });

            return new Label
            {
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                FormattedText = formattedText
            };
        }

        private static Label CreateValueLabel(string path)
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

        private static DateTimeView CreateDateView(string path)
        {
            var dateView = new DateTimeView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center
            };
            dateView.SetBinding(DateTimeView.DateProperty, path);
            dateView.SetValue(DateTimeView.IsJustLabelProperty, true);
            dateView.SetValue(DateTimeView.TextColorProperty, Color.Black);
            return dateView;
        }

        private static Label CreateTypeLabel(string text, Color textColor)
        {
            return new Label
            {
                Text = text,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(0, 5, 0, 0),
                TextColor = textColor,
                Style = (Style)FindResource("TextStyle")
            };
        }

        private static Frame CreateCountFrame(string visiblePath, string countPath)
        {
            var countLabel = new Label
            {
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = (Style)FindResource("TextStyle")
            };
            countLabel.SetBinding(Label.TextProperty, countPath);

            var countFrame = new Frame
            {
                Style = (Style)FindResource("CountFrameStyle"),
                Content = countLabel
            };
            // Badge visibility is bound separately from its count text, so each type can hide its
            // badge on its own.
            countFrame.SetBinding(IsVisibleProperty, visiblePath);
            return countFrame;
        }

        private static Grid CreateTypeGrid(Frame typeFrame, Frame countFrame)
        {
            // Neither child sets a row or column, so both share cell 0,0, and the count frame,
            // added last, is drawn over the type frame.
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.Children.Add(typeFrame);
            grid.Children.Add(countFrame);
            return grid;
        }
    }
}
