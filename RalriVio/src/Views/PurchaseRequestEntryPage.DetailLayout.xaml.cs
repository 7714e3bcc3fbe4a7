/*
 * Builds the purchase request entry page's detail area in code and controls its toolbar state and
 * deletion. UpdateLockUnlockDelete turns the request's lock flag and the user's
 * PurchaseRequisition permissions into the page's show flags and enables or disables the main
 * layout. Delete removes a server-backed request through the API before removing the local row,
 * then flags the list for refresh and navigates back to it. InitializeAddItemLayout,
 * InitializeDetailHeader and InitializeDetailBody build the add-item tap target, the column header
 * and the per-item row template. Header and row grids reuse several shared column definition
 * fields, and tablet or mobile labels are switched through the IsVisibleTabletLabel and
 * IsVisibleMobileLabel bindings.
 */
using RalriVio.Controls;
using RalriVio.DataAccess;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Model;

namespace RalriVio.Views
{
    public partial class PurchaseRequestEntryPage : ContentPage
    {
        private void UpdateLockUnlockDelete()
        {
            // A locked request gets the lock icon in front of the title text. An unlocked one gets
            // no icon, only the separating space before the title.
            Title = (PurchaseRequest.@lock ? Variables.LockIcon : "") + " " + AppResources.PurchaseRequisitionDetail;
            // Delete is offered only for an unlocked request whose user holds the Delete
            // permission.
            IsShowDelete = PurchaseRequest != null && !PurchaseRequest.@lock && Functions.IsAccessPermission("PurchaseRequisition", PermissionStatus.Delete);
            IsShowLock = PurchaseRequest != null && !PurchaseRequest.@lock;
            // Depends on IsShowLock having been set on the line above, so Unlock appears only for
            // a locked request and only with the Unlock permission. Lock and Unlock therefore
            // never show together.
            IsShowUnLock = PurchaseRequest != null && !IsShowLock && Functions.IsAccessPermission("PurchaseRequisition", PermissionStatus.Unlock);
            // The request date is passed to the Edit check, so edit rights can vary with the date
            // of the request and not only with the user.
            IsShowSave = PurchaseRequest != null && !PurchaseRequest.@lock && Functions.IsAccessPermission("PurchaseRequisition", PermissionStatus.Edit, PurchaseRequest.prdate);
            IsShowPrint = PurchaseRequest != null;
            // Disabling the whole main layout makes every input read-only whenever Save would be
            // hidden for lock or permission reasons. The only difference is that this line has no
            // null guard.
            MainLayout.IsEnabled = !PurchaseRequest.@lock && Functions.IsAccessPermission("PurchaseRequisition", PermissionStatus.Edit, PurchaseRequest.prdate);
        }

        public async Task Delete()
        {
            try
            {
                // Nothing happens unless the user confirms the prompt.
                if (await AlertDialog.ShowConfirmationDialog(AppResources.DeleteData + "?"))
                {
                    // A request that exists on the server must be deleted there first. Deleting
                    // only the local copy would leave the server row in place.
                    if (PurchaseRequest.is_serverdata)
                    {
                        // Without a server connection the method returns after the alert, and
                        // nothing is deleted.
                        if (!await Functions.IsConnectedWithServerAndShowAlert())
                            return;
                        // The local row is removed only when the API reports a positive count. On
                        // zero the page stays open and both copies remain.
                        if (await APIAccess.purchase_request.Delete(PurchaseRequest) > 0)
                        {
                            await DataAccess.PurchaseRequest.DeleteAsync(PurchaseRequest.prid);
                            // Set before navigating so the list page reloads and no longer shows
                            // the deleted request.
                            Globals.ShouldRefresh.IsShouldRefreshPurchaseRequest = true;
                            // The route is absolute, so it returns straight to the list page.
                            await Shell.Current.GoToAsync("//PurchaseRequestListPage");
                        }
                    }
                    else
                    {
                        // A request that was never sent to the server is only stored locally, so
                        // removing the local row is enough.
                        await DataAccess.PurchaseRequest.DeleteAsync(PurchaseRequest.prid);
                        Globals.ShouldRefresh.IsShouldRefreshPurchaseRequest = true;
                        await Shell.Current.GoToAsync("//PurchaseRequestListPage");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the dialogs, the API, the local store or navigation ends here
                // as an error dialog, and the page stays where it is.
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Each call creates a new tap target and adds it to slRight. Calling it twice would add a
        /// second copy.
        /// </summary>
        public void InitializeAddItemLayout()
        {
            var addImage = new Image
            {
                Source = "plus.png",
                WidthRequest = 33,
                HeightRequest = 33
            };
            // The tint effect paints the plus image black.
            addImage.Effects.Add(new Controls.TintImageEffect { TintColor = Color.Black });

            var addLabel = new Label
            {
                Text = AppResources.Item,
                Padding = new Thickness(5, 5, 0, 0),
                Style = (Style)Application.Current.Resources["fLabel"]
            };

            // Kept in the addItemLayout field so other page code can reach the same layout after
            // it is built.
            addItemLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Padding = new Thickness(0, 15, 0, 0),
                Children = { addImage, addLabel }
            };

            var addTapGestureRecognizer = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };

            // A single tap anywhere on the image or the label runs Plus_Tapped.
            addTapGestureRecognizer.Tapped += Plus_Tapped;

            addItemLayout.GestureRecognizers.Add(addTapGestureRecognizer);
            // the free third row of the right column
            Grid.SetRow(addItemLayout, 2);
            slRight.Children.Add(addItemLayout);
        }

        /// <summary>
        /// Builds one header row whose columns line up with the item rows. It reuses the same
        /// column definition fields that the row template uses.
        /// </summary>
        private void InitializeDetailHeader()
        {
            var itemUnitLabel = new Label
            {
                Text = AppResources.ItemNameUnit,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };

            // The tablet and mobile label pairs bind to opposite flags, so only one of each pair
            // shows at a time.
            itemUnitLabel.SetBinding(IsVisibleProperty, "IsVisibleTabletLabel");

            var itemLabel = new Label
            {
                Text = AppResources.Item,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };

            itemLabel.SetBinding(IsVisibleProperty, "IsVisibleMobileLabel");

            var barcodeLabel = new Label
            {
                Text = AppResources.Barcode,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };

            barcodeLabel.SetBinding(IsVisibleProperty, "IsVisibleTabletLabel");

            var groupLabel = new Label
            {
                Text = AppResources.Group + "/" + AppResources.SubGroup,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };

            groupLabel.SetBinding(IsVisibleProperty, "IsVisibleTabletLabel");

            var remarkLabel = new Label
            {
                Text = AppResources.Remark,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };

            remarkLabel.SetBinding(IsVisibleProperty, "IsVisibleTabletLabel");

            var expecteddate = new Label
            {
                Text = "Expected Date",
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };

            expecteddate.SetBinding(IsVisibleProperty, "IsVisibleTabletLabel");

            // On mobile a single combined header stands in for the separate expected date and
            // remark headers shown on tablets.
            var exRemarkLabel = new Label
            {
                Text = "Expected Date" + "/" + AppResources.Remark,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };

            exRemarkLabel.SetBinding(IsVisibleProperty, "IsVisibleMobileLabel");

            // Quantity is right-aligned to match the right-aligned quantity values in the rows.
            var qtyLabel = new Label
            {
                Text = AppResources.Qty,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.End
            };

            // The eight column definitions match the eight header labels, one label per column,
            // all on row 0.
            var payrateGrid = new Grid()
            {
                BackgroundColor = Color.Transparent,
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(10, 10, 10, 5),
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Auto}
                },
                ColumnDefinitions =
                {
                    itemunit_cold,
                    multi_cold,
                    barcode_cold,
                    group_cold,
                    remark_cold,
                    cold,
                    expdate_remark_cold,
                    new ColumnDefinition {Width = new GridLength(70)}
                },
            };


            // The column index passed here picks the matching shared column definition. For
            // example, barcodeLabel at index 2 gets barcode_cold's width.
            payrateGrid.Children.Add(itemUnitLabel, 0, 0);
            payrateGrid.Children.Add(itemLabel, 1, 0);
            payrateGrid.Children.Add(barcodeLabel, 2, 0);
            payrateGrid.Children.Add(groupLabel, 3, 0);
            payrateGrid.Children.Add(remarkLabel, 4, 0);
            payrateGrid.Children.Add(expecteddate, 5, 0);
            payrateGrid.Children.Add(exRemarkLabel, 6, 0);
            payrateGrid.Children.Add(qtyLabel, 7, 0);

            // The header grid is wrapped in a frame styled with HFrame and placed in headerLayout.
            headerLayout.Children.Add(new Frame { Style = (Style)Application.Current.Resources["HFrame"], Content = new StackLayout { Children = { payrateGrid } } });
        }

        private void InitializeDetailBody()
        {
            // The factory runs once for each item, so every row gets its own controls, bindings
            // and swipe view.
            var itemTemplate = new DataTemplate(() =>
            {
                var itemunitLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.CharacterWrap,
                    LineHeight = 0.6
                };

                // The item name wraps at any character, so long names stay inside the first
                // column.
                itemunitLabel.SetBinding(Label.TextProperty, "itemname");

                var itemLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start
                };

                // item_code is bound twice. On tablets it sits in its own column 1; on mobile the
                // copy at column 0, row 1 sits under the name.
                itemLabel.SetBinding(Label.TextProperty, "item_code");
                // The explicit page source is needed because a row's binding context is the item,
                // and the visibility flags live on the page.
                itemLabel.SetBinding(IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: this));

                var itemcodeLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start
                };

                itemcodeLabel.SetBinding(Label.TextProperty, "item_code");
                itemcodeLabel.SetBinding(IsVisibleProperty, new Binding("IsVisibleMobileLabel", source: this));


                var groupLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.CharacterWrap,
                    LineHeight = 0.6
                };

                // The dotted path reads through the item's nested item and group objects to reach
                // the group name.
                groupLabel.SetBinding(Label.TextProperty, "item.item_group.group_name");
                groupLabel.SetBinding(IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: this));

                var subGroupLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.CharacterWrap,
                    LineHeight = 0.6
                };

                // The subgroup name goes in row 1, under the group name, in the same column.
                subGroupLabel.SetBinding(Label.TextProperty, "item.item_subgroup.subgroupname");
                subGroupLabel.SetBinding(IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: this));

                var expecteddate = new Label
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start
                };

                // Formats the expected date with the app-wide Variables.DateFormat string.
                expecteddate.SetBinding(Label.TextProperty, "expecteddate", BindingMode.Default, null, Variables.DateFormat);

                var remarkLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start
                };

                remarkLabel.SetBinding(Label.TextProperty, "remark");
                remarkLabel.SetBinding(IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: this));

                var exRemarkLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start
                };

                exRemarkLabel.SetBinding(Label.TextProperty, "remark");
                exRemarkLabel.SetBinding(IsVisibleProperty, new Binding("IsVisibleMobileLabel", source: this));

                var qtyLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.End
                };

                // The quantity uses the decimal format from the global options, so the precision
                // follows that setting.
                qtyLabel.SetBinding(Label.TextProperty, "qty", BindingMode.Default, null, Globals.Options.options.QtDecFormat);

                // The row grid has two auto-height rows. The second row holds the code under the
                // name, the subgroup under the group, and the mobile remark under the date.
                var grid = new Grid
                {
                    BackgroundColor = Color.White,
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    Padding = new Thickness(10, 5, 10, 5),
                    RowDefinitions =
                    {
                        new RowDefinition {Height = GridLength.Auto},
                        new RowDefinition {Height = GridLength.Auto}
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition {Width = new GridLength(1.5, GridUnitType.Star)},
                        barcode_cold,
                        group_cold,
                        remark_cold,
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                        new ColumnDefinition {Width = new GridLength(70)}
                    }
                };

                grid.Children.Add(itemunitLabel, 0, 0);
                grid.Children.Add(itemcodeLabel, 0, 1);
                grid.Children.Add(itemLabel, 1, 0);
                grid.Children.Add(groupLabel, 2, 0);
                grid.Children.Add(subGroupLabel, 2, 1);
                grid.Children.Add(remarkLabel, 3, 0);
                // Expected date has no visibility binding, so it shows in column 4 on both
                // layouts.
                grid.Children.Add(expecteddate, 4, 0);
                // On mobile the remark appears here, under the date, instead of in column 3. For
                // example, a phone row shows the name over the code on the left and the date over
                // the remark on the right.
                grid.Children.Add(exRemarkLabel, 4, 1);
                grid.Children.Add(qtyLabel, 5, 0);

                // The red panel with the delete image is what the swipe reveals. Its width of 60
                // sets how far the row slides open.
                var lo = new StackLayout
                {
                    Children =
                    {
                       new Image
                        {
                            Source = ImageSource.FromFile("delete.png"),
                            WidthRequest = 50,
                            HeightRequest = 50,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.CenterAndExpand
                        }
                    },
                    BackgroundColor = Color.Red,
                    WidthRequest = 60,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                };

                // Pressing the swipe item calls OnDelButtonCommand with the command parameter.
                var si = new SwipeItemView
                {
                    Content = new StackLayout { Padding = 0, VerticalOptions = LayoutOptions.FillAndExpand, Children = { lo } },
                    Command = new Command((param) => OnDelButtonCommand(param))
                };
                // Binding the parameter to "." passes the whole item, not one of its properties.
                si.SetBinding(SwipeItemView.CommandParameterProperty, ".");

                var swipeItems = new SwipeItems(new System.Collections.Generic.List<SwipeItemView> { si });

                var swipeView = new SwipeView
                {
                    RightItems = swipeItems,

                    Content = grid
                };

                // Tapping the row passes the same item to SwipeItemView_Tapped.
                var tapGestureRecognizer = new TapGestureRecognizer
                {
                    Command = new Command(async (param) => await SwipeItemView_Tapped(param))
                };
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

                swipeView.GestureRecognizers.Add(tapGestureRecognizer);

                // Every created row adds its own handler. Raising CloseSwipeView therefore closes
                // the swipe view of each row built so far.
                CloseSwipeView += () => swipeView.Close();

                // The separator line sits below each swipe view, outside it, so it stays in place
                // when the row slides open.
                return new StackLayout
                {
                    Padding = 0,
                    Spacing = 0,
                    Children =
                    {
                        new StackLayout{Children ={swipeView}},
                        new BoxView {Style = (Style) Application.Current.Resources["SeparatorLine"]}
                    }
                };
            });

            // Rows are created from this template whenever binableLayout's bound items are
            // populated.
            BindableLayout.SetItemTemplate(binableLayout, itemTemplate);
        }
    }
}
