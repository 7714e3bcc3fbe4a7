/*
 * Backs the printer, server-address, log and language sections of the settings page. GetPrinters
 * loads paired Bluetooth devices and resolves the selected printer, FilterPaperSize narrows the
 * paper choices to the chosen print service, and SavePrinterSettings copies the page's working
 * PrinterSettings into the shared Variables.PrinterSettings and persists it. AssignPrinterName
 * reads that shared copy, so the displayed name follows saved state, and it runs whenever the
 * printer popup disappears. The server-address and language dialogs are popups built in code and
 * bound to this page. IsTappedPopup guards against opening two popups from repeated taps.
 */
using RalriVio.Controls;
using RalriVio.DataAccess;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Services;
using RalriVio.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Device = Xamarin.Forms.Device;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Entry = Xamarin.Forms.Entry;

namespace RalriVio.Views
{
    public partial class SettingsPage : ContentPage
    {
        private void AppSetting_Tapped(object sender, EventArgs e)
        {
            // Switches the tab highlight: the app-setting icon takes the theme's Primary colour
            // and the default-setting icon goes back to black.
            IsSelectedAppSetting = true;
            Default_Setting_ImgColor = Color.Black;
            App_Setting_ImgColor = (Color)Application.Current.Resources["Primary"];
        }

        public async Task GetPrinters()
        {
            // On Android 12 and later, paired-device access needs a runtime Bluetooth permission.
            // If it is refused, the method returns and leaves DeviceList as it was.
            if (Device.RuntimePlatform == Device.Android && DeviceInfo.Version.Major >= 12)
            {
                bool permission = await DependencyService.Get<ISystemService>().RequestBluetoothPermission();

                if (!permission)
                {
                    return;
                }
            }

            DeviceList = DependencyService.Get<IPrintService>().GetPairedDeviceList().ToList();

            // A "None" placeholder goes first when there are no settings, no saved printer, or no
            // paired devices. For example, with zero paired devices the list becomes just ["None"]
            // and the selection is that placeholder. The else branch adds no placeholder.
            if (this.PrinterSettings == null || this.PrinterSettings.selected_printer == null || DeviceList.Count < 1)
            {
                DeviceList.Insert(0, new BDevice { Name = "None" });
                if (this.PrinterSettings != null)
                {
                    PrinterSettings.selected_printer = DeviceList.FirstOrDefault();
                }
            }
            else
            {
                // The saved printer is matched by Address against the freshly paired list, so the
                // selection refers to an object in DeviceList. If the saved address is no longer
                // paired, Find returns null and the selection becomes null.
                PrinterSettings.selected_printer = DeviceList.Find(p => p.Address == this.PrinterSettings.selected_printer?.Address);
            }
        }

        public async Task SavePrinterSettings()
        {
            try
            {
                // The working copy is cloned so that later edits on this page do not change the
                // shared settings until the next save.
                Variables.PrinterSettings = Functions.CloneObj(this.PrinterSettings);

                string str = JsonHelper.Serialize(Variables.PrinterSettings);
                // Settings are stored as one JSON record under the fixed key "PrinterSettings", so
                // each save replaces the same entry.
                await DataAccess.PrinterDataStore.SaveAsync(new Models.PrinterDataStore
                {
                    dataId = "PrinterSettings",
                    data = str
                });
            }
            catch (Exception ex)
            {
                // Failures are shown to the user and not rethrown, so callers that await this
                // method cannot tell whether the save succeeded.
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        public void AssignPrinterName()
        {
            // Uses the shared saved settings, not the page's working copy. A Bluetooth printer
            // shows its device name and a Wifi printer shows its IP address, each falling back to
            // "None". An unrecognised service or printer type leaves PrinterName unchanged.
            if (Variables.PrinterSettings.printing_service == "VALNOTEC Print Service")
            {
                if (Variables.PrinterSettings.printer_type == "Bluetooth")
                {
                    this.PrinterName = Variables.PrinterSettings?.selected_printer?.Name ?? "None";
                }
                else if (Variables.PrinterSettings.printer_type == "Wifi")
                {
                    this.PrinterName = Variables.PrinterSettings?.ip_address ?? "None";
                }
            }
            else if (Variables.PrinterSettings.printing_service == "Android Print Service")
            {
                // The Android print service picks a printer at print time, so the service name
                // itself is shown.
                this.PrinterName = Variables.PrinterSettings.printing_service; ;
            }
        }

        public void FilterPaperSize()
        {
            // The list is rebuilt from AllPaperSizes on each call. An unrecognised print service
            // leaves it empty.
            PaperSizes.Clear();

            if (PrinterSettings.printing_service == "VALNOTEC Print Service")
            {
                // The non-Android service cannot use A4 or A5, so those two are dropped. The
                // Android service offers every size.
                PaperSizes.AddRange(AllPaperSizes.FindAll(d => d != "A4" && d != "A5"));
            }
            else if (PrinterSettings.printing_service == "Android Print Service")
            {
                PaperSizes.AddRange(AllPaperSizes);
            }

            // A size that is no longer offered falls back to the first allowed one. For example,
            // if "A4" was chosen and the service switches away from Android, the first remaining
            // size is used. An empty list yields null.
            if (!PaperSizes.Contains(PrinterSettings.paper_size))
            {
                PrinterSettings.paper_size = PaperSizes.FirstOrDefault();
            }
        }

        private async void Printer_Tapped(object sender, EventArgs e)
        {
            // The flag is reset in finally once PushAsync completes, so it only blocks taps that
            // arrive while the popup is being pushed, not while it stays open.
            if (this.IsTappedPopup)
            {
                return;
            }

            this.IsTappedPopup = true;
            try
            {
                var p = new PrinterSettingsPage();

                // Removing the handler before adding it keeps one subscription on the page, so
                // AssignPrinterName runs once when the popup closes.
                p.Disappearing -= PopupPage_Disappearing;
                p.Disappearing += PopupPage_Disappearing;

                await PopupNavigation.Instance.PushAsync(p);
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                this.IsTappedPopup = false;
            }
        }

        private async void IpAddress_Tapped(object sender, EventArgs e)
        {
            if (this.IsTappedPopup)
            {
                return;
            }
            this.IsTappedPopup = true;

            try
            {
                // Not change until OK clicked
                tempObj = Functions.CloneObj(Variables.CurrentBusiness);
                // Both fields get independent clones of the current business. The dialog binds to
                // and edits BusinessInfo, while Variables.CurrentBusiness stays untouched.
                BusinessInfo = Functions.CloneObj(Variables.CurrentBusiness);

                var box_line = new BoxView { Style = (Style)Application.Current.Resources["Line"] };
                var img_tap_to_close = new Image { Style = (Style)Application.Current.Resources["ModalCloseImage"] };
                var click_to_close = new TapGestureRecognizer();
                click_to_close.Tapped += async (sd, er) =>
                {
                    await PopupNavigation.Instance.PopAsync(true);
                };
                img_tap_to_close.GestureRecognizers.Add(click_to_close);

                var lbl_ServerName = new Label
                {
                    Text = AppResources.ServerName,
                    FontSize = 18,
                    Style = (Style)Application.Current.Resources["BoldTextStyle"]
                };
                var sl_header = new StackLayout
                {
                    Padding = 10,
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        lbl_ServerName,
                        img_tap_to_close
                    }
                };

                var ve_addr = new ValidationEntry
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };
                // Binds to the url of BusinessInfo through the popup's BindingContext, which is
                // this page.
                ve_addr.SetBinding(ValidationEntry.TextProperty, $"BusinessInfo.url");
                ve_addr.Rules.Add(new ValidationRule
                {
                    Rule = t => !string.IsNullOrWhiteSpace(BusinessInfo.url),
                    ErrMsg = AppResources.ServerNameWarning
                });
                ve_addr.TextChanged += (sd, er) =>
                {
                    // Guards against being called without event arguments before copying the new
                    // text into the model.
                    if (er == null)
                    {
                        return;
                    }
                    BusinessInfo.url = er.NewTextValue;
                };

                var sl_addr = new StackLayout
                {
                    Padding = new Thickness(10, 0, 10, 10),
                    Spacing = 0,
                    Children =
                    {
                        ve_addr
                    }
                };

                var btn_Save = new MyButton
                {
                    Style = (Style)Application.Current.Resources["SaveButton"],
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                };
                btn_Save.Clicked += async (sd, er) =>
                {
                    // An address without an HTTP or HTTPS prefix (case-insensitive) gets the HTTPS
                    // prefix. For example, a bare host name becomes AppResources.HTTPS followed by
                    // that host. Closing the popup does not copy BusinessInfo back to
                    // Variables.CurrentBusiness.
                    if (!this.BusinessInfo.url.StartsWith(AppResources.HTTP, StringComparison.OrdinalIgnoreCase) &&
                        !this.BusinessInfo.url.StartsWith(AppResources.HTTPS, StringComparison.OrdinalIgnoreCase)
                        && !this.BusinessInfo.url.StartsWith(AppResources.HTTP, StringComparison.OrdinalIgnoreCase))
                    {
                        this.BusinessInfo.url = AppResources.HTTPS + this.BusinessInfo.url;
                    }
                    await PopupNavigation.Instance.PopAsync(true);
                };

                var sl_action = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Padding = 10,
                    Children =
                    {
                        btn_Save
                    }
                };

                var frame = new Frame
                {
                    Content = new StackLayout
                    {
                        Children =
                        {
                            sl_header,
                            sl_addr,
                            box_line,
                            sl_action
                        },
                    },
                    BackgroundColor = Color.White,
                    Padding = 0,
                    CornerRadius = 5,
                    WidthRequest = 350,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };

                var page = new PopupPage
                {
                    Content = frame,
                    BindingContext = this,
                    CloseWhenBackgroundIsClicked = false
                };

                // OnIpClick runs each time the popup appears.
                page.Appearing += OnIpClick;

                await PopupNavigation.Instance.PushAsync(page);
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                this.IsTappedPopup = false;
            }
        }

        private void PopupPage_Disappearing(object sender, EventArgs e)
        {
            // Refreshes the displayed printer name from the shared settings after the printer
            // settings popup closes.
            AssignPrinterName();
        }

        private async void PrintTest_Clicked(object sender, EventArgs e)
        {
            // A test print needs usable settings. Missing settings, a Bluetooth setup with no
            // printer or only the "None" placeholder, or a Wifi setup with a blank IP address
            // shows the setup prompt instead.
            if (Variables.PrinterSettings == null ||
                ((Variables.PrinterSettings.printing_service == "VALNOTEC Print Service" && Variables.PrinterSettings.printer_type == "Bluetooth")
                && (Variables.PrinterSettings.selected_printer == null || Variables.PrinterSettings.selected_printer.Name == "None"))
                || ((Variables.PrinterSettings.printing_service == "VALNOTEC Print Service" && Variables.PrinterSettings.printer_type == "Wifi") && string.IsNullOrWhiteSpace(Variables.PrinterSettings.ip_address))
                )
            {
                await Application.Current.MainPage.DisplayAlert(Variables.AppName, AppResources.PrinterSetUp, AppResources.OK);
                return;
            }

            try
            {
                if (Variables.PrinterSettings.printing_service == "Android Print Service")
                {
                    // The Android path renders a test PDF and hands it to the system print
                    // service. An empty path ends the method silently with no message.
                    var path = PdfHelper.InitPrintTestForA4A5();
                    if (string.IsNullOrWhiteSpace(path))
                    {
                        return;
                    }
                    var isPrintPdf = await DependencyService.Get<IPrintService>().PrintPdf(path);
                    if (!isPrintPdf)
                    {
                        DependencyService.Get<IToast>().LongAlert(AppResources.NotPrintTest);
                        return;
                    }
                }
                else if (Variables.PrinterSettings.printing_service == "VALNOTEC Print Service")
                {
                    // The target address comes from the printer type: the Bluetooth device address
                    // or the Wifi IP. Any other type leaves it as an empty string.
                    var address = "";
                    if (Variables.PrinterSettings.printer_type == "Bluetooth")
                    {
                        address = Variables.PrinterSettings.selected_printer.Address;
                    }
                    else if (Variables.PrinterSettings.printer_type == "Wifi")
                    {
                        address = Variables.PrinterSettings.ip_address;
                    }
                    // Print returns a boolean synchronously. A false result and any exception both
                    // end in the same "not printed" toast, and success shows nothing.
                    var isPrint = DependencyService.Get<IPrintService>().Print(address, null, true);
                    if (!isPrint)
                    {
                        DependencyService.Get<IToast>().LongAlert(AppResources.NotPrintTest);
                        return;
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IToast>().LongAlert(AppResources.NotPrintTest);
            }
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            // Copies the whole text returned by Logger.ReadLogFile to the clipboard before
            // confirming with a toast.
            await Xamarin.Essentials.Clipboard.SetTextAsync(Logger.ReadLogFile());
            DependencyService.Get<IToast>().LongAlert("Copied to clipboard !");
        }

        private async void Del_Button_Clicked(object sender, EventArgs e)
        {
            // Deletion runs only after the user confirms. Declining leaves the log untouched.
            if (!await AlertDialog.ShowConfirmationDialog("Are you sure want to delete ?"))
            {
                return;
            }
            Logger.DeleteLogFile();
            DependencyService.Get<IToast>().LongAlert("Log data deleted !");
        }

        public async void InitializeSystemLanguageView()
        {
            var box_line = new BoxView { Style = (Style)Application.Current.Resources["Line"] };
            var box_line_1 = new BoxView { Style = (Style)Application.Current.Resources["Line"] };
            var img_tap_to_close = new Image { Style = (Style)Application.Current.Resources["ModalCloseImage"] };
            var click_to_close = new TapGestureRecognizer();
            click_to_close.Tapped += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
            };
            img_tap_to_close.GestureRecognizers.Add(click_to_close);

            var lbl_ServerName = new Label
            {
                Text = AppResources.LanguageAndFont,
                FontSize = 18,
                Style = (Style)Application.Current.Resources["BoldTextStyle"],

            };
            var sl_header = new StackLayout
            {
                Padding = 10,

                Orientation = StackOrientation.Horizontal,
                Children =
                    {
                        lbl_ServerName,
                        img_tap_to_close
                    }
            };

            var lbl_Language = new Label
            {
                Text = AppResources.Language,
                Style = (Style)Application.Current.Resources["BoldTextStyle"],
            };

            // Both selections are reset from the global Variables each time the dialog opens, so
            // unsaved choices from an earlier open are discarded.
            this.SelectedLanguage = Variables.Language.GetDescription();
            var cbo_Language = new MyPicker
            {
                ItemsSource = this.Languages,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            // The picker's selected item is two-way-capable through SelectedLanguage on this page,
            // which is the popup's BindingContext.
            cbo_Language.SetBinding(MyPicker.SelectedItemProperty, nameof(SelectedLanguage), BindingMode.Default);

            var sl_LanguageType = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                Spacing = 0,
                Children =
                    {
                        lbl_Language,
                        cbo_Language,
                    }
            };

            var lbl_Font = new Label
            {
                Text = AppResources.Font,
                Style = (Style)Application.Current.Resources["BoldTextStyle"],

            };

            this.SelectedFont = Variables.SystemFont.GetDescription();
            // The font is read-only here and is only shown from SelectedFont. The Text is set
            // once, not bound, so it does not follow later changes to SelectedFont.
            var entry_Font = new Entry
            {
                IsReadOnly = true,
                Text= this.SelectedFont,
                TextColor=Color.Gray
            };
            var sl_fonttype = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                Spacing = 0,
                Children =
                    {
                        lbl_Font,
                        entry_Font,
                    }
            };
            
            var sl_content = new StackLayout
            {
                Padding = new Thickness(10, 10, 10, 17),
                Children =
                    {
                        sl_LanguageType,
                        sl_fonttype,
                    },
                Spacing = 10,
            };

            var btnOk = new MyButton
            {
                Text = AppResources.OK,
                Style = (Style)Application.Current.Resources["OkButton"],
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            btnOk.Clicked += async (sd, er) =>
             {
                 // Disabling the button stops a second save from starting while one is running.
                 // Finally re-enables it whether or not saving succeeded.
                 btnOk.IsEnabled = false;
                 try
                 {
                     // The popup closes only after SaveLanguageAndFont completes. If saving
                     // throws, the error dialog shows and the popup stays open.
                     await SaveLanguageAndFont();
                     await PopupNavigation.Instance.PopAsync(true);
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

            var sl_action = new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,

                Padding = 10,
                Children =
                    {
                        btnOk
                    }
            };

            var frame = new Frame
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        sl_header,
                        box_line,
                        sl_content,
                        box_line_1,
                        sl_action
                    }
                },
                BackgroundColor = Color.White,
                WidthRequest = 360,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Padding = 0,
                CornerRadius = 5
            };

            var page = new PopupPage
            {
                Content = frame,
                Padding = new Thickness(20, 20, 20, 20),
                BindingContext = this,
                CloseWhenBackgroundIsClicked = false
            };
            // Clears the shared IsTappedPage flag when this popup closes, however it was closed.
            page.Disappearing += (sd, er) =>
            {
                Variables.IsTappedPage = false;
            };

            // The method is async void, so a caller cannot await the push and does not see
            // exceptions from it.
            await PopupNavigation.Instance.PushAsync(page);
        }
    }
}
