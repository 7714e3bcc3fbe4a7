/*
 * Builds the warehouse transfer detail page in code. It sets up toolbar items whose visibility
 * comes from view-model flags, and lays out a grid of banners, header fields, an add-button area,
 * the detail list and the stock adjustment list, all inside a scroll view. Editable and read-only
 * versions of the warehouse and date fields are created side by side, with the read-only ones
 * hidden at first. They are kept in fields so the page's handlers can switch between them.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalriVio.Controls;
using RalriVio.Helpers;
using RalriVio.ViewModels;
using APIAccess;
using Rg.Plugins.Popup.Services;

namespace RalriVio.Views
{
    public partial class WarehouseTransferDetailPage : ContentPage
    {
        private StackLayout slLayout;
        private Grid MainLayout;
        private StackLayout slProgress;
        private StackLayout slAlreadyDelivered;
        private Grid UpperLayout;
        private Grid slLeft;
        private Label lblNo;
        private StackLayout slWarehouseIn;
        private PopupPicker ppWarehouseIn;
        private Entry eWarehouseIn;
        private StackLayout slSaleCustomer;
        private CustomerPicker ppCustomer;
        private StackLayout slWarehouseOut;
        private PopupPicker ppWarehouseOut;
        private Entry eWarehouseOut;
        private Grid slRight;
        private StackLayout slTransferDate;
        private Label lblDate;
        private StackLayout slEditableTransferDate;
        private DatePicker dpTransferDate;
        private TimePicker tpTransferDate;
        private StackLayout slReadOnlyTransferDate;
        private StackLayout slReceivedDate;
        private CheckBox cbReceive;
        private StackLayout slEditableReceiveDate;
        private DatePicker dpReceiveDate;
        private TimePicker tpReceiveDate;
        private StackLayout slReadOnlyReceiveDate;
        private StackLayout slVehicleNo;
        private StackLayout slAddLayout;
        private StackLayout slDetailList;
        private StackLayout headerLayout;
        private StackLayout bodyLayout;
        private StackLayout binableLayout;
        private StackLayout slStockAdjustometList;
        private StackLayout adjHeaderLayout;
        private StackLayout adjBodyLayout;

        /// <summary>
        /// Resources is assigned before any GetStyle call, so lookups see this dictionary first.
        /// Only "SignButton" is defined here, so other keys fall through to application resources.
        /// </summary>
        private void InitializeComponent()
        {
            var signButtonStyle = new Style(typeof(Button));
            signButtonStyle.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = Color.White });
            signButtonStyle.Setters.Add(new Setter { Property = Button.CornerRadiusProperty, Value = 50 });
            signButtonStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 40d });
            signButtonStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center });
            Resources = new ResourceDictionary { { "SignButton", signButtonStyle } };

            this.SetBinding(TitleProperty, "Title");

            var backButtonBehavior = new BackButtonBehavior();
            backButtonBehavior.SetBinding(BackButtonBehavior.CommandProperty, "BackCommand");
            Shell.SetBackButtonBehavior(this, backButtonBehavior);

            var saveItem = new HideableToolbarItem
            {
                Priority = 0,
                Text = "Save",
                IconImageSource = "save.png",
                Order = ToolbarItemOrder.Primary
            };
            saveItem.Clicked += Save_Clicked;
            saveItem.FormParent = this;
            saveItem.SetBinding(HideableToolbarItem.IsVisibleProperty, "IsShowSave");
            ToolbarItems.Add(saveItem);

            var issueItem = new HideableToolbarItem
            {
                Priority = 1,
                Text = "Issue",
                IconImageSource = "delivery_order.png",
                Order = ToolbarItemOrder.Primary
            };
            issueItem.Clicked += Issue_Clicked;
            issueItem.FormParent = this;
            issueItem.SetBinding(HideableToolbarItem.IsVisibleProperty, "IsShowReceive");
            ToolbarItems.Add(issueItem);

            ToolbarItems.Add(CreateSecondaryItem("Print", 1, "print", "IsShowPrint"));
            ToolbarItems.Add(CreateSecondaryItem("PrintPreview", 2, "preview", "IsShowPrint"));
            ToolbarItems.Add(CreateSecondaryItem("Lock", 3, "lock", "IsShowLock"));
            ToolbarItems.Add(CreateSecondaryItem("Unlock", 4, "unlock", "IsShowUnLock"));
            ToolbarItems.Add(CreateSecondaryItem("Delete", 5, "delete", "IsShowDelete"));

            MainLayout = new Grid
            {
                Padding = new Thickness(10),
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                }
            };

            // Row 0: progress banner
            slProgress = new StackLayout
            {
                IsVisible = false,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            slProgress.Children.Add(new Image { Source = "truck.png", WidthRequest = 40, HeightRequest = 40 });
            slProgress.Children.Add(new Label
            {
                Text = Translate("WarehouseTransProgress"),
                Style = GetStyle("BoldTextStyle"),
                VerticalTextAlignment = TextAlignment.End
            });
            Grid.SetRow(slProgress, 0);
            MainLayout.Children.Add(slProgress);

            // Row 1: already issued banner
            slAlreadyDelivered = new StackLayout
            {
                IsVisible = false,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 0, 0, 10)
            };
            slAlreadyDelivered.Children.Add(new Image { Source = "delivery_order.png", WidthRequest = 35, HeightRequest = 35 });
            slAlreadyDelivered.Children.Add(new Label
            {
                Text = "Already issued.",
                Style = GetStyle("BoldTextStyle"),
                VerticalTextAlignment = TextAlignment.End
            });
            Grid.SetRow(slAlreadyDelivered, 1);
            MainLayout.Children.Add(slAlreadyDelivered);

            // Row 2: header fields
            UpperLayout = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            Grid.SetRow(UpperLayout, 2);

            slLeft = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            FlexLayout.SetGrow(slLeft, 1f);

            var transferNoLayout = new StackLayout { Spacing = 0, Padding = new Thickness(0) };
            Grid.SetRow(transferNoLayout, 0);
            lblNo = new Label { Style = GetStyle("fLabel") };
            transferNoLayout.Children.Add(lblNo);
            var transferNoEntry = new Entry { IsReadOnly = true };
            transferNoEntry.SetBinding(Entry.TextProperty, "WarehouseTransfer.stocktransfer_ref_id");
            transferNoEntry.TextColor = Color.Gray;
            transferNoLayout.Children.Add(transferNoEntry);
            slLeft.Children.Add(transferNoLayout);

            slWarehouseIn = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0, 10, 0, 0),
                IsVisible = false
            };
            Grid.SetRow(slWarehouseIn, 1);
            slWarehouseIn.Children.Add(new Label { Text = Translate("WarehouseIn"), Style = GetStyle("fLabel") });
            ppWarehouseIn = new PopupPicker { IsVisible = false };
            ppWarehouseIn.SetBinding(PopupPicker.ItemsSourceProperty, "WarehouseList");
            ppWarehouseIn.SetValue(PopupPicker.DisplayMemberProperty, "name");
            ppWarehouseIn.TitleName = Translate("WarehouseIn");
            ppWarehouseIn.SetBinding(PopupPicker.SelectedItemProperty, "WarehouseTransfer.to_warehouse");
            slWarehouseIn.Children.Add(ppWarehouseIn);
            eWarehouseIn = new Entry { IsVisible = false, IsReadOnly = true };
            eWarehouseIn.SetBinding(Entry.TextProperty, "WarehouseTransfer.to_warehouse.name");
            eWarehouseIn.TextColor = Color.Gray;
            slWarehouseIn.Children.Add(eWarehouseIn);
            slLeft.Children.Add(slWarehouseIn);

            slSaleCustomer = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0, 10, 0, 0),
                IsVisible = false
            };
            Grid.SetRow(slSaleCustomer, 2);
            slSaleCustomer.Children.Add(new Label { Text = Translate("Customer"), Style = GetStyle("fLabel") });
            ppCustomer = new CustomerPicker();
            ppCustomer.SetBinding(CustomerPicker.SelectedCustomerProperty, "WarehouseTransfer.sale_customer");
            ppCustomer.SelectedCustomerChanged += ppCustomer_SelectedCustomerChanged;
            slSaleCustomer.Children.Add(ppCustomer);
            slLeft.Children.Add(slSaleCustomer);

            slWarehouseOut = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0, 10, 0, 0)
            };
            Grid.SetRow(slWarehouseOut, 3);
            slWarehouseOut.Children.Add(new Label { Text = Translate("WarehouseOut"), Style = GetStyle("fLabel") });
            ppWarehouseOut = new PopupPicker { IsVisible = false };
            ppWarehouseOut.SetBinding(PopupPicker.ItemsSourceProperty, "WarehouseList");
            ppWarehouseOut.SetValue(PopupPicker.DisplayMemberProperty, "name");
            ppWarehouseOut.TitleName = Translate("WarehouseOut");
            ppWarehouseOut.SetBinding(PopupPicker.SelectedItemProperty, "WarehouseTransfer.from_warehouse");
            slWarehouseOut.Children.Add(ppWarehouseOut);
            eWarehouseOut = new Entry { IsVisible = false, IsReadOnly = true };
            eWarehouseOut.SetBinding(Entry.TextProperty, "WarehouseTransfer.from_warehouse.name");
            eWarehouseOut.TextColor = Color.Gray;
            slWarehouseOut.Children.Add(eWarehouseOut);
            slLeft.Children.Add(slWarehouseOut);

            UpperLayout.Children.Add(slLeft);

            slRight = new Grid
            {
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            FlexLayout.SetGrow(slRight, 1f);

            slTransferDate = new StackLayout { Spacing = 0, Padding = new Thickness(0) };
            Grid.SetRow(slTransferDate, 0);
            lblDate = new Label { Style = GetStyle("fLabel") };
            slTransferDate.Children.Add(lblDate);

            slEditableTransferDate = new StackLayout { Orientation = StackOrientation.Horizontal };
            dpTransferDate = new DatePicker();
            dpTransferDate.SetBinding(DatePicker.DateProperty, "WarehouseTransfer.stocktransferdate.Date");
            dpTransferDate.HorizontalOptions = LayoutOptions.FillAndExpand;
            slEditableTransferDate.Children.Add(dpTransferDate);
            tpTransferDate = new TimePicker();
            tpTransferDate.SetBinding(TimePicker.TimeProperty, "WarehouseTransfer.stocktransferdate.TimeOfDay");
            tpTransferDate.Format = "h:mm tt";
            tpTransferDate.FontSize = 15;
            tpTransferDate.HorizontalOptions = LayoutOptions.FillAndExpand;
            slEditableTransferDate.Children.Add(tpTransferDate);
            slTransferDate.Children.Add(slEditableTransferDate);

            slReadOnlyTransferDate = new StackLayout { IsVisible = false };
            var transferDateView = new DateTimeView { HorizontalOptions = LayoutOptions.FillAndExpand };
            transferDateView.SetBinding(DateTimeView.DateProperty, "WarehouseTransfer.stocktransferdate");
            transferDateView.SetValue(DateTimeView.IsDateTimeProperty, true);
            transferDateView.SetValue(DateTimeView.IsJustLabelProperty, false);
            slReadOnlyTransferDate.Children.Add(transferDateView);
            slTransferDate.Children.Add(slReadOnlyTransferDate);
            slRight.Children.Add(slTransferDate);

            slReceivedDate = new StackLayout
            {
                IsVisible = false,
                Spacing = 0,
                Padding = new Thickness(0, 10, 0, 0)
            };
            Grid.SetRow(slReceivedDate, 1);

            var receiveCheckLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 5 };
            cbReceive = new CheckBox();
            cbReceive.CheckedChanged += ReceiveCheckBox_CheckedChanged;
            cbReceive.Margin = new Thickness(0, 0, 0, 5);
            receiveCheckLayout.Children.Add(cbReceive);
            var receivedDateLabel = new Label
            {
                Text = Translate("ReceivedDate"),
                Style = GetStyle("fLabel"),
                Padding = new Thickness(0, 5, 0, 0)
            };
            var receivedDateTap = new TapGestureRecognizer();
            receivedDateTap.Tapped += lblReceiveDate_Tapped;
            receivedDateLabel.GestureRecognizers.Add(receivedDateTap);
            receiveCheckLayout.Children.Add(receivedDateLabel);
            slReceivedDate.Children.Add(receiveCheckLayout);

            slEditableReceiveDate = new StackLayout { Orientation = StackOrientation.Horizontal };
            dpReceiveDate = new DatePicker();
            dpReceiveDate.SetBinding(DatePicker.DateProperty, "WarehouseTransfer.receiveddate.Date");
            dpReceiveDate.TextColor = Color.Gray;
            dpReceiveDate.HorizontalOptions = LayoutOptions.FillAndExpand;
            dpReceiveDate.IsEnabled = false;
            slEditableReceiveDate.Children.Add(dpReceiveDate);
            tpReceiveDate = new TimePicker();
            tpReceiveDate.SetBinding(TimePicker.TimeProperty, "WarehouseTransfer.receiveddate.TimeOfDay");
            tpReceiveDate.TextColor = Color.Gray;
            tpReceiveDate.Format = "h:mm tt";
            tpReceiveDate.FontSize = 15;
            tpReceiveDate.HorizontalOptions = LayoutOptions.FillAndExpand;
            tpReceiveDate.IsEnabled = false;
            slEditableReceiveDate.Children.Add(tpReceiveDate);
            slReceivedDate.Children.Add(slEditableReceiveDate);

            slReadOnlyReceiveDate = new StackLayout { IsVisible = false };
            var receiveDateView = new DateTimeView { HorizontalOptions = LayoutOptions.FillAndExpand };
            receiveDateView.SetBinding(DateTimeView.DateProperty, "WarehouseTransfer.receiveddate");
            receiveDateView.SetValue(DateTimeView.IsDateTimeProperty, true);
            receiveDateView.SetValue(DateTimeView.IsJustLabelProperty, false);
            slReadOnlyReceiveDate.Children.Add(receiveDateView);
            slReceivedDate.Children.Add(slReadOnlyReceiveDate);
            slRight.Children.Add(slReceivedDate);

            var remarkLayout = new StackLayout { Spacing = 0, Padding = new Thickness(0, 10, 0, 0) };
            Grid.SetRow(remarkLayout, 2);
            remarkLayout.Children.Add(new Label { Text = Translate("Remark"), Style = GetStyle("fLabel") });
            var remarkEntry = new Entry();
            remarkEntry.SetBinding(Entry.TextProperty, "WarehouseTransfer.remark");
            remarkLayout.Children.Add(remarkEntry);
            slRight.Children.Add(remarkLayout);

            slVehicleNo = new StackLayout { Spacing = 0, Padding = new Thickness(0, 10, 0, 0) };
            Grid.SetRow(slVehicleNo, 3);
            slVehicleNo.Children.Add(new Label { Text = Translate("VehicleNo"), Style = GetStyle("fLabel") });
            var vehicleNoEntry = new Entry();
            vehicleNoEntry.SetBinding(Entry.TextProperty, "WarehouseTransfer.carno");
            slVehicleNo.Children.Add(vehicleNoEntry);
            slRight.Children.Add(slVehicleNo);

            UpperLayout.Children.Add(slRight);
            MainLayout.Children.Add(UpperLayout);

            // Row 3: add buttons area
            slAddLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Padding = new Thickness(0, 15, 0, 0)
            };
            Grid.SetRow(slAddLayout, 3);
            MainLayout.Children.Add(slAddLayout);

            // Row 4: transfer detail list
            slDetailList = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0, 15, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false
            };
            Grid.SetRow(slDetailList, 4);
            headerLayout = new StackLayout
            {
                Spacing = 0,
                Margin = new Thickness(0),
                Padding = new Thickness(0, 5, 0, 5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            slDetailList.Children.Add(headerLayout);
            bodyLayout = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            binableLayout = new StackLayout { Spacing = 0, Padding = new Thickness(0) };
            binableLayout.SetBinding(BindableLayout.ItemsSourceProperty, "WarehouseTransferDetailList");
            bodyLayout.Children.Add(binableLayout);
            slDetailList.Children.Add(bodyLayout);
            MainLayout.Children.Add(slDetailList);

            // Row 5: stock adjustment list
            slStockAdjustometList = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0, 15, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(slStockAdjustometList, 5);
            adjHeaderLayout = new StackLayout
            {
                Spacing = 15,
                Margin = new Thickness(0),
                Padding = new Thickness(0, 5, 0, 5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            slStockAdjustometList.Children.Add(adjHeaderLayout);
            adjBodyLayout = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            slStockAdjustometList.Children.Add(adjBodyLayout);
            MainLayout.Children.Add(slStockAdjustometList);

            var scrollView = new ScrollView { Content = MainLayout };
            slLayout = new StackLayout();
            slLayout.Children.Add(scrollView);
            Content = slLayout;
        }

        /// <summary>
        /// Every secondary item shares SecondaryToolbarCommand, and its commandParameter tells
        /// which action runs. For example, "Lock" sends "lock" and is visible only while IsShowLock
        /// is true.
        /// </summary>
        private HideableToolbarItem CreateSecondaryItem(string textKey, int priority, string commandParameter, string visibilityPath)
        {
            var item = new HideableToolbarItem
            {
                Text = Translate(textKey),
                Order = ToolbarItemOrder.Secondary,
                Priority = priority
            };
            item.SetBinding(MenuItem.CommandProperty, "SecondaryToolbarCommand");
            item.CommandParameter = commandParameter;
            item.FormParent = this;
            item.SetBinding(HideableToolbarItem.IsVisibleProperty, visibilityPath);
            return item;
        }

        private static string Translate(string key)
        {
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        private Style GetStyle(string key)
        {
            // Page resources win, then application resources. The application indexer throws if
            // neither has the key.
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return (Style)value;
            return (Style)Application.Current.Resources[key];
        }
    }
}
