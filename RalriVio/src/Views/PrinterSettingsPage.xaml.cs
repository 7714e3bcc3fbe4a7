/*
 * Builds, in code, a popup form that sets how the app prints: the app's own service over Bluetooth
 * or Wi-Fi, or the system print service, plus paper size, command set, copy count, top margin and
 * invoice footer style. On each appearance InitializeUI clones the global settings into the page's
 * own PrinterSettings, loads paired devices through GetPrinters, narrows the paper list through
 * FilterPaperSize, then builds the controls and binds them to the page itself. Edits touch only
 * that local copy until OK runs SavePrinterSettings, which clones it back into
 * Variables.PrinterSettings and stores it as JSON. AssignPrinterName and SetBackgroundColor
 * recompute the shown name and the row highlight after each change of service, type or device.
 */
using RalriVio.Controls;
using RalriVio.DataAccess;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrinterSettingsPage
    {
        /// <summary>
        /// Backing list for the paired devices shown in binableLayout; it is replaced through the
        /// setter rather than edited in place.
        /// </summary>
        List<BDevice> deviceList;
        /// <summary>
        /// binableLayout is given the list object directly, not through a binding, so the setter
        /// must push each new list into it by hand; before InitializeUI creates the layout it is
        /// null and only the property change is raised.
        /// </summary>
        public List<BDevice> DeviceList { get => deviceList; set { deviceList = value; if (binableLayout != null) { BindableLayout.SetItemsSource(binableLayout, deviceList); } OnPropertyChanged(); } }
        /// <summary>
        /// Filled from the public constants of PrintPaperSize when the page is constructed;
        /// FilterPaperSize reads it each time the printing service changes.
        /// </summary>
        public List<string> AllPaperSizes = Functions.GetAllPublicConstantValues(typeof(PrintPaperSize));
        List<string> paperSizes;
        public List<string> PaperSizes { get => paperSizes; set { paperSizes = value; OnPropertyChanged(); } }
        /// <summary>
        /// Fixed item set for the printer command picker, assigned once as ItemsSource rather than
        /// bound.
        /// </summary>
        public List<string> PrinterCommands = Functions.GetAllPublicConstantValues(typeof(PrintCommand));
        PrinterSettings printerSettings;
        public PrinterSettings PrinterSettings { get => printerSettings; set { printerSettings = value; OnPropertyChanged(); } }
        string printerName;
        public string PrinterName { get => printerName; set { printerName = value; OnPropertyChanged(); } }
        bool isCheckedVALNOTECPrintService;
        public bool IsCheckedVALNOTECPrintService { get => isCheckedVALNOTECPrintService; set { isCheckedVALNOTECPrintService = value; OnPropertyChanged(); } }
        /// <summary>
        /// Set while InitializeUI runs so that a second appearance during its awaits returns at
        /// once instead of building a second form.
        /// </summary>
        private bool IsTappedPopup;
        /// <summary>
        /// Null until InitializeUI builds the paired-device layout; the DeviceList setter checks it
        /// before use.
        /// </summary>
        private StackLayout binableLayout;
        /// <summary>
        /// The defaults are set before InitializeComponent and before BindingContext points at the
        /// page, so the first bindings resolve against a non-null PrinterSettings; they stay in use
        /// when no global settings have been loaded.
        /// </summary>
        public PrinterSettingsPage()
        {
            DeviceList = new List<BDevice>();
            PaperSizes = new List<string>();
            PrinterSettings = new PrinterSettings() { copy_count = 1, paper_size = "100 mm", printer_command = "ESC/POS", printer_type = "Bluetooth" };
            InitializeComponent();
            BindingContext = this;
            // Recomputes the shown printer name on every appearance from whatever PrinterSettings
            // holds at that moment.
            Appearing += (sd, er) =>
            {
                AssignPrinterName();
            };
        }
        /// <summary>
        /// InitializeUI catches its own exceptions and shows them, so nothing escapes this async
        /// void override.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await InitializeUI();
        }
        /// <summary>
        /// Returning true consumes the hardware back button, so the popup closes only through the
        /// close icon or OK.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
        /// <summary>
        /// Reloads paired devices and then brings the selection, the row highlight and the shown
        /// name into line with the new list.
        /// </summary>
        public async Task GetPrinters()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                // Only Android 12 and later request the Bluetooth permission at run time; if it is
                // refused the method returns with the list, the selection and the name unchanged.
                if (DeviceInfo.Version.Major >= 12)
                {
                    if (!(await DependencyService.Get<ISystemService>().RequestBluetoothPermission()))
                    {
                        return;
                    }
                }
            }
            var devices = DependencyService.Get<IPrintService>().GetPairedDeviceList();
            if (devices != null)
            {
                // Sorted by name and assigned through the setter so the bound layout gets the new
                // items.
                DeviceList = devices.OrderBy(d => d.Name).ToList();
            }
            else
            {
                DeviceList.Clear();
            }
            // Falls back to a "None" placeholder when there is no saved selection, no paired
            // device, or the saved selection is itself the placeholder (name "None", no address).
            // Example: paired devices "B" and "A" with no saved printer give the list None, A, B
            // with None selected.
            if (PrinterSettings == null || PrinterSettings.selected_printer == null || DeviceList.Count < 1 || (PrinterSettings.selected_printer.Name == "None" && PrinterSettings.selected_printer.Address == null))
            {
                // A new list is built and assigned through the setter so the layout receives the
                // placeholder row as well.
                var newList = Functions.CloneObj(DeviceList);
                newList.Insert(0, new BDevice() { Name = "None" });
                DeviceList = newList;
                PrinterSettings.selected_printer = DeviceList.FirstOrDefault();
            }
            else
            {
                // Swaps the saved device for the matching object in the fresh list, matched by
                // address, so highlighting and selection refer to an item that is actually shown;
                // if the saved printer is no longer paired, Find returns null and the selection
                // becomes null.
                PrinterSettings.selected_printer = DeviceList.Find(p => p.Address == PrinterSettings.selected_printer?.Address);
            }
            // Highlight first, then name, both from the selection settled above.
            SetBackgroundColor();
            AssignPrinterName();
        }
        /// <summary>
        /// Copies the page's settings into the global and persists them under the key
        /// "PrinterSettings"; errors are shown here and not rethrown, so the OK handler still
        /// closes the popup afterwards.
        /// </summary>
        public async Task SavePrinterSettings()
        {
            try
            {
                // Cloning keeps later edits on this page from reaching the global settings before
                // the next save.
                Variables.PrinterSettings = Functions.CloneObj(PrinterSettings);
                var json = JsonHelper.Serialize(Variables.PrinterSettings);
                await DataAccess.PrinterDataStore.SaveAsync(new Models.PrinterDataStore() { dataId = "PrinterSettings", data = json });
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// For the app's own service the name is the Bluetooth device's name or the Wi-Fi IP
        /// address, with "None" when that value is missing; for the system service it is the
        /// service name. Any other service or printer type leaves PrinterName as it was.
        /// </summary>
        public void AssignPrinterName()
        {
            if (PrinterSettings.printing_service == "VALNOTEC Print Service")
            {
                if (PrinterSettings.printer_type == "Bluetooth")
                {
                    PrinterName = PrinterSettings?.selected_printer?.Name ?? "None";
                }
                else if (PrinterSettings.printer_type == "Wifi")
                {
                    PrinterName = PrinterSettings?.ip_address ?? "None";
                }
            }
            else if (PrinterSettings.printing_service == "Android Print Service")
            {
                PrinterName = PrinterSettings.printing_service;
            }
        }
        /// <summary>
        /// The paper list is built as a new list and assigned to PaperSizes. The picker sees the
        /// new items only through its own binding to PaperSizes.
        /// </summary>
        public void FilterPaperSize()
        {
            // The app's own service is offered every size except A4 and A5, the system service
            // every size, and any other service value an empty list.
            var sizes = new List<string>();
            if (PrinterSettings.printing_service == "VALNOTEC Print Service")
            {
                sizes.AddRange(AllPaperSizes.FindAll(d => d != "A4" && d != "A5"));
            }
            else if (PrinterSettings.printing_service == "Android Print Service")
            {
                sizes.AddRange(AllPaperSizes);
            }
            PaperSizes = sizes;
            // A paper size the new list lacks is replaced by its first entry, or by null when the
            // list is empty. Example: switching from the system service with "A4" chosen to the
            // app's own service moves paper_size to the first size left.
            if (!PaperSizes.Contains(PrinterSettings.paper_size))
            {
                PrinterSettings.paper_size = PaperSizes.FirstOrDefault();
            }
        }
        public async Task InitializeUI()
        {
            // Re-entrancy guard, reset in the finally block at the end of this method.
            if (IsTappedPopup)
            {
                return;
            }
            try
            {
                IsTappedPopup = true;
                // Starts each appearance from the saved global settings; when there are none, the
                // constructor defaults or the previous local copy stay in use.
                if (Variables.PrinterSettings != null)
                {
                    PrinterSettings = Functions.CloneObj(Variables.PrinterSettings);
                }
                // The radio buttons, section visibility and paper list all follow this flag, so it
                // is derived from the stored service string before any of them are built.
                IsCheckedVALNOTECPrintService = PrinterSettings.printing_service == "VALNOTEC Print Service";

                // Runs before binableLayout exists, so the DeviceList setter only raises the
                // property change; the layout is handed the list further down when it is created.
                await GetPrinters();
                // Runs before the paper picker is bound, so the picker starts with the list and
                // the size it should hold.
                FilterPaperSize();

                BoxView separatorLine = new BoxView() { Style = (Style)Application.Current.Resources["Line"] };
                BoxView separatorLine2 = new BoxView() { Style = (Style)Application.Current.Resources["Line"] };
                Image closeImage = new Image() { Style = (Style)Application.Current.Resources["ModalCloseImage"] };
                TapGestureRecognizer closeTapGesture = new TapGestureRecognizer();
                // Closing through the icon does not save; edits stay in the local copy until the
                // next appearance clones the global settings again.
                closeTapGesture.Tapped += async (sd, er) =>
                {
                    AssignPrinterName();
                    await PopupNavigation.Instance.PopAsync();
                };
                closeImage.GestureRecognizers.Add(closeTapGesture);
                StackLayout slTitle = new StackLayout()
                {
                    Padding = 10,
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        new Label { Text = "Printer", FontSize=18, Style = (Style)Application.Current.Resources["BoldTextStyle"] },
                        closeImage
                    }
                };
                Label lblSelectedPrinter = new Label { Text = AppResources.SelectedPrinter, Style = (Style)Application.Current.Resources["BoldTextStyle"] };
                Entry PrinterNameEntry = new Entry { HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Start, TextColor = Color.Green, IsReadOnly = true };
                // Read-only display of the derived PrinterName; it changes only through
                // AssignPrinterName.
                PrinterNameEntry.SetBinding(Entry.TextProperty, nameof(PrinterName));
                StackLayout slPrinterName = new StackLayout
                {
                    Padding = 0,
                    Spacing = 0,
                    Children =
                    {
                        lblSelectedPrinter,
                        PrinterNameEntry
                    }
                };
                // The selected-printer, command and printer sections show only for the app's own
                // service, and the top margin shows only for the system service. All of them
                // follow IsCheckedVALNOTECPrintService.
                slPrinterName.SetBinding(StackLayout.IsVisibleProperty, nameof(IsCheckedVALNOTECPrintService));
                Label lblPrinterCommand = new Label { Text = AppResources.PrinterCommand, Style = (Style)Application.Current.Resources["BoldTextStyle"] };
                MyPicker pCmd = new MyPicker { ItemsSource = PrinterCommands, HorizontalOptions = LayoutOptions.FillAndExpand };
                pCmd.entry.IsReadOnly = true;
                // Path bindings resolve through the page's PrinterSettings property, whose setter
                // raises a change, so they follow any replacement of that object.
                pCmd.SetBinding(MyPicker.SelectedItemProperty, "PrinterSettings.printer_command");
                StackLayout slPrinterCmd = new StackLayout
                {
                    Padding = 0,
                    Spacing = 0,
                    Children =
                    {
                        lblPrinterCommand,
                        pCmd
                    }
                };
                slPrinterCmd.SetBinding(StackLayout.IsVisibleProperty, nameof(IsCheckedVALNOTECPrintService));
                Label lblPaperSize = new Label { Text = AppResources.PaperSize, Style = (Style)Application.Current.Resources["BoldTextStyle"] };
                MyPicker pPaperSize = new MyPicker { HorizontalOptions = LayoutOptions.FillAndExpand };
                pPaperSize.SetBinding(MyPicker.ItemsSourceProperty, nameof(PaperSizes));
                // The selected size binds to the same field that FilterPaperSize resets when the
                // current size is no longer offered.
                pPaperSize.SetBinding(MyPicker.SelectedItemProperty, "PrinterSettings.paper_size");
                StackLayout slPrinterSize = new StackLayout
                {
                    Padding = 0,
                    Spacing = 0,
                    Children =
                    {
                        lblPaperSize,
                        pPaperSize
                    }
                };
                Label lblCopyCount = new Label { Text = AppResources.CopyCount, Style = (Style)Application.Current.Resources["BoldTextStyle"] };
                NumericEntry copyEntry = new NumericEntry { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, Keyboard = Keyboard.Numeric, FormatString = "{0:#,0}" };
                // The copy count is bound to the entry as a number and formatted with group
                // separators and no decimals.
                copyEntry.SetBinding(NumericEntry.NumberValueProperty, "PrinterSettings.copy_count");
                // Any value below 1 makes the entry write "1" back into its text; typing 0 shows
                // 1.
                copyEntry.NumberValueChanged += (s, v) =>
                {
                    if (v < 1m)
                    {
                        copyEntry.Text = "1";
                    }
                };
                Button btnMinus = new Button()
                {
                    Text = "-",
                    BackgroundColor = (Color)Application.Current.Resources["HfColor"],
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 40,
                    HeightRequest = 40,
                    FontSize = 18
                };
                // Keeps the count at 1 or more: at 1 the tap does nothing, at 3 it becomes 2. The
                // plus button below has no upper limit.
                btnMinus.Clicked += (sd, er) =>
                {
                    if (PrinterSettings.copy_count < 2)
                    {
                        return;
                    }
                    PrinterSettings.copy_count -= 1;
                };
                Button btnPlus = new Button()
                {
                    Text = "+",
                    BackgroundColor = (Color)Application.Current.Resources["HfColor"],
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 40,
                    HeightRequest = 40,
                    FontSize = 18
                };
                btnPlus.Clicked += (sd, er) =>
                {
                    PrinterSettings.copy_count += 1;
                };
                StackLayout slCopyEntry = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        btnMinus,
                        copyEntry,
                        btnPlus
                    }
                };
                StackLayout slCopyCount = new StackLayout
                {
                    Padding = 0,
                    Spacing = 0,
                    Children =
                    {
                        lblCopyCount,
                        slCopyEntry
                    }
                };
                Label lblDevices = new Label { Text = AppResources.PairedDevices, Style = (Style)Application.Current.Resources["BoldTextStyle"] };
                Frame refresh = new Frame { BackgroundColor = (Color)Application.Current.Resources["Primary"], Padding = 5, Content = new IconView { Source = "sync.png", Foreground = Color.White, WidthRequest = 30, HeightRequest = 30 } };
                TapGestureRecognizer tapRefresh = new TapGestureRecognizer();
                // Reloading keeps the saved selection when a device with the same address is still
                // paired, as GetPrinters matches by address.
                tapRefresh.Tapped += async (sd, er) =>
                {
                    await GetPrinters();
                };
                refresh.GestureRecognizers.Add(tapRefresh);
                StackLayout slPairedDevicesTitle = new StackLayout
                {
                    Padding = new Thickness(0, 0, 0, 10),
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 10,
                    Children =
                    {
                        lblDevices,
                        refresh
                    }
                };

                // Row template for the paired-device list: each row's background binds to the
                // device's backgroundColor, which SetBackgroundColor writes, and a tap passes the
                // bound BDevice (binding path ".") to LayoutTappedCommand.
                DataTemplate itemTemplate = new DataTemplate(() =>
                {
                    Label lblName = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                    lblName.SetBinding(Label.TextProperty, "Name");
                    Grid gridEntry = new Grid
                    {
                        RowSpacing = 0,
                        Padding = new Thickness(10, 5, 10, 5),
                        RowDefinitions =
                        {
                            new RowDefinition { Height = GridLength.Auto }
                        },
                        ColumnDefinitions ={
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                        },
                        Children =
                        {
                            {lblName, 0, 0}
                        }
                    };
                    gridEntry.SetBinding(Grid.BackgroundColorProperty, "backgroundColor");
                    BoxView bvSepLine = new BoxView() { Style = (Style)Application.Current.Resources["SeparatorLine"] };
                    StackLayout slMain = new StackLayout
                    {
                        Padding = 0,
                        Spacing = 0,
                        Children =
                        {
                            gridEntry,
                            bvSepLine
                        }
                    };
                    TapGestureRecognizer tap = new TapGestureRecognizer();
                    tap.Command = new Command(param => { LayoutTappedCommand(param); });
                    tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                    slMain.GestureRecognizers.Add(tap);
                    return slMain;
                });

                // From here on the DeviceList setter also pushes each new list into this layout.
                binableLayout = new StackLayout();
                BindableLayout.SetItemTemplate(binableLayout, itemTemplate);
                BindableLayout.SetItemsSource(binableLayout, DeviceList);
                ListView listView = new ListView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    SelectedItem = PrinterSettings.selected_printer,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                    RowHeight = 40,
                    ItemTemplate = new DataTemplate(() =>
                    {
                        Label lblName = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                        lblName.SetBinding(Label.TextProperty, "Name");
                        Grid gridEntry = new Grid
                        {
                            RowSpacing = 0,
                            Padding = new Thickness(10, 5, 10, 5),
                            RowDefinitions =
                            {
                                new RowDefinition { Height = GridLength.Auto }
                            },
                            ColumnDefinitions ={
                                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                            },
                            Children =
                            {
                                {lblName, 0, 0}
                            }
                        };
                        ViewCell viewCell = new ViewCell { View = new StackLayout { Children = { gridEntry } } };
                        return viewCell;
                    }),
                };
                // Bound explicitly to the page so the list follows each DeviceList replacement.
                listView.SetBinding(ListView.ItemsSourceProperty, new Binding(nameof(DeviceList), source: this));
                // A selection stores the chosen device and refreshes the shown name; items that
                // are not a BDevice are ignored.
                listView.ItemSelected += (sd, er) =>
                {
                    if (er.SelectedItem is BDevice selPrinter)
                    {
                        PrinterSettings.selected_printer = selPrinter;
                        AssignPrinterName();
                    }
                };
                // Visibility is set once from the loaded printer type; afterwards the Bluetooth
                // and Wi-Fi radio handlers toggle it directly, since no binding covers it.
                StackLayout slpairedDevList = new StackLayout
                {
                    Padding = 0,
                    Spacing = 0,
                    Children =
                    {
                        slPairedDevicesTitle,
                        binableLayout
                    },
                    IsVisible = PrinterSettings.printer_type == "Bluetooth",
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                Label lblIpAddress = new Label { Text = "IP Address", Style = (Style)Application.Current.Resources["BoldTextStyle"] };
                Entry ipAddressEntry = new Entry();
                // The IP address typed here is what AssignPrinterName shows when the Wi-Fi type is
                // chosen.
                ipAddressEntry.SetBinding(Entry.TextProperty, "PrinterSettings.ip_address");
                StackLayout slIpAddress = new StackLayout
                {
                    Children =
                    {
                        lblIpAddress,
                        ipAddressEntry
                    },
                    Spacing = 0,
                    Padding = 0,
                    IsVisible = PrinterSettings.printer_type == "Wifi"
                };
                // Both type radio buttons sit in the same parent layout, which groups them so only
                // one is checked; the starting state comes from the loaded printer_type.
                RadioButton rbBluetooth = new RadioButton
                {
                    Content = AppResources.BluetoothPrinter,
                    Value = "Bluetooth",
                    IsChecked = PrinterSettings.printer_type == "Bluetooth"
                };
                // Switches the stored type, shows the device list, hides the IP field and
                // recomputes the name.
                rbBluetooth.CheckedChanged += (sd, er) =>
                {
                    PrinterSettings.printer_type = "Bluetooth";
                    slpairedDevList.IsVisible = true;
                    slIpAddress.IsVisible = false;
                    AssignPrinterName();
                };
                RadioButton rbWifi = new RadioButton
                {
                    Content = AppResources.WifiPrinter,
                    Value = "Wifi",
                    IsChecked = PrinterSettings.printer_type == "Wifi",
                };
                // Switches the stored type, hides the device list, shows the IP field and
                // recomputes the name.
                rbWifi.CheckedChanged += (sd, er) =>
                {
                    PrinterSettings.printer_type = "Wifi";
                    slpairedDevList.IsVisible = false;
                    slIpAddress.IsVisible = true;
                    AssignPrinterName();
                };
                StackLayout slPrinterType = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        rbBluetooth,
                        rbWifi
                    },
                    Margin = new Thickness(-5,0,-5,5)
                };
                StackLayout slPrinter = new StackLayout
                {
                    Children =
                    {
                        slPrinterType,
                        slpairedDevList,
                        slIpAddress
                    },
                    Padding = 0,
                };
                // The whole printer-type block, device list included, shows only for the app's own
                // service.
                slPrinter.SetBinding(StackLayout.IsVisibleProperty, nameof(IsCheckedVALNOTECPrintService));
                RadioButton rbValnotecPrintingService = new RadioButton { Value = "VALNOTEC Print Service" };
                // The two service radio buttons sit in separate parent layouts, so nothing groups
                // them; they stay exclusive because this one binds to the flag and the other to
                // its inverse.
                rbValnotecPrintingService.SetBinding(RadioButton.IsCheckedProperty, nameof(IsCheckedVALNOTECPrintService));
                // Acts only when the button becomes checked. It stores the service, sets the flag
                // that drives every bound section, then narrows the paper list and recomputes the
                // name, in that order, so the name is derived from the new service.
                rbValnotecPrintingService.CheckedChanged += (sd, er) =>
                {
                    if (er == null)
                    {
                        return;
                    }
                    if (er.Value)
                    {
                        PrinterSettings.printing_service = "VALNOTEC Print Service";
                        IsCheckedVALNOTECPrintService = true;
                        FilterPaperSize();
                        AssignPrinterName();
                    }
                };
                RadioButton rbAndroidPrintingService = new RadioButton { Value = "Android Print Service" };
                // The inverse converter makes this button checked exactly when the flag is false.
                rbAndroidPrintingService.SetBinding(RadioButton.IsCheckedProperty, nameof(IsCheckedVALNOTECPrintService), converter: new Converters.InverseBoolConverter());
                // Example: checking this button stores "Android Print Service" and clears the
                // flag, which hides the printer name, command and printer sections, shows the top
                // margin, and widens the paper list to include A4 and A5.
                rbAndroidPrintingService.CheckedChanged += (sd, er) =>
                {
                    if (er == null)
                    {
                        return;
                    }
                    if (er.Value)
                    {
                        PrinterSettings.printing_service = "Android Print Service";
                        IsCheckedVALNOTECPrintService = false;
                        FilterPaperSize();
                        AssignPrinterName();
                    }
                };
                Label lblValnotecTag = new Label { Text = "VALNOTEC Print Service", Style = (Style)Application.Current.Resources["BoldTextStyle"], Padding = new Thickness(0, 5, 0, 0), LineBreakMode = LineBreakMode.CharacterWrap };
                TapGestureRecognizer valnotecTap = new TapGestureRecognizer();
                // A tap on the label checks its radio button and clears the other; the
                // CheckedChanged handler above then updates the settings.
                valnotecTap.Tapped += (sd, er) =>
                {
                    if (!rbValnotecPrintingService.IsChecked)
                    {
                        rbValnotecPrintingService.IsChecked = true;
                        rbAndroidPrintingService.IsChecked = false;
                    }
                };
                lblValnotecTag.GestureRecognizers.Add(valnotecTap);
                StackLayout slPrintingServiceValnotec = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        rbValnotecPrintingService,
                        lblValnotecTag
                    },
                };
                Label lblAndroidTag = new Label { Text = "Android Print Service", Style = (Style)Application.Current.Resources["BoldTextStyle"], Padding = new Thickness(0, 5, 0, 0), LineBreakMode = LineBreakMode.CharacterWrap };
                TapGestureRecognizer aTap = new TapGestureRecognizer();
                // Mirrors the label tap above for the system service.
                aTap.Tapped += (sd, er) =>
                {
                    if (!rbAndroidPrintingService.IsChecked)
                    {
                        rbAndroidPrintingService.IsChecked = true;
                        rbValnotecPrintingService.IsChecked = false;
                    }
                };
                lblAndroidTag.GestureRecognizers.Add(aTap);
                StackLayout slPrintingServiceAndroid = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        rbAndroidPrintingService,
                        lblAndroidTag
                    }
                };
                StackLayout slPrintingService = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        slPrintingServiceValnotec,
                        slPrintingServiceAndroid
                    },
                    Margin = new Thickness(-5,5,-5,0)
                };
                // Shown only for the system service, through the inverse binding below; the value
                // is bound as a whole number next to an "inch" label.
                Label lblPrinterTopMargin = new Label { Text = "Print Top Margin(A4, A5)", Style = (Style)Application.Current.Resources["BoldTextStyle"] };
                NumericEntry topMarginEntry = new NumericEntry { HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.End, Keyboard = Keyboard.Numeric, FormatString = "{0:#,0}" };
                topMarginEntry.SetBinding(NumericEntry.NumberValueProperty, "PrinterSettings.top_margin");
                Label lblinch = new Label { Text = "inch", HorizontalOptions = LayoutOptions.End, Style = (Style)Application.Current.Resources["BoldTextStyle"] };
                StackLayout slPrinterMarginEntry = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 10,
                    Children =
                    {
                        topMarginEntry,
                        lblinch
                    }
                };
                StackLayout slPrinterTopMargin = new StackLayout
                {
                    Padding = 0,
                    Spacing = 0,
                    Children =
                    {
                        lblPrinterTopMargin,
                        slPrinterMarginEntry
                    }
                };
                slPrinterTopMargin.SetBinding(StackLayout.IsVisibleProperty, nameof(IsCheckedVALNOTECPrintService), converter: new Converters.InverseBoolConverter());
                Label invoicePrintFooterStyle = new Label { Text = "Invoice Print Footer Style", Style = (Style)Application.Current.Resources["BoldTextStyle"] };
                // Its style comes from the page's own resources, unlike the other labels, which
                // use application resources.
                Label lblOnlineMode = new Label { Text = AppResources.MsgOnlineMode, Style = (Style)Resources["lblTextStyle"], TextColor = Color.Red, FontSize = 12 };
                StackLayout slInvoiceOnlineMode = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        invoicePrintFooterStyle,
                        lblOnlineMode
                    }
                };
                // The two footer buttons share a parent, so they are grouped. Each writes its
                // value only when it becomes checked; a saved style that matches neither starts
                // with neither checked and stays as loaded until one is picked.
                RadioButton rbNone = new RadioButton { Content = "None", Value = "None", IsChecked = PrinterSettings.invoice_footer_style == "None" };
                rbNone.CheckedChanged += (sd, er) =>
                {
                    if (er == null)
                    {
                        return;
                    }
                    if (er.Value)
                    {
                        PrinterSettings.invoice_footer_style = "None";
                    }
                };
                RadioButton rbTotalBalance = new RadioButton { Content = "Total Balance", Value = "Total Balance", IsChecked = PrinterSettings.invoice_footer_style == "Total Balance" };
                rbTotalBalance.CheckedChanged += (sd, er) =>
                {
                    if (er == null)
                    {
                        return;
                    }
                    if (er.Value)
                    {
                        PrinterSettings.invoice_footer_style = "Total Balance";
                    }
                };
                StackLayout slInvoiceStyle = new StackLayout
                {
                    Padding = 0,
                    Spacing = 0,
                    Children =
                    {
                        slInvoiceOnlineMode,
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children =
                            {
                                rbNone,
                                rbTotalBalance
                            }
                        }
                    }
                };
                // Sets the order of the sections in the scrolling body; hidden sections keep their
                // place and take no space.
                ScrollView scroll = new ScrollView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Content = new StackLayout
                    {
                        Padding = 10,
                        Spacing = 15,
                        Children =
                        {
                            slPrintingService,
                            slPrinterName,
                            slPrinterSize,
                            slPrinterCmd,
                            slCopyCount,
                            slPrinter,
                            slPrinterTopMargin,
                            slInvoiceStyle
                        },
                    },
                };
                MyButton btnOk = new MyButton { Text = AppResources.OK, Style = (Style)Application.Current.Resources["OkButton"], HorizontalOptions = LayoutOptions.EndAndExpand };
                // The button is disabled while saving so that repeated taps cannot start
                // overlapping saves and pops; it is enabled again whatever the result.
                btnOk.Clicked += async (sd, er) =>
                {

                    btnOk.IsEnabled = false;
                    try
                    {
                        // The name is recomputed before saving, and the popup closes only after
                        // the save has been awaited.
                        AssignPrinterName();
                        await SavePrinterSettings();
                        await PopupNavigation.Instance.PopAsync();
                    }
                    catch (Exception ex)
                    {
                        await AlertDialog.ShowErrorDialog(ex.Message);
                    }
                    finally
                    {
                        btnOk.IsEnabled = true;
                    }
                };
                StackLayout btnLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.End,
                    Orientation = StackOrientation.Horizontal,
                    Padding = 10,
                    Children =
                    {
                        btnOk
                    }
                };
                Frame frmAccept = new Frame
                {
                    Content = new StackLayout
                    {
                        Children =
                        {
                            slTitle,
                            separatorLine,
                            scroll,
                            separatorLine2,
                            btnLayout
                        }
                    },
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = 0,
                    CornerRadius = 5
                };
                // The finished frame is appended to the layout declared in the page's markup.
                slMainLayout.Children.Add(frmAccept);
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                // Clears the guard even when building fails, so a later appearance can try again.
                IsTappedPopup = false;
            }
        }
        /// <summary>
        /// Handles a tap on a device row: it stores the device, then updates the name and the
        /// highlight; any parameter that is not a BDevice is ignored.
        /// </summary>
        private void LayoutTappedCommand(object param)
        {
            if (param is BDevice selectDevice)
            {
                PrinterSettings.selected_printer = selectDevice;
                AssignPrinterName();
                SetBackgroundColor();
            }
        }
        /// <summary>
        /// Marks the selected device with the primary color and every other device white; with no
        /// selection, all rows turn white.
        /// </summary>
        private void SetBackgroundColor()
        {
            foreach (var device in DeviceList)
            {
                // Devices match on both name and address, so the "None" placeholder, whose address
                // is null, matches only an entry with the same name and a null address.
                if (PrinterSettings?.selected_printer != null && device.Name == PrinterSettings.selected_printer.Name && device.Address == PrinterSettings.selected_printer.Address)
                {
                    device.backgroundColor = (Color)Application.Current.Resources["Primary"];
                }
                else
                {
                    device.backgroundColor = Color.White;
                }
            }
        }
    }
}
