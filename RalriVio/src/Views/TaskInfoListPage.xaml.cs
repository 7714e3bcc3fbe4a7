/*
 * Shows a task list filtered by an optional reference type, voucher id and a start/end date range,
 * with an add button and a popup date filter. Shell query parameters arrive URL-escaped and are
 * unescaped into RefType and VoucherId, which are passed to the list control and to the entry
 * page. On appearing, the page reads the saved filter dates from local storage and reloads the
 * list when it is empty or a global refresh flag is set, then clears those flags. The filter popup
 * holds picked dates in temporary fields, and only its Search button applies them, reloads the
 * list and saves the range back to local storage.
 */
using Rg.Plugins.Popup.Services;

using System;
using System.Threading.Tasks;

using RalriVio.DataAccess;
using RalriVio.Resources;
using RalriVio.Models;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static RalriVio.Globals.Functions;
using Model;


using RalriVio.Controls;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(RefType), nameof(RefType))]
    [QueryProperty(nameof(VoucherId), nameof(VoucherId))]
    public partial class TaskInfoListPage : ContentPage
    {
        private string refType;
        private string voucherid;
        private bool isShowPlus;
        private bool isShowSearch;
        /// <summary>
        /// Re-entry flags that are set while navigation or the popup push is being awaited, so that
        /// repeated taps during that time are ignored.
        /// </summary>
        private bool IsTappedPlus;
        private bool IsTappedbtnSearch;

        /// <summary>
        /// Null becomes an empty string because Uri.UnescapeDataString throws on null; later
        /// emptiness checks therefore see "" and not null. Percent-escapes are decoded, so "a%20b"
        /// is stored as "a b".
        /// </summary>
        public string RefType { get => refType; set { refType = System.Uri.UnescapeDataString(value ?? string.Empty); OnPropertyChanged(nameof(RefType)); } }
        public string VoucherId { get => voucherid; set { voucherid = System.Uri.UnescapeDataString(value ?? string.Empty); OnPropertyChanged(nameof(VoucherId)); } }

        public DateTime SelectedsDate { get => selectedsDate; set { selectedsDate = value; OnPropertyChanged(nameof(SelectedsDate)); } }
        public DateTime SelectedeDate { get => selectedeDate; set { selectedeDate = value; OnPropertyChanged(nameof(SelectedeDate)); } }

        /// <summary>
        /// Keeps the popup's Search handler from running twice at once while its awaits are still
        /// pending.
        /// </summary>
        bool isBusy;
        /// <summary>
        /// Both dates start as today and keep that value until a saved filter is loaded over them.
        /// </summary>
        DateTime selectedsDate = DateTime.Today;
        DateTime selectedeDate = DateTime.Today;
        /// <summary>
        /// Holds the dates picked in the popup until Search applies them to SelectedsDate and
        /// SelectedeDate.
        /// </summary>
        DateTime tempSelectedsDate;
        DateTime tempSelectedeDate;

        public bool IsShowPlus { get => isShowPlus; set { isShowPlus = value; OnPropertyChanged(nameof(IsShowPlus)); } }
        public bool IsShowSearch { get => isShowSearch; set { isShowSearch = value; OnPropertyChanged(nameof(IsShowSearch)); } }


        public TaskInfoListPage()
        {
            InitializeComponent();  

            // Bindings resolve against this page's own properties, such as IsShowPlus and
            // IsShowSearch.
            BindingContext = this;

            tempSelectedsDate = CloneObj<DateTime>(SelectedsDate);
            tempSelectedeDate = CloneObj<DateTime>(SelectedeDate);

            // The add button's visibility comes from the Add permission on "TaskList" and is
            // checked only once, when the page is built.
            IsShowPlus = IsAccessPermission("TaskList", PermissionStatus.Add);

            // Search visibility follows the list control's status event and is true only for the
            // status codes "G" or "H".
            taskInfoListView.StatusChanged += (status) => IsShowSearch = ((status == "G") || (status == "H"));

        }

        /// <summary>
        /// Copies the stored date range into the bound properties; when no record is stored, the
        /// current dates stay as they are.
        /// </summary>
        private async Task SetFilterFieldData()
        {
            var FilterField_local = await DataAccess.FilterField.GetAsync();
            if (FilterField_local != null)
            {
                var sDate = FilterField_local.sdate;
                var eDate = FilterField_local.edate;
                SelectedsDate = sDate;
                SelectedeDate = eDate;
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Reloads only when needed. For example, a list that already holds 5 rows, with both
            // refresh flags false, is left as it is when the user returns to the page.
            if (taskInfoListView.viewModel.DataList.Count < 1 || Globals.ShouldRefresh.IsShouldRefreshTaskInfo || Globals.ShouldRefresh.IsShouldRefreshDataInTaskInfo)
            {
                await SetFilterFieldData();
                taskInfoListView.GetData(RefType, VoucherId, SelectedsDate, SelectedeDate);

                // The flags are cleared after the reload request, so later appearances skip the
                // reload until another part of the app sets a flag again.
                Globals.ShouldRefresh.IsShouldRefreshTaskInfo = false;
                Globals.ShouldRefresh.IsShouldRefreshDataInTaskInfo = false;
            }
        }
        private async void Plus_Clicked(object sender, EventArgs e)
        {
            if (IsTappedPlus)
                return;

            IsTappedPlus = true;

            // Context is forwarded only when both values are present. RefType "X" with an empty
            // VoucherId falls through to the route that has no parameters.
            if (string.IsNullOrWhiteSpace(VoucherId) == false && string.IsNullOrWhiteSpace(RefType) == false)
            {
                await Shell.Current.GoToAsync($"{nameof(TaskInfoEntryPage)}?RefType={RefType}&VoucherId={VoucherId}");
            }
            else
            {
                await Shell.Current.GoToAsync(nameof(TaskInfoEntryPage));
            }

            IsTappedPlus = false;
        }

        /// <summary>
        /// Builds a new filter popup on every tap. None of its controls are kept between openings.
        /// </summary>
        private async void SearchBtn_Clicked(object sender, EventArgs args)
        {
            if (IsTappedbtnSearch)
                return;

            IsTappedbtnSearch = true;

            // The negative vertical margins pull the separator lines closer to the sections around
            // them.
            var sTopHR = new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1, Color = Color.DarkGray, Margin = new Thickness(0, -7, 0, -7) };
            var sBottomHR = new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1, Color = Color.DarkGray, Margin = new Thickness(0, -7, 0, -7) };
            Image btnClose = new Image { Style = (Style)Application.Current.Resources["ModalCloseImage"] };
            var tapGestureRecognizer = new TapGestureRecognizer();
            // Closing with this image pops the popup without applying the staged dates.
            tapGestureRecognizer.Tapped += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
            };
            btnClose.GestureRecognizers.Add(tapGestureRecognizer);

            var header = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label{Text=AppResources.TaskFilter, FontSize=18, Style =(Style)Application.Current.Resources["BoldTextStyle"]},
                    btnClose
                }
            };

            var fromLabel = new Label { Text = AppResources.From, Style = (Style)Application.Current.Resources["TextStyle"] };
            var toLabel = new Label { Text = AppResources.To, Style = (Style)Application.Current.Resources["TextStyle"] };

            var sDateEntry = new DatePicker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Format = variables._default_date_format
            };
            sDateEntry.SetBinding(DatePicker.DateProperty, new Binding("SelectedsDate", source: this));
            // Each opening resets the staged start date to the applied one, so a date picked in an
            // earlier popup that was closed without searching is not used.
            tempSelectedsDate = SelectedsDate;
            // .Date removes any time part, so only the calendar day is staged.
            sDateEntry.DateSelected += (sd, er) => { tempSelectedsDate = er.NewDate.Date; };

            var eDateEntry = new DatePicker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Format = variables._default_date_format
            };
            eDateEntry.SetBinding(DatePicker.DateProperty, new Binding("SelectedeDate", source: this));
            tempSelectedeDate = SelectedeDate;
            eDateEntry.DateSelected += (sd, er) => { tempSelectedeDate = er.NewDate.Date; };

            var fromAndToCoustomDateStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 0,
                Spacing = 0,
                Children =
                    {
                        fromLabel,
                        sDateEntry,
                    }
            };

            var fromAndToCoustomDateStackLayout2 = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 0,
                Spacing = 0,
                Children =
                    {
                        toLabel,
                        eDateEntry,
                    }
            };

            var fromAndToCoustomDateScrollView = new ScrollView { Content = new StackLayout { Children = { fromAndToCoustomDateStackLayout, fromAndToCoustomDateStackLayout2 }, Padding = 10 } };

            var btnSearch = new MyButton { Style = (Style)Application.Current.Resources["OkButton"], Text = AppResources.Search, HorizontalOptions = LayoutOptions.EndAndExpand };

            btnSearch.Clicked += async (sd, er) =>
            {
                if (isBusy)
                    return;

                isBusy = true;

                try
                {
                    // Applies the staged range before the reload, so GetData and the saved record
                    // both use the new dates.
                    SelectedsDate = tempSelectedsDate;
                    SelectedeDate = tempSelectedeDate;

                    taskInfoListView.GetData(RefType, VoucherId, SelectedsDate, SelectedeDate);

                    var sdate = SelectedsDate;
                    var edate = SelectedeDate;

                    // Updates the stored filter record if one exists, or creates a new one. Once
                    // saved, the next OnAppearing load returns these dates.
                    var FilterField_local = await DataAccess.FilterField.GetAsync();
                    if (FilterField_local != null)
                    {
                        FilterField_local.sdate = sdate;
                        FilterField_local.edate = edate;
                    }
                    else
                    {
                        FilterField_local = new Models.FilterField
                        {
                            sdate = sdate,
                            edate = edate
                        };
                    }

                    await SetFilterFieldsToLocalDb(FilterField_local);

                    // Focus is cleared before the popup is dismissed.
                    Unfocus();

                    await PopupNavigation.Instance.PopAsync(true);
                }
                catch (Exception ex)
                {
                    // On failure the message is shown and the popup stays open, because PopAsync
                    // sits inside the try block.
                    await Controls.AlertDialog.ShowErrorDialog(ex.Message);
                }
                finally
                {
                    // Clears the busy flag on both success and error, so Search can be tapped
                    // again.
                    isBusy = false;
                }
            };

            var sButtonsStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 10,
                Children =
                {
                    btnSearch
                }
            };

            var popupFrameContents = new Frame
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        header,
                        sTopHR,
                        fromAndToCoustomDateScrollView,
                        sBottomHR,
                        sButtonsStackLayout
                    }
                },
                BackgroundColor = Color.White,
                WidthRequest = 350,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Padding = 0,
                CornerRadius = 5
            };

            // Tapping the background does not dismiss the popup, so only the close image or a
            // successful Search closes it.
            var filterPopupPage = new Rg.Plugins.Popup.Pages.PopupPage
            {
                Content = popupFrameContents,
                CloseWhenBackgroundIsClicked = false
            };

            filterPopupPage.Appearing += async (sd, er) =>
            {
                await Task.Delay(80);
            };
            filterPopupPage.Disappearing += (sd, er) =>
            {
            };
            await PopupNavigation.Instance.PushAsync(filterPopupPage, true);
            // This is reset as soon as the push finishes, so the guard covers only the time the
            // popup takes to open, not the whole time it stays on screen.
            IsTappedbtnSearch = false;
        }
    }
}
