/*
 * Runs the app's startup sequence each time this page appears, then hands control to another page.
 * DoProcess goes through fixed steps in order: permissions, device id, database and language
 * setup, data migration, license check, business check, app version, logged-in user, time limit,
 * data damage, and finally building the shell. After each step it moves a progress bar and changes
 * a status label. Any failed step either closes the app, or swaps the application's MainPage for a
 * business-info, license or login page and returns, so later steps do not run. The counter
 * task_count is shared between DoProcess and ProgressTo and is reset at the start of each run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using RalriVio.Controls;
using RalriVio.DataAccess;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Resources;
using RalriVio.Services;
using LicenseModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartUpPage : ContentPage
    {
        /// <summary>
        /// Number of startup steps finished so far. DoProcess increments it nine times on a full
        /// run, and ProgressTo divides it by nine to get the bar's fraction.
        /// </summary>
        private double task_count = default(double);
        public StartUpPage()
        {
            InitializeComponent();
            // The version text comes from the platform implementation of IAppVersion, resolved
            // through DependencyService.
            lblVersionNo.Text = $"Version {DependencyService.Get<IAppVersion>().GetAppVersion()}";
            // The page binds to itself, so bindings in its XAML resolve against this page's own
            // members.
            BindingContext = this;
        }

        /// <summary>
        /// This is async void because it overrides a framework method, so nothing awaits it.
        /// DoProcess catches its own exceptions so that none escape from here.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // OnAppearing can fire again whenever the page reappears, and each time the whole
            // startup sequence runs from the start.
            await DoProcess();
        }

        /// <summary>
        /// Each check either passes and moves the bar on, or ends the method. When it ends, the app
        /// is either closed through ICloseApplicationService or MainPage is replaced. Any
        /// unexpected exception lands in the outer catch, which only shows an error dialog and
        /// leaves this page showing.
        /// </summary>
        private async Task DoProcess()
        {
            try
            {
                // Resetting the counter keeps the bar fractions right when the sequence runs again
                // on a later OnAppearing.
                task_count = default(double);
                UpdateProgressLabel("Checking permissions...");
                //Need for Android 9 and below only.
                if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android && DeviceInfo.Version.Major < 10)
                {
                    // Every permission follows the same pattern: check the current status, request
                    // it only if it is missing, and close the app if it is still refused.
                    bool isPhonePerm = await Functions.CheckPermissionStatus<Permissions.Phone>();
                    if (!isPhonePerm)
                    {
                        isPhonePerm = await Functions.RequestPermission<Permissions.Phone>();
                        if (!isPhonePerm)
                        {
                            // After asking the platform service to close the app, return so that
                            // no further startup step runs.
                            DependencyService.Get<ICloseApplicationService>().CloseApplication();
                            return;
                        }
                    }
                }

                // Location-when-in-use permission is required on every platform. Refusing it
                // closes the app.
                bool isLocationWhenInUsePerm = await Functions.CheckPermissionStatus<Permissions.LocationWhenInUse>();
                if (!isLocationWhenInUsePerm)
                {
                    isLocationWhenInUsePerm = await Functions.RequestPermission<Permissions.LocationWhenInUse>();
                    if (!isLocationWhenInUsePerm)
                    {
                        DependencyService.Get<ICloseApplicationService>().CloseApplication();
                        return;
                    }
                }

                // Storage-write permission is required on every platform. Refusing it closes the
                // app.
                bool isStorageWritePerm = await Functions.CheckPermissionStatus<Permissions.StorageWrite>();
                if (!isStorageWritePerm)
                {
                    isStorageWritePerm = await Functions.RequestPermission<Permissions.StorageWrite>();
                    if (!isStorageWritePerm)
                    {
                        DependencyService.Get<ICloseApplicationService>().CloseApplication();
                        return;
                    }
                }

                // The device id is stored in the shared Variables so that the license checks
                // below, and other code, can compare against it. A blank id is fatal.
                Variables.DeviceId = DependencyService.Get<IDeviceService>().GetDeviceId();
                if (string.IsNullOrWhiteSpace(Variables.DeviceId))
                {
                    await AlertDialog.ShowInformationDialog("Could not find device identifier.");
                    DependencyService.Get<ICloseApplicationService>().CloseApplication();
                    return;
                }

                // First step done: 1/9 rounds to 0.11 on the bar.
                await ProgressTo(++task_count);

                UpdateProgressLabel("Initializing data...");
                // The database must be initialized before InitializeLanguageCulture, because that
                // method reads the stored language through DataStore.
                await DbAccess.InitializeAsync();
                await InitializeLanguageCulture();

                await ProgressTo(++task_count);

                UpdateProgressLabel("Migrating data...");
                // Migration runs after the database is ready. It reports its own errors as a toast
                // and never stops startup.
                await MigrateNewData();

                await ProgressTo(++task_count);

                UpdateProgressLabel("Checking license...");
                // A null result means no local license exists. That case needs the server;
                // otherwise the local license is used as is.
                LicenseModel.Device licInfo = Licensing.ReadLicenseFile();
                if (licInfo == null)
                {
                    //For new installation
                    if (!Functions.IsInternetAvailable())
                    {
                        // Without an internet connection the license cannot be fetched, so the
                        // user is told and the app closes.
                        await AlertDialog.ShowInformationDialog(AppResources.RequestConnForLicInfo);
                        DependencyService.Get<ICloseApplicationService>().CloseApplication();
                        return;
                    }

                    try
                    {
                        // Looks up the license for this device id on the license server. A null
                        // result sends the user to business-info entry instead of failing.
                        licInfo = await LicenseAPIAccess.Device.Original.GetById(Variables.DeviceId, "VALNOTEC Enterprise Mobile");
                        //For first activation.
                        if (licInfo == null)
                        {
                            // The page swap is posted to the main thread, and the method returns
                            // at once without waiting for it to run.
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                            {
                                var view = new BusinessInfoView();
                                var page = new ContentPage { Content = view };
                                // The view is wrapped in a plain ContentPage, and the page's
                                // Appearing event is forwarded to it, because a view does not get
                                // appearing notifications by itself.
                                page.Appearing += (s, e) => view.PageAppearing();
                                Xamarin.Forms.Application.Current.MainPage = page;
                            });
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Server errors, including a failed lookup, show the exception message
                        // next to the localized connection message, and then the app closes.
                        await AlertDialog.ShowErrorDialog(AppResources.NotConnectServer + "\n" + ex.Message);
                        DependencyService.Get<ICloseApplicationService>().CloseApplication();
                        return;
                    }
                }

                //If uninstall and then install again in same device after got valid license, will generate new device id
                //and check with white list usage.
                if (licInfo.deviceId != Variables.DeviceId)
                {
                    // The license's deviceId does not match the current device id, so the same
                    // business-info page as first activation is shown rather than the license
                    // page.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        var view = new BusinessInfoView();
                        var page = new ContentPage { Content = view };
                        page.Appearing += (s, e) => view.PageAppearing();
                        Xamarin.Forms.Application.Current.MainPage = page;
                    });
                    return;
                }

                // An invalid license gets one attempt at a trial license. If that attempt returns
                // a license, startup carries on with it in place of the old one.
                if (!Licensing.IsLicenseValid(licInfo))
                {
                    LicenseModel.Device licNew = Licensing.RequestTrialLicenseAndShowErrMsg(licInfo);
                    if (licNew == null)
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            // With no trial license available, the user is sent to LicensePage to
                            // resolve it.
                            Xamarin.Forms.Application.Current.MainPage = new LicensePage();
                        });
                        return;
                    }
                    else
                        licInfo = licNew;
                }

                // Reached only with a license whose device id matches and which is valid or
                // freshly replaced. It is saved here so that the next startup can read it locally.
                Licensing.SaveLicenseInfo(licInfo);

                await ProgressTo(++task_count);

                UpdateProgressLabel("Checking business...");
                // A false result means no current business could be assigned, so the user goes to
                // the login page.
                bool isBusinessExist = await Functions.CheckCurrentBusinessAndAssign();
                if (!isBusinessExist)
                {
                    Xamarin.Forms.Application.Current.MainPage = new LoginPage();
                    return;
                }

                await ProgressTo(++task_count);

                UpdateProgressLabel("Checking app version...");
                // A true result ends startup here with no page change from this method. The
                // leftover-APK cleanup only runs on the false path.
                bool isAppUpdated = await UserManager.CheckAppVersionUpdated();
                if (isAppUpdated)
                {
                    return;
                }
                else
                {
                    //Need to delete apk file after app has updated.
                    DeleteApkFile();
                }

                await ProgressTo(++task_count);

                UpdateProgressLabel("Checking login user...");
                // A false result means no logged-in user could be set up, so the login page is
                // shown instead of the shell.
                bool isLoginUserExist = await UserManager.CheckLoggedInAndInit();
                if (!isLoginUserExist)
                {
                    Xamarin.Forms.Application.Current.MainPage = new LoginPage();
                    return;
                }

                await ProgressTo(++task_count);

                UpdateProgressLabel("Checking time limit on app...");
                // Startup continues only when this call returns true. On false the method simply
                // returns.
                bool isDateReached = await UserManager.CheckAppUseTimeLimit();
                if (!isDateReached)
                {
                    return;
                }

                await ProgressTo(++task_count);

                //Check data damage.
                bool isFileDefect = await DbAccess.CheckDataDamageAsync();
                // A true result from the damage check stops startup here without opening the
                // shell.
                if (isFileDefect)
                {
                    return;
                }

                UpdateProgressLabel("App starting up...");
                AppShell appShell = new AppShell();
                // The shell's data is loaded before the shell becomes MainPage, so it appears
                // already filled.
                await appShell.InitlaizeData();

                await ProgressTo(++task_count);

                // Ninth step done, so the bar reaches 9/9 = 1.0 before control leaves this page.
                Xamarin.Forms.Application.Current.MainPage = appShell;
            }
            catch (Exception ex)
            {
                // Errors not handled above are shown with only their message. The page stays on
                // the progress screen, and nothing retries until OnAppearing fires again.
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Converts business records stored under the "Business" key from the old shape (bname,
        /// ipaddress) into BusinessInfo (name, url). Then it makes sure a local config file exists.
        /// Errors are shown as a long toast and are not rethrown, so DoProcess always continues.
        /// </summary>
        private async Task MigrateNewData()
        {
            try
            {
                //Migrate business.
                string string_business = await DataStore.GetDataAsync("Business");
                // Migration only runs while the old "Business" key still has content, and the key
                // is deleted at the end. A run that fails before the delete therefore leaves the
                // key in place, and migration is tried again next startup.
                if (!string.IsNullOrWhiteSpace(string_business))
                {
                    List<Models.BusinessInfo> l_business = new List<Models.BusinessInfo>();
                    // If deserialization gives null or an empty list, an empty list is still saved
                    // below, replacing the local business list.
                    List<Models.OldBusinessInfo> l_old = JsonHelper.Deserialize<List<Models.OldBusinessInfo>>(string_business);
                    if (l_old != null && l_old.Count > 0)
                    {
                        foreach (var item in l_old)
                        {
                            l_business.Add(new Models.BusinessInfo
                            {
                                name = item.bname,
                                url = item.ipaddress
                            });
                        }
                    }
                    // Saves the converted list locally and then uploads the config, in that order,
                    // so the upload reflects the migrated businesses.
                    Functions.SaveBusinessToLocal(l_business);
                    await Functions.SaveConfigFileToBlob(); //update config file on Azure Blob

                    //Migrate current business.
                    string string_current = await DataStore.GetDataAsync("CurrentBusiness");
                    // The current business is converted only inside this branch, that is, only
                    // when the old business list was also present.
                    if (!string.IsNullOrWhiteSpace(string_current))
                    {
                        // The single current record is rewritten in the new shape under the same
                        // "CurrentBusiness" key, replacing the old JSON.
                        Models.OldBusinessInfo old_current = JsonHelper.Deserialize<Models.OldBusinessInfo>(string_current);
                        string json_current = JsonHelper.Serialize(new Models.BusinessInfo
                        {
                            name = old_current.bname,
                            url = old_current.ipaddress
                        });
                        await DataStore.SaveAsync(new Models.DataStore
                        {
                            dataId = "CurrentBusiness",
                            data = json_current
                        });
                    }

                    //Clear Business field in local database.
                    await DataStore.DeleteAsync("Business");
                }

                // The inner try keeps a failed config download from counting as a migration
                // failure. Its errors are dropped silently, with no toast.
                try
                {
                    //Download config.json from server.
                    //Save it to local.
                    string file_path = Functions.GetConfigFilePath();
                    // The server copy is fetched only when no local config file exists, and a
                    // blank reply writes nothing. This step runs even when there was nothing to
                    // migrate.
                    if (!File.Exists(file_path))
                    {
                        string text = await Functions.CheckConfigFileExistsOnBlob();
                        if (!string.IsNullOrWhiteSpace(text))
                        {
                            File.WriteAllText(file_path, text);
                        }
                    }
                }
                catch
                {
                }
            }
            catch (Exception ex)
            {
                // Errors from the business migration are shown briefly as a toast and are
                // otherwise ignored.
                DependencyService.Get<IToast>().LongAlert(ex.Message);
            }
        }

        /// <summary>
        /// Turns a finished-step count into a bar fraction by dividing by nine and rounding to two
        /// places. For example, 4 gives 0.444, which becomes 0.44.
        /// </summary>
        private async Task ProgressTo(double finishCount)
        {
            //fractional numbers, where 0.0 is 0% and 1.0 = 100%
            double val = Math.Round(finishCount / 9, 2);
            // Animates to the new value over 500 ms on a linear curve. Because this is awaited,
            // every step waits for its animation to end.
            await styledProgressBar.ProgressTo(val, 500, Easing.Linear);
        }

        private void UpdateProgressLabel(string text)
        {
            lblProcess.Text = text;
        }

        /// <summary>
        /// Loads the saved language into Variables.Language, sets the resource culture on mobile
        /// platforms, and then builds the global styles and button texts.
        /// </summary>
        private async Task InitializeLanguageCulture()
        {
            string lng = await DataStore.GetDataAsync("SystemLanguage");
            Variables.Lang lang;
            // If the stored value is null or not a valid name, TryParse fails and lang keeps the
            // enum's default (zero) value, which then becomes the language.
            Enum.TryParse(lng, out lang);
            Variables.Language = lang;

            // The culture is set before InitializeControls, so the AppResources button texts
            // copied there come out in the chosen language.
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS || Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
            {
                AppResources.Culture = TranslateExtension.GetCurrentCultureInfo();
            }

            //Initialize widgets (Font) based on user settings
            InitializeControls();
        }

        /// <summary>
        /// Builds app-wide styles that use the font selected by Variables.SystemFont, and stores
        /// localized button captions as application resources.
        /// </summary>
        private void InitializeControls()
        {
            // Pyidaungsu selects the "UniCodeFont" resource. Any other SystemFont value selects
            // "ZawGyiFont".
            var extendedFont = Variables.SystemFont == Variables.Font.Pyidaungsu ? Xamarin.Forms.Application.Current.Resources["UniCodeFont"] : Xamarin.Forms.Application.Current.Resources["ZawGyiFont"];
            // When the chosen font resource is null, no styles and no button captions are
            // registered at all.
            if (extendedFont != null)
            {
                Style style_lbl_font = new Style(typeof(Label))
                {
                    Setters =
                    {
                        new Setter
                        {
                            Property = Label.FontFamilyProperty,
                            Value = extendedFont
                        },
                        new Setter
                        {
                            Property = Label.TextColorProperty,
                            Value = Color.Black
                        }
                    }
                };

                Style style_entry_font = new Style(typeof(Entry))
                {
                    Setters =
                    {
                        new Setter
                        {
                            Property = Entry.FontFamilyProperty,
                            Value = extendedFont
                        },
                        new Setter
                        {
                            Property = Entry.FontSizeProperty,
                            Value = 15
                        },
                        new Setter
                        {
                            Property = Entry.BackgroundColorProperty,
                            Value = (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS) ? Color.White : Color.Default
                        },
                        new Setter
                        {
                            Property = Entry.TextColorProperty,
                            Value = Color.Black
                        },
                        new Setter
                        {
                            Property = Entry.PlaceholderColorProperty,
                            Value = Color.LightGray
                        }
                    }
                };

                // The date picker style sets only a display format and font size, not the selected
                // font family.
                Style style_dp_font = new Style(typeof(DatePicker))
                {
                    Setters =
                    {
                        new Setter
                        {
                            Property = DatePicker.FormatProperty,
                            Value = "dd/ MM/ yyyy"
                        },
                        new Setter
                        {
                            Property = DatePicker.FontSizeProperty,
                            Value = 15
                        }
                    }
                };

                Style style_picker_font = new Style(typeof(Picker))
                {
                    Setters =
                    {
                        new Setter
                        {
                            Property = Picker.FontFamilyProperty,
                            Value = extendedFont
                        }
                    }
                };

                Style style_search_font = new Style(typeof(SearchBar))
                {
                    Setters =
                    {
                        new Setter
                        {
                            Property = SearchBar.FontFamilyProperty,
                            Value = extendedFont
                        },
                        new Setter
                        {
                            Property = SearchBar.FontSizeProperty,
                            Value = 15
                        },
                        new Setter
                        {
                            Property = SearchBar.BackgroundColorProperty,
                            Value = (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS) ? Color.White : Color.Default
                        },
                        new Setter
                        {
                            Property = SearchBar.TextColorProperty,
                            Value = Color.Black
                        }
                    }
                };

                Style style_editor_font = new Style(typeof(Editor))
                {
                    Setters =
                    {
                        new Setter
                        {
                            Property = Editor.FontFamilyProperty,
                            Value = extendedFont
                        },
                        new Setter
                        {
                            Property = Entry.FontSizeProperty,
                            Value = 15
                        },
                        new Setter
                        {
                            Property = Editor.BackgroundColorProperty,
                            Value = (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS) ? Color.White : Color.Default
                        },
                        new Setter
                        {
                            Property = Editor.TextColorProperty,
                            Value = Color.Black
                        }
                    }
                };

                // This has the same setters as the implicit Entry style, but it is stored under a
                // key, so only controls that name "CustomEntryFont" use it.
                Style style_custom_entry_font = new Style(typeof(Entry))
                {
                    Setters =
                    {
                        new Setter
                        {
                            Property = Entry.FontFamilyProperty,
                            Value = extendedFont
                        },
                        new Setter
                        {
                            Property = Entry.FontSizeProperty,
                            Value = 15
                        },
                        new Setter
                        {
                            Property = Entry.BackgroundColorProperty,
                            Value = (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS) ? Color.White : Color.Default
                        },
                        new Setter
                        {
                            Property = Entry.TextColorProperty,
                            Value = Color.Black
                        },
                        new Setter
                        {
                            Property = Entry.PlaceholderColorProperty,
                            Value = Color.LightGray
                        }
                    }
                };

                // Unlike the implicit Label style, this keyed style sets only the font family and
                // leaves the text color alone.
                Style style_custom_lbl_font = new Style(typeof(Label))
                {
                    Setters =
                    {
                        new Setter
                        {
                            Property = Label.FontFamilyProperty,
                            Value = extendedFont
                        }
                    }
                };

                //Apply style to widgets in every pages without defining style for each controls.
                Xamarin.Forms.Application.Current.Resources[style_lbl_font.TargetType.FullName] = style_lbl_font;
                // Styles stored under their target type name become implicit styles, so every Label, Entry,
                // Picker, SearchBar and DatePicker picks them up. Assigning by key replaces any
                // style already present, so running this method a second time updates them.
                Xamarin.Forms.Application.Current.Resources[style_entry_font.TargetType.FullName] = style_entry_font;
                Xamarin.Forms.Application.Current.Resources[style_picker_font.TargetType.FullName] = style_picker_font;
                Xamarin.Forms.Application.Current.Resources[style_search_font.TargetType.FullName] = style_search_font;
                Xamarin.Forms.Application.Current.Resources[style_dp_font.TargetType.FullName] = style_dp_font;
                // These three are stored under plain keys, not type names, so they apply only
                // where a control refers to them by key.
                Xamarin.Forms.Application.Current.Resources["CustomEditorFont"] = style_editor_font;
                Xamarin.Forms.Application.Current.Resources["CustomEntryFont"] = style_custom_entry_font;
                Xamarin.Forms.Application.Current.Resources["CustomLabelFont"] = style_custom_lbl_font;

                // The localized captions are stored as resources so that XAML can refer to them by
                // key.
                Xamarin.Forms.Application.Current.Resources["Close"] = AppResources.Close;
                Xamarin.Forms.Application.Current.Resources["Cancel"] = AppResources.Cancel;
                Xamarin.Forms.Application.Current.Resources["Ok"] = AppResources.OK;
                Xamarin.Forms.Application.Current.Resources["Save"] = AppResources.Save;
                Xamarin.Forms.Application.Current.Resources["Continue"] = AppResources.Continue;
                Xamarin.Forms.Application.Current.Resources["Clear"] = AppResources.Clear;
                Xamarin.Forms.Application.Current.Resources["Edit"] = AppResources.Edit;
                Xamarin.Forms.Application.Current.Resources["Skip"] = AppResources.Skip;
            }
        }

        /// <summary>
        /// Asks the platform storage service to delete a file in the Download location, passing a
        /// name and an ".apk" extension. DoProcess calls it only when the version check returns
        /// false.
        /// </summary>
        private void DeleteApkFile()
        {
            DependencyService.Get<IStorageService>().DeleteFileInExternalDirectory(StorageLocation.Download, "ebsenterprise", ".apk");
        }
    }
}
