/*
 * Builds and shows a modal filter popup for the sale voucher list, with a customer picker, a sale
 * person picker, a tag picker and an optional From/To date range behind a switch. Each control
 * writes its choice into the page's temp fields, which are seeded from the view model every time
 * the popup opens. The view model is not touched while the user edits, so closing the popup with
 * the close image leaves the current filter as it was. Only the Search button copies the temp
 * values into the view model, awaits FilterData, saves the dates, flag and selections through
 * Functions.SetFilterFieldsToLocalDb and then pops the popup.
 */
using RalriVio.Controls;
using RalriVio.DataAccess;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;
using RalriVio.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class SaleVoucherListPage : ContentPage
    {
        private async void SearchBtn_Clicked(object sender, EventArgs args)
        {
            // Ignores the tap while a previous search tap is still building the popup or while a
            // list row tap is being handled, so two popups cannot be pushed on top of each other.
            if (IsTappedbtnSearch || IsTappedListRow)
                return;

            IsTappedbtnSearch = true;

            // Thin dark separator lines above and below the scrolling filter area; the negative
            // vertical margins pull the neighbouring rows closer to the line.
            var topsd = new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1, Color = Color.DarkGray, Margin = new Thickness(0, -7, 0, -7) };
            var filterbtnsd = new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1, Color = Color.DarkGray, Margin = new Thickness(0, -7, 0, -7) };
            var topic = new Image { Style = (Style)Application.Current.Resources["ModalCloseImage"] };
            var tapGestureRecognizerbackArrow = new TapGestureRecognizer();
            // The close image pops the popup without copying any temp value into the view model,
            // so the edits are discarded.
            tapGestureRecognizerbackArrow.Tapped += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
            };
            topic.GestureRecognizers.Add(tapGestureRecognizerbackArrow);

            StackLayout topsl = new StackLayout { Padding = 10, Orientation = StackOrientation.Horizontal, Children = { new Label { Style = (Style)Application.Current.Resources["BoldTextStyle"], Text = AppResources.VoucherFilter, FontSize = 18 }, topic } };

            //Customer
            var lblcustomeritem = new Label { Style = (Style)Application.Current.Resources["TextStyle"], Text = AppResources.Customer } ;

            var ppcustomer = new CustomerPicker
            {
                SelectedCustomer = viewModel.SelectedCus,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                IsSelectableAll = true
            };
            // Seeding the temp value means a Search with an untouched picker re-applies the
            // current customer instead of clearing it.
            tempSelectedCus = viewModel.SelectedCus;
            ppcustomer.SelectedCustomerChanged += (sd, er) =>
            {
                // A null selection is ignored, so the temp field keeps the previous customer; a
                // selection that is not a SaleCustomerSync is stored as null by the as cast.
                if (ppcustomer.SelectedCustomer != null)
                {
                    var item = ppcustomer.SelectedCustomer as SaleCustomerSync;
                    tempSelectedCus = item;
                }
            };

            var slcustomer = new StackLayout { Padding = 0, Orientation = StackOrientation.Horizontal, Spacing = 0, Children = { lblcustomeritem, ppcustomer } };

            //Saleperson
            var lblsalepersonitem = new Label { Style = (Style)Application.Current.Resources["TextStyle"], Text = AppResources.SalePerson };

            var ppsaleperson = new PopupPicker
            {
                DisplayMember = "saleperson_ref_id",
                ExtraDisplayMember = "name",
                ItemsSource = viewModel.DataSalePersonList,
                SelectedItem = viewModel.SelectedSalePerson,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                TitleName = AppResources.SalePerson
            };
            tempSelectedSalePerson = viewModel.SelectedSalePerson;
            // The picker text is set by hand here and in PopupClosed, joining ref id and name with
            // " , "; for ref id "S01" and name "North" it shows "S01 , North", and with a blank
            // name just "S01".
            if (viewModel.SelectedSalePerson != null)
            {
                ppsaleperson.Text = viewModel.SelectedSalePerson.saleperson_ref_id + (string.IsNullOrWhiteSpace(viewModel.SelectedSalePerson.name) ? "" : " , " + (viewModel.SelectedSalePerson.name));
            }

            // The text and temp value are updated when the picker popup closes, not on each
            // selection change.
            ppsaleperson.PopupClosed += (sd, er) =>
            {
                if (ppsaleperson.SelectedItem != null)
                {
                    var item = ppsaleperson.SelectedItem as Models.SalePerson;
                    tempSelectedSalePerson = item;
                    if (item != null)
                    {
                        // An item whose salepersonid is Guid.Empty is shown as Variables.All; it
                        // is still stored in the temp field, so a Search saves Guid.Empty as the
                        // sale person id.
                        if (item.salepersonid == Guid.Empty)
                        {
                            ppsaleperson.Text = Variables.All;
                            return;
                        }
                        ppsaleperson.Text = item.saleperson_ref_id + (string.IsNullOrWhiteSpace(item.name) ? "" : " , " + (item.name));
                    }
                }
            };

            var slsaleperson = new StackLayout { Padding = 0, Orientation = StackOrientation.Horizontal, Spacing = 0, Children = { lblsalepersonitem, ppsaleperson } };

            //Tag
            var lblTagItem = new Label { Style = (Style)Application.Current.Resources["TextStyle"], Text = "Tag"};

            var ppTag = new PopupPicker
            {
                DisplayMember ="name",
                ItemsSource = viewModel.DataTagList,
                SelectedItem = viewModel.SelectedTag,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                TitleName = "Tag"
            };

            tempSelectedTag = viewModel.SelectedTag;

            // Unlike the sale person picker, the tag picker updates only the temp value on
            // selection change and does not set its text; null selections are ignored.
            ppTag.SelectionChanged += (sd, er) =>
            {
                var item = ppTag.SelectedItem as Models.Tag;
                if (item != null)
                {
                    tempSelectedTag = item;
                }
            };
            
            var slTag = new StackLayout { Padding = 0, Orientation = StackOrientation.Horizontal, Spacing = 0, Children = { lblTagItem, ppTag } };

            var lblFrom = new Label { Style = (Style)Application.Current.Resources["TextStyle"], Text = AppResources.From };
            var lblTo = new Label { Style = (Style)Application.Current.Resources["TextStyle"], Text = AppResources.To };

            var datepickerFrom = new DatePicker { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, Date = viewModel.SelectedsDate, Format = Model.variables._default_date_format };
            datepickerFrom.SetBinding(Entry.TextProperty, "SelectedsDate");
            tempSelectedsDate = viewModel.SelectedsDate;
            datepickerFrom.DateSelected += (sd, er) =>
            {
                // NewDate.Date drops any time part, so the stored start date is midnight of the
                // chosen day.
                tempSelectedsDate = er.NewDate.Date;
            };


            var datepickerTo = new DatePicker { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, Date = viewModel.SelectedeDate, Format = Model.variables._default_date_format };
            datepickerTo.SetBinding(Entry.TextProperty, "SelectedeDate");
            tempSelectedeDate = viewModel.SelectedeDate;
            datepickerTo.DateSelected += (sd, er) =>
            {
                // Same as the start date: only the day part of the chosen end date is kept.
                tempSelectedeDate = er.NewDate.Date;
            };

            // Both date rows start visible only when date filtering is already on in the view
            // model.
            var slFromDate = new StackLayout
            {
                Padding = 0,
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Children = { lblFrom, datepickerFrom },
                IsVisible = viewModel.IsDateFilter
            };
            var slToDate = new StackLayout
            {
                Padding = 0,
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Children = { lblTo, datepickerTo },
                IsVisible = viewModel.IsDateFilter
            };

            var switchdate = new Switch { HorizontalOptions = LayoutOptions.Start, IsToggled = viewModel.IsDateFilter };
            switchdate.Toggled += (sd, er) =>
            {
                // One chained assignment shows or hides both date rows and records the new switch
                // state for Search to apply.
                tempIsDateFilter = slToDate.IsVisible = slFromDate.IsVisible = er.Value;
            };
            tempIsDateFilter = viewModel.IsDateFilter;

            var lbldatefilter = new Label { Style = (Style)Application.Current.Resources["TextStyle"], Text = AppResources.DateFilter, HorizontalOptions = LayoutOptions.Start };
            var slIsDateFilter = new StackLayout
            {
                Padding = 0,
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,
                Children = { switchdate, lbldatefilter }
            };
            ScrollView sv = new ScrollView();

            sv.Content = new StackLayout
            {
                Children = { slcustomer, slsaleperson, slTag, slIsDateFilter, slFromDate, slToDate},
                Padding = 10
            };

            MyButton myButton = new MyButton
            {
                Style = (Style)Application.Current.Resources["OkButton"],
                Text = AppResources.Search,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            myButton.Clicked += async (sd, er) =>
            {
                // isBusy turns repeated Search taps into no-ops while the first one is still
                // filtering and saving.
                if (isBusy)
                {
                    return;
                }
                isBusy = true;
                try
                {
                    // The temp values become the view model's filter only here, and before
                    // FilterData is awaited.
                    viewModel.SelectedCus = tempSelectedCus;
                    viewModel.SelectedSalePerson = tempSelectedSalePerson;
                    viewModel.SelectedTag = tempSelectedTag;
                    viewModel.SelectedsDate = tempSelectedsDate;
                    viewModel.SelectedeDate = tempSelectedeDate;
                    viewModel.IsDateFilter = tempIsDateFilter;

                    await viewModel.FilterData();
                    // Reuses the stored filter record when one exists, otherwise a new one is
                    // created from the current dates and date flag.
                    var filterfield = await DataAccess.FilterField.GetAsync();
                    if (filterfield != null)
                    {
                        filterfield.sdate = viewModel.SelectedsDate;
                        filterfield.edate = viewModel.SelectedeDate;
                        filterfield.isdatefilter = viewModel.IsDateFilter;
                    }
                    else
                    {
                        filterfield = new Models.FilterField { sdate = viewModel.SelectedsDate, edate = viewModel.SelectedeDate, isdatefilter = viewModel.IsDateFilter };
                    }
                        

                    // A null sale person, customer or tag leaves whatever id and object the loaded
                    // record already held, so only non-null selections overwrite the saved filter.
                    if (viewModel.SelectedSalePerson != null)
                    {
                        filterfield.salepersonid = viewModel.SelectedSalePerson.salepersonid;
                        filterfield.sale_person = viewModel.SelectedSalePerson;
                    }

                    if (viewModel.SelectedCus != null)
                    {
                        filterfield.customerid = viewModel.SelectedCus.customerid;
                        filterfield.customer = viewModel.SelectedCus;
                    }

                    if (viewModel.SelectedTag != null)
                    {
                        filterfield.sale_tagid = viewModel.SelectedTag.tagid;
                        filterfield.sale_tag = viewModel.SelectedTag;
                    }

                    // The filter is saved only after FilterData has completed without throwing.
                    await Functions.SetFilterFieldsToLocalDb(filterfield);

                    this.Unfocus();
                    // The popup closes only on success; after an error the dialog is shown and the
                    // popup stays open with the user's choices.
                    await PopupNavigation.Instance.PopAsync(true);

                }
                catch (Exception ex)
                {
                    await AlertDialog.ShowErrorDialog(ex.Message);
                }
                finally
                {
                    // Cleared in finally so a failed search still lets the button be pressed
                    // again.
                    isBusy = false;
                }
            };
            StackLayout okbtn = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = 10, Children = { myButton } };

            Frame frame = new Frame();
            // The popup stacks the title row, a separator, the scrolling filters, another
            // separator and the Search button row, in a centred white frame 350 wide.
            frame.Content = new StackLayout { Children = { topsl, topsd, sv, filterbtnsd, okbtn } };
            frame.BackgroundColor = Color.White;
            frame.WidthRequest = 350;
            frame.VerticalOptions = LayoutOptions.Center;
            frame.HorizontalOptions = LayoutOptions.Center;
            frame.Padding = 0;
            frame.CornerRadius = 5;

            // With background taps disabled, the popup can only be closed by the close image or by
            // a successful Search.
            var page = new Rg.Plugins.Popup.Pages.PopupPage()
            {
                Content = frame,
                CloseWhenBackgroundIsClicked = false
            };
            page.Appearing += async (sd, er) =>
            {
                await Task.Delay(80);
            };

            page.Disappearing += (sd, er) =>
            {
            };

            // The popup is pushed without animation; the guard is released once the push has been
            // awaited.
            await PopupNavigation.Instance.PushAsync(page, false);

            IsTappedbtnSearch = false;
        }
    }
}
