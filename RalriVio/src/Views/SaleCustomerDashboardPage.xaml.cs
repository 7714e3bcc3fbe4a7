/*
 * A Xamarin.Forms dashboard page for one sale customer, picked by the CustomerId query property.
 * When that value is set, the page finds the customer, stores it in the saved filter fields and
 * reloads the view model's items. The constructor creates the view model, makes it the binding
 * context and keeps CloneObj results of its date and currency selections. A helper builds
 * image-and-caption frames for dashboard tiles.
 */
using RalriVio.Controls;
using RalriVio.Views;
using System;
using System.Text.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(CustomerId), nameof(CustomerId))]
    public partial class SaleCustomerDashboardPage : ContentPage
    {


        readonly ViewModels.SaleCustomerDashboardViewModel viewModel;
        private bool IsTappedbtnSearch = false, IsTappedPlus = false, IsNavigating = false, IsTappedAward = false
            , IsTappedAwardImage = false, isInitialized = false;

        string customerid;

        public string CustomerId
        {
            get
            {
                return customerid;
            }
            set
            {
                // An empty value passes even when it equals the stored one, so navigating again
                // with no id still falls back to the first customer and reloads.
                if (customerid != value || value == "")
                {
                    // Query values arrive URL-encoded and are unescaped here. Null becomes
                    // String.Empty, so the branch below takes the fallback path.
                    customerid = value != null ? Uri.UnescapeDataString(value) : String.Empty;

                    // This work is queued on the main thread, so the setter and the
                    // OnPropertyChanged call below finish before the customer is loaded.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (!string.IsNullOrWhiteSpace(customerid))
                        {
                            // Any text that is not blank must be a Guid, because Guid.Parse throws
                            // on other text.
                            viewModel.SelectedCustomer = await Globals.ObjectDataManager.GetSaleCustomer(Guid.Parse(customerid));
                        }
                        else
                        {
                            if (viewModel.DataCustomerList.Count > 0)
                            {
                                viewModel.SelectedCustomer = viewModel.DataCustomerList[0];
                            }
                            else
                            {
                                viewModel.SelectedCustomer = null;
                            }
                        }

                        var filterfield = await DataAccess.FilterField.GetAsync();
                        // With no stored filter, a new one covers today only, with the same start
                        // and end date.
                        if (filterfield == null)
                        {
                            filterfield = new Models.FilterField()
                            {
                                sdate = DateTime.Today,
                                edate = DateTime.Today,
                            };
                        }

                        // When no customer is found, the filter keeps whatever customer it already
                        // held.
                        if (viewModel.SelectedCustomer != null)
                        {
                            filterfield.customerid = viewModel.SelectedCustomer.customerid;
                            filterfield.customer = viewModel.SelectedCustomer;
                        }

                        // The filter is saved and awaited before LoadItemsCommand runs.
                        await Globals.Functions.SetFilterFieldsToLocalDb(filterfield);
                        viewModel.LoadItemsCommand.Execute(null);
                    });

                    this.OnPropertyChanged();
                }
            }
        }

        public SaleCustomerDashboardPage()
        {
            InitializeComponent();

            BindingContext = viewModel = new ViewModels.SaleCustomerDashboardViewModel();

            tempSelectedlsDate = Globals.Functions.CloneObj(viewModel.SelectedlsDate);
            tempSelectedleDate = Globals.Functions.CloneObj(viewModel.SelectedleDate);
            tempSelectedCurrency = Globals.Functions.CloneObj(viewModel.SelectedCurrency);
        }

        Models.Currency tempSelectedCurrency;
        DateTime tempSelectedlsDate;
        DateTime tempSelectedleDate;

        /// <summary>
        /// Puts a 40 by 40 image above a centered, word-wrapped caption in a two-row auto-height
        /// grid, inside a frame that fills horizontally. The TextStyle and DashFrame keys must
        /// exist in the application resources, or the lookup throws.
        /// </summary>
        private Frame CreateNewFrame(string img_source, string title)
        {
            var img = new Image() { Source = (ImageSource)img_source, WidthRequest = 40, HeightRequest = 40 };
            var label = new Label()
            {
                Text = title,
                FontSize = 13,
                Style = (Style)Application.Current.Resources["TextStyle"],
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                VerticalTextAlignment = TextAlignment.Center
            };
            var grid = new Grid() { Padding = 10, ColumnSpacing = 0, RowSpacing = 0 };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.Children.Add(img, 0, 0);
            grid.Children.Add(label, 0, 1);

            var frame = new Frame()
            {
                Style = (Style)Application.Current.Resources["DashFrame"],
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = grid
            };

            return frame;
        }
    }
}
