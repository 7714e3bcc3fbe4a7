/*
 * Builds and shows a popup filter dialog for the purchase voucher list entirely in code, with a
 * supplier picker, a tag picker, a date-filter switch and from/to date pickers. Edits in the
 * dialog only update temp fields on the page, so the view model stays unchanged until Search is
 * pressed. Search copies those temp values into the view model and awaits FilterData. It then
 * loads the stored filter record or creates one, writes the current filter into it, saves it
 * locally and closes the popup. The IsTappedbtnSearch and isBusy flags stop the dialog from being
 * opened twice and a search from running twice.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalriVio.DataAccess;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.ViewModels;
using RalriVio.Controls;
using RalriVio.Resources;
using Model;
using Rg.Plugins.Popup.Services;

namespace RalriVio.Views
{
    public partial class PurchaseVoucherListPage : ContentPage
    {
        private async void SearchBtn_Clicked(object sender, EventArgs args)
        {

            // Returns at once while an earlier tap is still opening the popup or a list row tap is
            // being handled, so a double tap cannot push two dialogs.
            if (this.IsTappedbtnSearch || this.IsTappedListRow)
            {
                return;
            }
            // This flag is reset only at the end of the method, after the popup has been pushed.
            this.IsTappedbtnSearch = true;

            // The line and underline views are separate instances because a view can sit in only
            // one parent. Their negative vertical margins pull the neighbouring sections closer
            // together.
            var line = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
                Color = Color.DarkGray,
                Margin = new Thickness(0, -7, 0, -7),
            };
            var underline = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
                Color = Color.DarkGray,
                Margin = new Thickness(0, -7, 0, -7),
            };
            var imgClose = new Image()
            {
                Style = (Style)Application.Current.Resources["ModalCloseImage"],
            };
            var imgCloseTap = new TapGestureRecognizer();
            // Closing through this icon pops the popup without copying any temp values into the
            // view model, so edits made in the dialog are discarded.
            imgCloseTap.Tapped += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync();
            };
            imgClose.GestureRecognizers.Add(imgCloseTap);
            var title = new StackLayout { Padding = 10, Orientation = StackOrientation.Horizontal, Children = {
                     new Label { Text = AppResources.VoucherFilter, FontSize = 18, Style = (Style)Application.Current.Resources["BoldTextStyle"]}, imgClose} };

            var supplierLabel = new Label { Text = AppResources.Supplier, Style = (Style)Application.Current.Resources["TextStyle"] };
            var ppSupplier = new Controls.SupplierPicker { SelectedSupplier = viewModel.SelectedSupplier, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, IsSelectableAll = true };
            // Each temp field starts from the view model's current value, so pressing Search
            // without touching a control keeps that filter as it is.
            tempSelectedSupplier = viewModel.SelectedSupplier;
            ppSupplier.SelectedSupplierChanged += (sd, er) =>
            {
                var supplier = ppSupplier.SelectedSupplier as Models.PurchaseSupplier;
                // A null selection is ignored, so tempSelectedSupplier keeps its previous value
                // instead of being cleared.
                if (supplier != null)
                {
                    tempSelectedSupplier = supplier;
                }
            };

            var stackSupplier = new StackLayout() { Padding = 0, Orientation = StackOrientation.Vertical, Spacing = 0, Children = { supplierLabel, ppSupplier } };

            var TagLabel = new Label { Text = "Tag", Style = (Style)Application.Current.Resources["TextStyle"] };
            // DisplayMember names the property of each tag that the picker shows as its text.
            var ppTag = new Controls.PopupPicker { DisplayMember = "name", ItemsSource = viewModel.DataTagList, SelectedItem = viewModel.SelectedTag, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, TitleName = "Tag" };
            tempSelectedTag = viewModel.SelectedTag;
            ppTag.SelectionChanged += (sd, er) =>
            {
                var tag = ppTag.SelectedItem as Models.Tag;
                // Same pattern as the supplier: only a non-null Tag replaces tempSelectedTag.
                if (tag != null)
                {
                    tempSelectedTag = tag;
                }
            };

            var stackTag = new StackLayout() { Padding = 0, Orientation = StackOrientation.Vertical, Spacing = 0, Children = { TagLabel, ppTag } };


            var fromDateLabel = new Label { Text = AppResources.From, Style = (Style)Application.Current.Resources["TextStyle"] };
            var toDateLabel = new Label { Text = AppResources.To, Style = (Style)Application.Current.Resources["TextStyle"] };
            var dpSelectedsDate = new DatePicker { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, Date = viewModel.SelectedsDate, Format = variables._default_date_format };
            dpSelectedsDate.SetBinding(Entry.TextProperty, "SelectedsDate");
            tempSelectedsDate = viewModel.SelectedsDate;
            dpSelectedsDate.DateSelected += (sd, er) =>
            {
                // Taking .Date drops any time part, so the stored start date is always midnight of
                // the chosen day.
                tempSelectedsDate = er.NewDate.Date;
            };
            var dpSelectedeDate = new DatePicker { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, Date = viewModel.SelectedeDate, Format = variables._default_date_format };
            dpSelectedeDate.SetBinding(Entry.TextProperty, "SelectedeDate");
            tempSelectedeDate = viewModel.SelectedeDate;
            dpSelectedeDate.DateSelected += (sd, er) =>
            {
                tempSelectedeDate = er.NewDate.Date;
            };
            // Both date sections start hidden when the date filter is off. The switch handler
            // below shows or hides them together.
            var slFromDate = new StackLayout() { Padding = 0, Orientation = StackOrientation.Vertical, Spacing = 0, Children = { fromDateLabel, dpSelectedsDate }, IsVisible = viewModel.IsDateFilter };
            var slToDate = new StackLayout() { Padding = 0, Orientation = StackOrientation.Vertical, Spacing = 0, Children = { toDateLabel, dpSelectedeDate }, IsVisible = viewModel.IsDateFilter };

            Xamarin.Forms.Switch swDateFilter = new Xamarin.Forms.Switch()
            {
                HorizontalOptions = LayoutOptions.Start,
                IsToggled = viewModel.IsDateFilter

            };
            swDateFilter.Toggled += (sd, er) =>
            {
                // The chained assignment stores er.Value in tempIsDateFilter and then uses the
                // same value for both IsVisible properties. Toggling off therefore hides both
                // pickers and turns the filter off in one step.
                slFromDate.IsVisible = slToDate.IsVisible = this.tempIsDateFilter = er.Value;
            };
            // IsToggled is set in the initializer, before the handler is attached, so this line
            // seeds the temp value for the starting state.
            tempIsDateFilter = viewModel.IsDateFilter;
            var swDateFilterLabel = new Label()
            {
                Text = AppResources.DateFilter,
                HorizontalOptions = LayoutOptions.Start,
                Style = (Style)Application.Current.Resources["TextStyle"]
            };
            var stack1 = new StackLayout() { Padding = 0, Orientation = StackOrientation.Horizontal, Spacing = 10, Children = { swDateFilter, swDateFilterLabel } };

            var scrollview = new ScrollView
            {
                Content = new StackLayout
                {
                    Children = {
                         stackSupplier,
                         stackTag,
                        stack1,
                        slFromDate, slToDate
                    },
                    Padding = 10
                }
            };

            MyButton btnSearch = new Controls.MyButton() { Style = (Style)Application.Current.Resources["OkButton"], Text = AppResources.Search, HorizontalOptions = LayoutOptions.EndAndExpand };
            btnSearch.Clicked += async (sd, er) =>
            {
                // isBusy ignores further clicks while FilterData or the save is running. The
                // finally block clears it whether the search succeeds or fails.
                if (isBusy)
                {
                    return;
                }
                isBusy = true;
                try
                {
                    // The view model is updated before FilterData, so the query runs on the values
                    // chosen in the dialog.
                    viewModel.SelectedSupplier = tempSelectedSupplier;
                    viewModel.SelectedTag = tempSelectedTag;
                    viewModel.SelectedsDate = tempSelectedsDate;
                    viewModel.SelectedeDate = tempSelectedeDate;
                    viewModel.IsDateFilter = tempIsDateFilter;

                    await viewModel.FilterData();

                    //Save Filter Fields
                    var tblFilter = await DataAccess.FilterField.GetAsync();
                    // An existing stored record is updated in place. A new FilterField is created
                    // only when none is found.
                    if (tblFilter != null)
                    {
                        tblFilter.sdate = viewModel.SelectedsDate;
                        tblFilter.edate = viewModel.SelectedeDate;
                        tblFilter.isdatefilter = viewModel.IsDateFilter;
                    }
                    else
                    {
                        tblFilter = new Models.FilterField { sdate = viewModel.SelectedsDate, edate = viewModel.SelectedeDate, isdatefilter = viewModel.IsDateFilter };
                    }
                    // Supplier and tag are written only when they are not null. With no selection,
                    // an existing record keeps whatever supplier or tag it held before.
                    if(viewModel.SelectedSupplier != null)
                    {
                        tblFilter.supplierid = viewModel.SelectedSupplier.supplierid;
                        tblFilter.supplier = viewModel.SelectedSupplier;
                    }
                    if (viewModel.SelectedTag != null)
                    {
                        tblFilter.purchase_tagid = viewModel.SelectedTag.tagid;
                        tblFilter.purchase_tag = viewModel.SelectedTag;
                    }


                    // Saves the record so the same filter can be read back from the local database
                    // later.
                    await Functions.SetFilterFieldsToLocalDb(tblFilter);

                    // The dialog closes only after filtering and saving succeed. If either throws,
                    // the catch block runs instead, and the popup stays open behind the error
                    // dialog.
                    this.Unfocus();
                    await PopupNavigation.Instance.PopAsync();
                }catch(Exception ex)
                {
                    await AlertDialog.ShowErrorDialog(ex.Message);
                }
                finally { isBusy = false; }               
            };

            var stack2 = new StackLayout() { Padding = 10, Orientation = StackOrientation.Horizontal, Children = { btnSearch } };


            // A 350-wide, rounded white frame centred on screen holds the title, the scrolling
            // fields and the Search row, with the two divider lines between them.
            var frameSaveSupplierPopUp = new Frame
            {
                Content = new StackLayout
                {
                    Children = {
                           title,line, scrollview,underline,stack2
                    }
                },
                BackgroundColor = Color.White,
                WidthRequest = 350,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Padding = 0,
                CornerRadius = 5
            };
            // With background taps disabled, the popup can be dismissed only through the close
            // icon or a successful Search.
            var page = new Rg.Plugins.Popup.Pages.PopupPage
            {
                Content = frameSaveSupplierPopUp,
                CloseWhenBackgroundIsClicked = false
            };
            page.Appearing += async (sd, er) =>
            {
                await Task.Delay(80);


            };
            page.Disappearing += (sd, er) =>
            {
              
            };

            // The popup is pushed without animation. The tap flag is cleared once the push
            // completes, not when the dialog closes.
            await PopupNavigation.Instance.PushAsync(page, false);
            this.IsTappedbtnSearch = false;
        }
    }
}
