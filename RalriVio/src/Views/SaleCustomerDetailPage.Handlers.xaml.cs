/*
 * Builds and drives the item-discount list, its filter popup, location capture and tab switching
 * for a sale customer's detail page. The item-discount header and row template are built in code,
 * with the barcode shown either in its own column or under the item name, depending on the page's
 * tablet and mobile visibility flags. The filter popup binds group, subgroup and brand pickers
 * two-way to the binding context and applies the filter when Search is pressed. Location capture
 * reads the device's last known position and stores it through Save, which writes to the server or
 * the local store under a shared semaphore. Tab taps set SelectedUIView, recolour the three tabs,
 * then call SetVisibleBodyUI to show the matching body.
 */
using RalriVio.Controls;
using RalriVio.DataAccess;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;


namespace RalriVio.Views
{
    public partial class SaleCustomerDetailPage : ContentPage
    {
        /// <summary>
        /// Adds a header frame to headerLayout and sets the row template on binableLayout. Header
        /// and rows use the same three columns (2*, the shared cold column, 1*), so header labels
        /// line up with row values. Each call adds another header frame.
        /// </summary>
        private void InitializeItemDiscountView()
        {
            Label lblItemNameHeader = new Label { Text = AppResources.ItemName + "/" + AppResources.Unit, Style = (Style)Xamarin.Forms.Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            IconView filterIcon = new IconView { Foreground = Color.White, Source = "filter.png", WidthRequest = 25, HeightRequest = 25, Margin = new Thickness(15, 0, 0, 0) };
            // Tapping the filter icon opens the filter popup, which guards itself against repeated
            // taps.
            filterIcon.GestureRecognizers.Add(
                new TapGestureRecognizer
                {
                    Command = new Command(async () =>
                    {
                        await OpenFilterPopup();
                    })
                });
            StackLayout slItemNameHeader = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { lblItemNameHeader, filterIcon } };

            Label lblItemCodeHeader = new Label { Text = AppResources.Barcode, Style = (Style)Xamarin.Forms.Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            // The source is the page itself, not its BindingContext, so the page's
            // IsVisibleTabletLabel property decides whether the barcode column header shows.
            lblItemCodeHeader.SetBinding(IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: this));
            Label lblDiscHeader = new Label { Text = AppResources.Discount + " %", Style = (Style)Xamarin.Forms.Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.End };

            Grid gridHeaders = new Grid { RowSpacing = 0, Padding = new Thickness(10, 10, 10, 5) };

            gridHeaders.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridHeaders.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            gridHeaders.ColumnDefinitions.Add(cold);
            gridHeaders.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            gridHeaders.Children.Add(slItemNameHeader, 0, 0);
            gridHeaders.Children.Add(lblItemCodeHeader, 1, 0);
            gridHeaders.Children.Add(lblDiscHeader, 2, 0);

            Frame headerFrame = new Frame { Style = (Style)Xamarin.Forms.Application.Current.Resources["HFrame"], Content = new StackLayout() { Children = { gridHeaders } } };
            headerLayout.Children.Add(headerFrame);

            // The factory runs once per displayed item and builds new labels and grids each time.
            // The field objects rowd and cold are the same instances in every row and in the
            // header, so a change to them affects all of these grids.
            DataTemplate dataTemplateView = new DataTemplate(() =>
            {
                Label lblItemName = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                lblItemName.SetBinding(Label.TextProperty, "itemname");

                // The barcode is bound twice. lblItemCode sits in its own column (1,0) and follows
                // IsVisibleTabletLabel. lblItemCode1 sits under the name (0,1) and follows
                // IsVisibleMobileLabel. Both flags are read from the page.
                Label lblItemCode = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                lblItemCode.SetBinding(Label.TextProperty, "item.item_code");
                lblItemCode.SetBinding(IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: this));

                Label lblItemCode1 = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                lblItemCode1.SetBinding(Label.TextProperty, "item.item_code");
                lblItemCode1.SetBinding(IsVisibleProperty, new Binding("IsVisibleMobileLabel", source: this));

                Label lblItemDisc = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.End };
                // The format string is read from the global options each time a row is built, so
                // rows created after an options change use the new format.
                lblItemDisc.SetBinding(Label.TextProperty, new Binding("discount", stringFormat: Globals.Options.options.DcPercentDecFormat));

                Grid grid = new Grid { RowSpacing = 0, Padding = new Thickness(10, 5, 10, 5) };

                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(rowd);
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(cold);
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                grid.Children.Add(lblItemName, 0, 0);
                grid.Children.Add(lblItemCode1, 0, 1);
                grid.Children.Add(lblItemCode, 1, 0);
                grid.Children.Add(lblItemDisc, 2, 0);

                BoxView line = new BoxView { Style = (Style)Application.Current.Resources["SeparatorLine"] };

                return new StackLayout() { Padding = 0, Spacing = 0, Children = { grid, line } };
            });

            BindableLayout.SetItemTemplate(binableLayout, dataTemplateView);
        }

        /// <summary>
        /// isTappedFilter ignores taps while the popup is being pushed. It is cleared once
        /// PushAsync returns, when the popup is on screen, not when the popup closes.
        /// </summary>
        async Task OpenFilterPopup()
        {
            if (isTappedFilter)
                return;

            isTappedFilter = true;

            BoxView lineTop = new BoxView { Style = (Style)Application.Current.Resources["Line"] };
            BoxView lineDown = new BoxView { Style = (Style)Application.Current.Resources["Line"] };

            Image closeImage = new Image { Style = (Style)Application.Current.Resources["ModalCloseImage"] };

            closeImage.GestureRecognizers.Add(
                new TapGestureRecognizer
                {
                    Command = new Command(
                    async () =>
                    {
                        // Pops the top popup, which is this filter popup while it is shown.
                        await PopupNavigation.Instance.PopAsync(true);
                    })
                });

            StackLayout slHeaderImage = new StackLayout { Padding = 10, Orientation = StackOrientation.Horizontal, Children = { new Label { Text = AppResources.ItemDiscountFilter, FontSize = 18, Style = (Style)Application.Current.Resources["BoldTextStyle"] }, closeImage } };

            Label lblItemGroup = new Label { Text = AppResources.ItemGroup, Style = (Style)Application.Current.Resources["TextStyle"] };
            // Sources come from page lists. The strings name members on the group and subgroup
            // items: the display texts, the group id a subgroup is filtered on, and the subgroup
            // id used for selection.
            PopupMultiPicker pmpItemGroupSubGroup = new PopupMultiPicker
            {
                ItemsSource = ItemGroupList,
                SubItemsSource = ItemSubGroupList,
                DisplayMember = "groupname",
                SubDisplayMember = "subgroupname",
                SubFilterMember = "groupid",
                SubSelectedMember = "subgroupid",
                TitleName = AppResources.SearchGroupAndSubGroup
            };

            // The source is the BindingContext at the moment the popup is built, in TwoWay mode.
            // Picks are written back to SelectedItemGroup and SelectedItemSubGroup, so a later
            // opening's new pickers start from the earlier choices.
            pmpItemGroupSubGroup.SetBinding(PopupMultiPicker.SelectedItemProperty, new Binding("SelectedItemGroup", source: BindingContext, mode: BindingMode.TwoWay));
            pmpItemGroupSubGroup.SetBinding(PopupMultiPicker.SelectedSubItemProperty, new Binding("SelectedItemSubGroup", source: BindingContext, mode: BindingMode.TwoWay));

            StackLayout slGroupSubGroup = new StackLayout { Orientation = StackOrientation.Vertical, Padding = 0, Spacing = 0, Children = { lblItemGroup, pmpItemGroupSubGroup } };

            Label lblBrand = new Label { Text = "Brand", Style = (Style)Application.Current.Resources["TextStyle"] };
            // DisplayMember "." displays each BrandList item as itself rather than one of its
            // properties.
            PopupPicker ppBrand = new PopupPicker
            {
                DisplayMember = ".",
                ItemsSource = BrandList,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                TitleName = "Brand"
            };

            ppBrand.SetBinding(PopupPicker.SelectedItemProperty, new Binding("SelectedBrand", source: BindingContext, mode: BindingMode.TwoWay));

            StackLayout slBrand = new StackLayout { Orientation = StackOrientation.Vertical, Padding = 0, Spacing = 0, Children = { lblBrand, ppBrand } };

            ScrollView scroll = new ScrollView
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        slGroupSubGroup,
                        slBrand
                    },
                    Padding = 10
                }
            };

            MyButton btnOk = new MyButton
            {
                Style = (Style)Application.Current.Resources["OkButton"],
                Text = AppResources.Search,
                HorizontalOptions = LayoutOptions.EndAndExpand,
            };

            // The filter is applied first. Unfocus then clears focus on the page, and only then is
            // the popup closed.
            btnOk.Clicked += async (sd, er) =>
            {
                FilterCustomerItemDiscount();
                Unfocus();
                await PopupNavigation.Instance.PopAsync(true);
            };

            StackLayout slOkButton = new StackLayout { Padding = 10, Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.EndAndExpand, Children = { btnOk } };

            Frame frame = new Frame
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        slHeaderImage,
                        lineTop,
                        scroll,
                        lineDown,
                        slOkButton
                    }
                },
                BackgroundColor = Color.White,
                WidthRequest = 350,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Padding = 0,
                CornerRadius = 5
            };

            // A tap outside the frame doesn't close the popup. The close image and the Search
            // button both pop it.
            PopupPage popUp = new PopupPage
            {
                Content = frame,
                CloseWhenBackgroundIsClicked = false
            };

            popUp.Appearing += async (sd, er) =>
            {
                await Task.Delay(80);
            };

            popUp.Disappearing += (sd, er) =>
            {
            };

            await PopupNavigation.Instance.PushAsync(popUp, true);

            isTappedFilter = false;
        }

        /// <summary>
        /// Returns at once on null, before the semaphore is touched. Otherwise it stamps the
        /// current user id and marks the record dirty before storing it. On a successful server
        /// update, dirty is cleared and the record is not written to the local store by this
        /// method.
        /// </summary>
        public async Task Save(SaleCustomerSync saleCustomer)
        {
            if (saleCustomer == null)
                return;

            saleCustomer.userid = Variables.CurrentUser.userid;

            if (!saleCustomer.dirty)
                saleCustomer.dirty = true;

            // The semaphore is the shared Variables.semaphore. Both the success path and the catch
            // release it, and the success path releases it before the toast is shown.
            await Variables.semaphore.WaitAsync();
            try
            {
                // The server check decides the storage target. When the server update returns zero
                // or less, dirty stays true and the record is written locally.
                if (await Functions.IsConnectedWithServer())
                {
                    if (await APIAccess.sale_customer.UpdateLatLng(saleCustomer) > 0)
                        saleCustomer.dirty = false;
                    else
                        await DataAccess.SaleCustomer.UpdateAsync(saleCustomer);
                }
                else
                    await DataAccess.SaleCustomer.UpdateAsync(saleCustomer);

                Variables.semaphore.Release();

                DependencyService.Get<IToast>().LongAlert(AppResources.SetCurrentLocationSuccess);
            }
            catch (Exception ex)
            {
                // Any failure from the connection check, the server call or the local update is
                // reported by its message in a toast.
                DependencyService.Get<IToast>().LongAlert(ex.Message.ToString());

                Variables.semaphore.Release();
            }
        }

        private async void OnClose(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync(true);
        }

        /// <summary>
        /// isTappedLocation ignores taps while a capture is running. The finally block clears it on
        /// every path, including the locked-customer return.
        /// </summary>
        private async void CurrentLocation_Clicked(object sender, EventArgs e)
        {
            if (isTappedLocation)
                return;

            isTappedLocation = true;

            try
            {
                // A locked customer keeps its stored coordinates. The method only shows a toast
                // and exits.
                if (SaleCustomer.@lock)
                {
                    DependencyService.Get<IToast>().LongAlert("Customer is locked.");
                    return;
                }

                // Returns the cached position without requesting a fresh fix. It gives null when
                // none is cached, which leads to the "not available" toast.
                var lastLoc = await Geolocation.GetLastKnownLocationAsync();

                if (lastLoc != null)
                {
                    // The doubles are cast to float, which keeps about seven significant digits.
                    // For example, 13.7563309 is stored as roughly 13.75633.
                    SaleCustomer.lat = (float)lastLoc.Latitude;
                    SaleCustomer.lng = (float)lastLoc.Longitude;

                    await Save(SaleCustomer);

                    // After both values are set, lat and lng have values, so the red pin shows and
                    // the black pin hides. The expressions also cover a record with a missing
                    // coordinate.
                    imgBlackLocation.IsVisible = !SaleCustomer.lat.HasValue || !SaleCustomer.lng.HasValue;
                    imgRedLocation.IsVisible = SaleCustomer.lat.HasValue && SaleCustomer.lng.HasValue;
                }
                else
                    DependencyService.Get<IToast>().LongAlert("Location is not available.");
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                DependencyService.Get<IToast>().LongAlert(fnsEx.Message);
            }
            catch (FeatureNotEnabledException fneEx)
            {
                DependencyService.Get<IToast>().LongAlert(fneEx.Message);
            }
            catch (PermissionException pEx)
            {
                DependencyService.Get<IToast>().LongAlert(pEx.Message);
            }
            catch (Exception ex)
            {
                DependencyService.Get<IToast>().LongAlert(ex.Message);
            }
            finally
            {
                isTappedLocation = false;
            }
        }

        /// <summary>
        /// isTappedMap blocks a second map launch while the first is in progress. The coordinates
        /// are passed as nullable values.
        /// </summary>
        private async void Map_Tapped(object sender, EventArgs e)
        {
            if (isTappedMap)
                return;

            isTappedMap = true;

            await Functions.NavigateToGoogleMap(SaleCustomer.lat, SaleCustomer.lng);

            isTappedMap = false;
        }

        /// <summary>
        /// The guard check sits inside the try, so an early return still runs the finally block,
        /// and so does the return when the server check fails (which shows its own alert).
        /// </summary>
        private async void CustomerDashboard_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (isTappedCustomerDashboard)
                    return;

                isTappedCustomerDashboard = true;

                if (!await Functions.IsConnectedWithServerAndShowAlert())
                    return;

                // An existing stored filter keeps its dates and only has its customer replaced.
                // With none stored, a new filter covers today for this customer.
                Models.FilterField currentFilter = await DataAccess.FilterField.GetAsync();
                if (currentFilter != null)
                {
                    currentFilter.customerid = SaleCustomer.customerid;
                }
                else
                {
                    currentFilter = new Models.FilterField
                    {
                        customerid = SaleCustomer.customerid,
                        sdate = DateTime.Today,
                        edate = DateTime.Today
                    };
                }

                // The filter is saved locally before navigation. The customer id is also passed in
                // the route query.
                await Functions.SetFilterFieldsToLocalDb(currentFilter);

                // The leading "//" makes this an absolute Shell route to the dashboard page.
                await Shell.Current.GoToAsync($"//SaleCustomerDashboardPage?CustomerId={SaleCustomer.customerid}");
            }
            catch (Exception ex)
            {
                // Errors from the local store, saving the filter or navigation show an error
                // dialog, and the flag is still cleared.
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                isTappedCustomerDashboard = false;
            }
        }

        /// <summary>
        /// Each tab handler sets SelectedUIView first, because SetVisibleBodyUI reads it. Each
        /// marks one tab selected and the other two unselected.
        /// </summary>
        private void CustomerInformation_Tapped(object sender, EventArgs e)
        {
            SelectedUIView = UIView.CusInfo;

            ChangeSelectedOptionUI(bvCusInfo, lblCusInfo);
            ChangeUnSelectedOptionUI(bvSaleOption, lblSaleOption);
            ChangeUnSelectedOptionUI(bvItemDiscount, lblItemDiscount);

            SetVisibleBodyUI();
        }

        private void SaleOption_Tapped(object sender, EventArgs e)
        {
            SelectedUIView = UIView.SaleOption;

            ChangeUnSelectedOptionUI(bvCusInfo, lblCusInfo);
            ChangeSelectedOptionUI(bvSaleOption, lblSaleOption);
            ChangeUnSelectedOptionUI(bvItemDiscount, lblItemDiscount);

            SetVisibleBodyUI();
        }

        private void ItemDiscount_Tapped(object sender, EventArgs e)
        {
            SelectedUIView = UIView.ItemDiscount;

            ChangeUnSelectedOptionUI(bvCusInfo, lblCusInfo);
            ChangeUnSelectedOptionUI(bvSaleOption, lblSaleOption);
            ChangeSelectedOptionUI(bvItemDiscount, lblItemDiscount);

            SetVisibleBodyUI();
        }

        /// <summary>
        /// A selected tab has a white bar and white text.
        /// </summary>
        void ChangeSelectedOptionUI(BoxView boxView, Label label)
        {
            boxView.BackgroundColor = Color.White;
            label.TextColor = Color.White;
        }

        /// <summary>
        /// An unselected tab's bar takes the app's "Primary" colour resource, and its text turns
        /// black.
        /// </summary>
        void ChangeUnSelectedOptionUI(BoxView boxView, Label label)
        {
            boxView.BackgroundColor = (Color)Application.Current.Resources["Primary"];
            label.TextColor = Color.Black;
        }

        /// <summary>
        /// On the item-discount tab, IsShowList picks between the list and the no-data layout. The
        /// other tabs hide both. Exactly one of the four bodies is visible for any of the three
        /// views.
        /// </summary>
        void SetVisibleBodyUI()
        {
            slCusInfo.IsVisible = SelectedUIView == UIView.CusInfo;
            slSaleOption.IsVisible = SelectedUIView == UIView.SaleOption;
            itemdislayout.IsVisible = SelectedUIView == UIView.ItemDiscount && IsShowList;
            slNoData.IsVisible = SelectedUIView == UIView.ItemDiscount && !IsShowList;
        }
    }
}
