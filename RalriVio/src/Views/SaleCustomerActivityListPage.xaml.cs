/*
 * Shows a customer's sale activities in a list and lets the user filter it by customer and date
 * range. The header and the row template share one column definition, cold, so a single width
 * change in OnSizeAllocated hides or shows the description and media columns everywhere at once.
 * The filter popup collects its choices in the temp fields and copies them to the view model only
 * when Search is pressed. The view model then reloads the list, and the filter is written to the
 * local database. Rows come from the view model's DataList, and pull-to-refresh runs its
 * LoadItemsCommand.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using RalriVio.ViewModels;
using RalriVio.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.ComponentModel;
using RalriVio.Models;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using SignaturePad.Forms;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Image = Xamarin.Forms.Image;
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.DataAccess;
using Xfinium.Pdf.Graphics;
using SQLite;
using System.Net.Http;
using APIAccess;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SaleCustomerActivityListPage : ContentPage
    {
        /// <summary>
        /// Set as the page's BindingContext in the constructor, so every binding path below
        /// resolves against it.
        /// </summary>
        SaleCustomerActivityViewModel viewModel;
        /// <summary>
        /// Guards the filter button while its popup is being built and pushed, so a double tap
        /// cannot open two popups.
        /// </summary>
        bool IsTappedbtnSearch = false;
        bool IsTappedPlus = false;
        /// <summary>
        /// Guards the popup's Search button while it saves and reloads; it is reset in a finally
        /// block, so an error never leaves it stuck.
        /// </summary>
        bool isBusy = false;
        ListView listView;
        /// <summary>
        /// The three layout definitions are resized in OnSizeAllocated. cold is added twice to the
        /// header grid and twice to each row grid, so the two middle columns of every grid follow
        /// the same width.
        /// </summary>
        RowDefinition rowd = new RowDefinition();
        ColumnDefinition cold = new ColumnDefinition();
        ColumnDefinition multi_cold = new ColumnDefinition();
        /// <summary>
        /// Pending filter values. The popup's pickers write here, and only the Search button copies
        /// them into the view model, so closing the popup with the X discards the edits.
        /// </summary>
        SaleCustomerSync tempSelectedCus;
        DateTime tempSelectedsDate;
        DateTime tempSelectedeDate;

        public SaleCustomerActivityListPage()
        {
            // InitializeComponent must run first because it creates headerLayout and bodyLayout,
            // which the next two calls fill.
            InitializeComponent();
            InitializeHeader();
            InitializeBody();

            // The header and row bindings were set before this point and resolve once this
            // BindingContext is assigned.
            BindingContext = viewModel = new SaleCustomerActivityViewModel();

            // The pending values start from the view model's current selection, taken through
            // CloneObj.
            tempSelectedCus = viewModel.SelectedCus.CloneObj();
            tempSelectedsDate = viewModel.SelectedsDate.CloneObj();
            tempSelectedeDate = viewModel.SelectedeDate.CloneObj();

            // The add button is shown only when the user has Add permission for this screen.
            viewModel.ShowPlus = Functions.IsAccessPermission("lblTitleOfSaleCustomerActivity", PermissionStatus.Add);
        }
        void InitializeHeader()
        {
            // All four header labels share one bold style. The description and media labels also
            // bind their visibility to IsVisibleTabletLabel, so on phones only the first and last
            // columns show.
            var lbl_actiontype_date_1 = new Label() { Text = AppResources.ActionTypeDate, HorizontalTextAlignment = TextAlignment.Start, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"] };
            var lbl_description_1 = new Label() { Text = AppResources.Description, HorizontalTextAlignment = TextAlignment.Start, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"] };
            lbl_description_1.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleTabletLabel");
            var lbl_used_media_1 = new Label() { Text = AppResources.UsedMedia, HorizontalTextAlignment = TextAlignment.Start, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"] };
            lbl_used_media_1.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleTabletLabel");
            var lbl_sendto_1 = new Label() { Text = AppResources.CustomerActivityTo, HorizontalTextAlignment = TextAlignment.Start, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"] };

            var frame_titles = new Frame
            {
                Style = (Style)Application.Current.Resources["HFrame"],
                Content = new StackLayout()
                {
                    Children =
                    {
                        new Grid()
                        {

                            // The column layout matches the row template: star, cold, cold, star.
                            // This keeps the header titles aligned with the row values at every
                            // width.
                            RowDefinitions =
                            {
                                new RowDefinition{ Height = GridLength.Auto },
                            },
                            ColumnDefinitions =
                            {
                                new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                                cold,
                                cold,
                                new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                            },
                            Children =
                            {
                                { lbl_actiontype_date_1, 0, 0 },
                                { lbl_description_1, 1, 0 },
                                { lbl_used_media_1, 2, 0 },
                                { lbl_sendto_1, 3, 0 },
                            },
                            RowSpacing = 0,
                            ColumnSpacing = 0,
                            Padding=new Thickness(10,10,10,5)
                        }
                    }
                }

            };

            headerLayout.Children.Add(frame_titles);
        }

        void InitializeBody()
        {
            // Selection is off, so tapping a row does nothing. Pull-to-refresh drives the reload
            // through the bindings set after the template.
            listView = new ListView
            {
                HasUnevenRows = true,
                IsPullToRefreshEnabled = true,
                SelectionMode = ListViewSelectionMode.None,
                ItemTemplate = new DataTemplate(() =>
                {
                    // Action name and date stack in column 0, with the name in row 0 and the date
                    // in row 1. CharacterWrap lets long names break mid-word instead of widening
                    // the column.
                    var lbl_action_name_1 = new Label() { HorizontalTextAlignment = TextAlignment.Start, Style = (Style)Application.Current.Resources["TextStyle"], LineBreakMode = LineBreakMode.CharacterWrap };
                    lbl_action_name_1.SetBinding(Label.TextProperty, "action_name");
                    var lbl_date_1 = new Label() { HorizontalTextAlignment = TextAlignment.Start, Style = (Style)Application.Current.Resources["TextStyle"] };
                    var lbl_description_1 = new Label() { HorizontalTextAlignment = TextAlignment.Start, Style = (Style)Application.Current.Resources["TextStyle"], LineBreakMode = LineBreakMode.CharacterWrap };
                    // The date is formatted with the app-wide Variables.DateTimeFormat.
                    lbl_date_1.SetBinding(Label.TextProperty, "adate", stringFormat: Variables.DateTimeFormat);
                    lbl_description_1.SetBinding(Label.TextProperty, "description");
                    // A cell's BindingContext is its data item, so the visibility flag is read
                    // from the ListView's BindingContext, the page view model, through source:
                    // listView. The lambda runs only when cells are created, and by then the
                    // listView field is assigned.
                    lbl_description_1.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: listView));
                    var lbl_media_1 = new Label() { HorizontalTextAlignment = TextAlignment.Start, Style = (Style)Application.Current.Resources["TextStyle"] };
                    lbl_media_1.SetBinding(Label.TextProperty, "media_name");
                    lbl_media_1.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: listView));
                    var lbl_sendto_1 = new Label() { HorizontalTextAlignment = TextAlignment.Start, Style = (Style)Application.Current.Resources["TextStyle"] };
                    lbl_sendto_1.SetBinding(Label.TextProperty, "sendto");


                    // Uses the same cold instance as the header, so narrowing cold on a phone
                    // collapses columns 1 and 2 here and in the header together.
                    Grid grid_1 = new Grid()
                    {
                        RowDefinitions =
                                    {
                                        new RowDefinition{ Height = GridLength.Auto },
                                        new RowDefinition{ Height = GridLength.Auto },
                                    },
                        ColumnDefinitions =
                                    {
                                        new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                                        cold,
                                        cold,
                                        new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                                    },
                        RowSpacing = 0,
                        ColumnSpacing = 0,
                        Padding = 10,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                    };

                    grid_1.Children.Add(lbl_action_name_1, 0, 0);
                    grid_1.Children.Add(lbl_date_1, 0, 1);
                    grid_1.Children.Add(lbl_description_1, 1, 0);
                    grid_1.Children.Add(lbl_media_1, 2, 0);
                    grid_1.Children.Add(lbl_sendto_1, 3, 0);

                    var viewCell = new ViewCell
                    {
                        View = new StackLayout
                        {
                            Children =
                                        {
                                            grid_1,
                                        },
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                        }
                    };

                    return viewCell;
                }),
            };

            // ItemsSource follows DataList, and pull-to-refresh executes LoadItemsCommand.
            // IsRefreshing mirrors IsBusy one-way, so the spinner stops when the view model clears
            // IsBusy.
            listView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "DataList");
            listView.SetBinding(ListView.RefreshCommandProperty, "LoadItemsCommand");
            listView.SetBinding(ListView.IsRefreshingProperty, "IsBusy", BindingMode.OneWay);

            bodyLayout.Children.Add(listView);

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The list reloads when it is still empty, or when either shared refresh flag was
            // raised elsewhere. For example, returning with 5 rows and both flags false skips the
            // reload entirely.
            if(viewModel.DataList.Count < 1 || ShouldRefresh.IsShouldRefreshCustomerActivity || ShouldRefresh.IsShouldRefreshCustomerInActivity)
            {
                viewModel.LoadItemsCommand.Execute(null);

                // Both flags are cleared after the reload is started, so the next appearance does
                // not reload again unless something sets them anew.
                ShouldRefresh.IsShouldRefreshCustomerActivity = false;
                ShouldRefresh.IsShouldRefreshCustomerInActivity = false;
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Runs on every size change, and the choice depends only on Variables.isPhone, not on
            // the width passed in.
            if (Variables.isPhone)
            {
                // Phone layout: cold is set to 0 width, which hides the description and media
                // columns, while multi_cold takes the star width. The toolbar lays out in a row,
                // and the customer area gets top padding.
                rowd.Height = GridLength.Auto;
                cold.Width = 0;
                multi_cold.Width = new GridLength(1, GridUnitType.Star);

                flToolbar.Direction = FlexDirection.Row;
                sloCustomer.Padding= new Thickness(0, 10, 0, 0);

                // These flags drive the IsVisible bindings on the header and row labels.
                viewModel.IsVisibleTabletLabel = false;
                viewModel.IsVisibleMobileLabel = true;
            }
            else
            {
                // Tablet layout reverses the phone settings. cold becomes a star column so all
                // four columns share the width, the toolbar stacks vertically, and the customer
                // area is indented from the left.
                rowd.Height = 0;
                cold.Width = new GridLength(1, GridUnitType.Star);
                multi_cold.Width = 0;
                flToolbar.Direction = FlexDirection.Column;
                sloCustomer.Padding = new Thickness(20, 0, 0, 0);

                viewModel.IsVisibleTabletLabel = true;
                viewModel.IsVisibleMobileLabel = false;
            }
        }



        private async void SearchBtn_Clicked(object sender, EventArgs args)
        {
            // Ignored while a previous tap is still opening the popup.
            if (IsTappedbtnSearch)
                return;

            IsTappedbtnSearch = true;

            var line1 = new BoxView() { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1, Color = Color.DarkGray, Margin = new Thickness(0, -7, 0, -7) };
            var line2 = new BoxView() { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1, Color = Color.DarkGray, Margin = new Thickness(0, -7, 0, -7) };

            var closepopuptue = new Image { Style = (Style)Application.Current.Resources["ModalCloseImage"] };
            var tap_detailpopup_close = new TapGestureRecognizer();
            // The close icon only pops the popup. The pending temp values are left as they are and
            // are reset the next time the popup opens.
            tap_detailpopup_close.Tapped += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
            };
            closepopuptue.GestureRecognizers.Add(tap_detailpopup_close);

            var stlayoutlıstadd = new StackLayout()
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                   new Label { Text = AppResources.CustomerActivityFilter, FontSize=18, Style = (Style)Application.Current.Resources["BoldTextStyle"] },


                   closepopuptue,
                }
            };

            var lblcustomer = new Label { Text = AppResources.Customer, Style = (Style)Application.Current.Resources["TextStyle"] };

            var ppcustomer = new CustomerPicker()
            {
                 SelectedCustomer= viewModel.SelectedCus,
                 HorizontalOptions=LayoutOptions.FillAndExpand,
                 VerticalOptions=LayoutOptions.Center
            };

            // Resets the pending customer to the applied one, so a choice picked earlier and then
            // cancelled does not carry over.
            tempSelectedCus = viewModel.SelectedCus;

            ppcustomer.SelectedCustomerChanged += (sd, er) =>
            {
                // A change to null is ignored, so clearing the picker keeps the last pending
                // customer.
                if (ppcustomer.SelectedCustomer != null)
                {
                    var cusselected = ppcustomer.SelectedCustomer as SaleCustomerSync;
                    tempSelectedCus = cusselected;
                }

            };

            var stlayoutcustomer = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    lblcustomer,
                    ppcustomer
                }
            };

            var lblstartDate = new Label { Text = AppResources.From, Style = (Style)Application.Current.Resources["TextStyle"] };
            var lblfinishDate = new Label { Text = AppResources.To, Style = (Style)Application.Current.Resources["TextStyle"] };

            var dpstartDate = new DatePicker() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, Date = viewModel.SelectedsDate, Format = Model.variables._default_date_format };
            dpstartDate.SetBinding(Entry.TextProperty, "SelectedsDate");

            // Like the customer, each pending date restarts from the applied value whenever the
            // popup opens.
            tempSelectedsDate = viewModel.SelectedsDate;

            dpstartDate.DateSelected += (sd, er) =>
            {
                // Only the date part is kept; any time of day is dropped.
                tempSelectedsDate = er.NewDate.Date;
            };

            var dpfinishDate = new DatePicker() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, Date = viewModel.SelectedeDate, Format = Model.variables._default_date_format };
            dpfinishDate.SetBinding(Entry.TextProperty, "SelectedeDate");

            tempSelectedeDate = viewModel.SelectedeDate;

            dpfinishDate.DateSelected += (sd, er) =>
            {
                tempSelectedeDate = er.NewDate.Date;
            };

            var stlayoutstartDate = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    lblstartDate,
                    dpstartDate
                }
            };

            var stlayoutfinishDate = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    lblfinishDate,
                    dpfinishDate
                }
            };


            var scrollview = new ScrollView()
            {
                Content = new StackLayout() { Children = { stlayoutcustomer, stlayoutstartDate, stlayoutfinishDate, }, Padding = 10 }
            };

            var terminatebtn = new MyButton { 
                Style = (Style)Application.Current.Resources["OkButton"], 
                Text = AppResources.Search, 
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            // Applies the pending filter, reloads the list, saves the filter locally, and closes
            // the popup. On any exception it shows the message, and the popup stays open.
            terminatebtn.Clicked += async (sd, er) =>
            {
                if (isBusy)
                    return;

                isBusy = true;

                try
                {
                    // The view model's filter is changed only here, which commits the values
                    // picked in the popup.
                    viewModel.SelectedCus = tempSelectedCus;
                    viewModel.SelectedsDate = tempSelectedsDate;
                    viewModel.SelectedeDate = tempSelectedeDate;

                    // Execute is not awaited, so the reload starts and the filter is saved locally
                    // while it runs.
                    viewModel.LoadItemsCommand.Execute(true);

                    // An existing stored filter record is updated in place. If there is none, a
                    // new one is created with the same four values.
                    var fieldset = await DataAccess.FilterField.GetAsync();

                    if (fieldset != null)
                    {
                        fieldset.customerid = viewModel.SelectedCus.customerid;
                        fieldset.customer = viewModel.SelectedCus;
                        fieldset.sdate = viewModel.SelectedsDate;
                        fieldset.edate = viewModel.SelectedeDate;
                    }
                    else
                    {
                        fieldset = new Models.FilterField()
                        {
                            customerid = viewModel.SelectedCus.customerid,
                            customer = viewModel.SelectedCus,
                            sdate = viewModel.SelectedsDate,
                            edate = viewModel.SelectedeDate,

                        };
                    }

                    await Functions.SetFilterFieldsToLocalDb(fieldset);

                    // Unfocus is called before closing so no picker keeps focus on the dismissed
                    // popup.
                    Unfocus();

                    await PopupNavigation.Instance.PopAsync(true);

                }
                catch (Exception ex)
                {
                    await AlertDialog.ShowErrorDialog(ex.Message);
                }
                finally
                {
                    isBusy = false;
                }
               

          };

            var stlayoutBTN = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions=LayoutOptions.EndAndExpand,
                Padding=10,
                Children =
                {
                   terminatebtn,
                }
            };

            var frame = new Frame
            {
                Content = new StackLayout()
                {
                    Children =
                    {
                       stlayoutlıstadd,
                       line1, scrollview, line2,
                       stlayoutBTN
                    }
                },
                BackgroundColor = Color.White,
                WidthRequest = 350,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Padding = 0,
                CornerRadius = 5,
            };

            // Background taps do not close the popup. It closes only through the X icon or a
            // successful search.
            var popup = new Rg.Plugins.Popup.Pages.PopupPage()
            {
                Content = frame,
                CloseWhenBackgroundIsClicked = false
            };

            popup.Appearing += async (sd, er) =>
            {
                await Task.Delay(80);
            };

            popup.Disappearing += (sd, er) =>
            {
            };

            // The guard is released once the popup is on screen, not when it closes.
            await PopupNavigation.Instance.PushAsync(popup, true);

            IsTappedbtnSearch = false;
        }

        async void Plus_Clicked(object sender, EventArgs e)
        {
            // Ignores repeated taps while navigation to the entry page is in progress.
            if (IsTappedPlus)
                return;

            // A new activity needs a customer, so with no customer applied the user is told and
            // nothing navigates.
            if(viewModel.SelectedCus == null)
            {
                await AlertDialog.ShowInformationDialog(AppResources.NoCustomerSelected);
                return;
            }
              

            IsTappedPlus = true;

            // The applied customer's id is passed to the entry page as the CustomerId query
            // parameter.
            await Shell.Current.GoToAsync($"SaleCustomerActivityEntryPage?CustomerId={viewModel.SelectedCus?.customerid}");

            IsTappedPlus = false;
        }
    }

}
