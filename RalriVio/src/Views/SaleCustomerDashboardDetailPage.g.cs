namespace RalriVio.Views {
    using global::Xamarin.Forms;
    using global::Xamarin.Forms.Xaml;
    using global::RalriVio.Controls;
    using global::RalriVio.Helpers;

    public partial class SaleCustomerDashboardDetailPage : global::Xamarin.Forms.ContentPage {

        StackLayout bodyLayout;
        BoxView bvPayableStock;
        BoxView bvReceivableStock;
        StackLayout footerLayout;
        StackLayout headerLayout;
        Label lblPayableStock;
        Label lblReceivableStock;
        Label lbledate;
        Label lblsdate;
        StackLayout slCurrency;
        StackLayout slCustomer;
        StackLayout slDate;
        Grid slStockRemainingOptions;
        StackLayout slTabPayableStock;
        StackLayout slTabReceivableStock;
        ContentPage @this;

        private void InitializeComponent() {
            string Translate(string text) {
                return (string)((IMarkupExtension)new TranslateExtension { Text = text }).ProvideValue(null);
            }

            object AppResource(string key) {
                return Application.Current.Resources[key];
            }

            @this = this;

            // Page resources
            var resources = new ResourceDictionary();

            var headerLabelStyle = new Style(typeof(Label));
            headerLabelStyle.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
            headerLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 16d });
            headerLabelStyle.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center });
            headerLabelStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            headerLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black });
            resources.Add("HeaderLabel", headerLabelStyle);

            var headerLineStyle = new Style(typeof(BoxView));
            headerLineStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = AppResource("Primary") });
            headerLineStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 3d });
            resources.Add("HeaderLine", headerLineStyle);

            Resources = resources;

            // Toolbar
            var questionMarkItem = new HideableToolbarItem();
            questionMarkItem.Priority = 0;
            questionMarkItem.SetValue(MenuItem.IconProperty, (FileImageSource)ImageSource.FromFile("questionmark.png"));
            questionMarkItem.Order = ToolbarItemOrder.Primary;
            questionMarkItem.Clicked += QuestionMark_Clicked;
            questionMarkItem.FormParent = this;
            questionMarkItem.SetBinding(HideableToolbarItem.IsVisibleProperty, new Binding("ShowQuestionMark"));
            ToolbarItems.Add(questionMarkItem);

            var rootLayout = new StackLayout();

            // Stock remaining options
            slStockRemainingOptions = new Grid {
                HeightRequest = 80d,
                Margin = new Thickness(0d, -10d, 0d, 0d),
                IsVisible = false
            };

            var optionsBackground = new Frame {
                HasShadow = false,
                BackgroundColor = (Color)AppResource("Primary")
            };
            slStockRemainingOptions.Children.Add(optionsBackground);

            var optionsContainer = new StackLayout {
                Padding = new Thickness(10d, 0d, 10d, 0d),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand
            };

            var tabsLayout = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0d
            };

            slTabPayableStock = new StackLayout {
                Padding = new Thickness(0d),
                Spacing = 10d,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            var payableStockTap = new TapGestureRecognizer();
            payableStockTap.Tapped += PayableStock_Tapped;
            slTabPayableStock.GestureRecognizers.Add(payableStockTap);

            lblPayableStock = new Label {
                Text = Translate("PayableStock"),
                Style = headerLabelStyle
            };
            slTabPayableStock.Children.Add(lblPayableStock);

            bvPayableStock = new BoxView {
                BackgroundColor = Color.White,
                Style = headerLineStyle
            };
            slTabPayableStock.Children.Add(bvPayableStock);
            tabsLayout.Children.Add(slTabPayableStock);

            slTabReceivableStock = new StackLayout {
                Padding = new Thickness(0d),
                Spacing = 10d,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            var receivableStockTap = new TapGestureRecognizer();
            receivableStockTap.Tapped += ReceivableStock_Tapped;
            slTabReceivableStock.GestureRecognizers.Add(receivableStockTap);

            lblReceivableStock = new Label {
                Text = Translate("ReceivableStock"),
                Style = headerLabelStyle
            };
            slTabReceivableStock.Children.Add(lblReceivableStock);

            bvReceivableStock = new BoxView {
                Style = headerLineStyle
            };
            slTabReceivableStock.Children.Add(bvReceivableStock);
            tabsLayout.Children.Add(slTabReceivableStock);

            optionsContainer.Children.Add(tabsLayout);
            slStockRemainingOptions.Children.Add(optionsContainer);
            rootLayout.Children.Add(slStockRemainingOptions);

            // Filter information
            var infoLayout = new StackLayout {
                Padding = new Thickness(10d, 7d, 5d, 0d)
            };

            slDate = new StackLayout {
                Orientation = StackOrientation.Horizontal
            };

            var fromCaption = new Label {
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold
            };
            FlexLayout.SetGrow(fromCaption, 0.3f);
            var fromText = new FormattedString();
            fromText.Spans.Add(new Span { Text = Translate("From") });
            fromText.Spans.Add(new Span { Text = " : " });
            fromCaption.FormattedText = fromText;
            slDate.Children.Add(fromCaption);

            lblsdate = new Label {
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center
            };
            FlexLayout.SetGrow(lblsdate, 0.5f);
            slDate.Children.Add(lblsdate);

            var toCaption = new Label {
                Margin = new Thickness(20d, 0d, 0d, 0d),
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold
            };
            FlexLayout.SetGrow(toCaption, 0.2f);
            var toText = new FormattedString();
            toText.Spans.Add(new Span { Text = Translate("To") });
            toText.Spans.Add(new Span { Text = " : " });
            toCaption.FormattedText = toText;
            slDate.Children.Add(toCaption);

            lbledate = new Label {
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center
            };
            FlexLayout.SetGrow(lbledate, 0.5f);
            slDate.Children.Add(lbledate);
            infoLayout.Children.Add(slDate);

            slCustomer = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                IsVisible = false
            };

            var customerCaption = new Label {
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold
            };
            var customerText = new FormattedString();
            customerText.Spans.Add(new Span { Text = Translate("Customer") });
            customerText.Spans.Add(new Span { Text = " : " });
            customerCaption.FormattedText = customerText;
            slCustomer.Children.Add(customerCaption);

            var customerName = new Label {
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center
            };
            customerName.SetBinding(Label.TextProperty, new Binding("CustomerName"));
            slCustomer.Children.Add(customerName);
            infoLayout.Children.Add(slCustomer);

            slCurrency = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                IsVisible = false
            };

            var currencyCaption = new Label {
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold
            };
            var currencyText = new FormattedString();
            currencyText.Spans.Add(new Span { Text = Translate("Currency") });
            currencyText.Spans.Add(new Span { Text = " : " });
            currencyCaption.FormattedText = currencyText;
            slCurrency.Children.Add(currencyCaption);

            var currencyName = new Label {
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center
            };
            currencyName.SetBinding(Label.TextProperty, new Binding("CurrencyName"));
            slCurrency.Children.Add(currencyName);
            infoLayout.Children.Add(slCurrency);

            rootLayout.Children.Add(infoLayout);

            // Content area
            var contentLayout = new StackLayout {
                Spacing = 0d,
                Padding = new Thickness(0d),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            headerLayout = new StackLayout {
                Padding = new Thickness(10d, 0d, 10d, 0d),
                Spacing = 0d
            };
            contentLayout.Children.Add(headerLayout);

            bodyLayout = new StackLayout {
                Padding = new Thickness(10d, 0d, 10d, 0d),
                Spacing = 0d
            };
            contentLayout.Children.Add(bodyLayout);

            footerLayout = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(5d)
            };

            var totalCaption = new Label {
                Text = Translate("Total"),
                Style = (Style)AppResource("FooterTextStyle")
            };
            footerLayout.Children.Add(totalCaption);

            var totalCount = new Label();
            totalCount.SetBinding(Label.TextProperty, new Binding("Count", stringFormat: ": {0:#,0}"));
            totalCount.Style = (Style)AppResource("FooterTextStyle");
            footerLayout.Children.Add(totalCount);

            contentLayout.Children.Add(footerLayout);
            rootLayout.Children.Add(contentLayout);

            Content = rootLayout;
        }
    }
}
