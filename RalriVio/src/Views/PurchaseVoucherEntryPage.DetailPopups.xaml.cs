/*
 * Builds two popups for the purchase voucher entry page: a details popup for the voucher's tags,
 * warehouse, due date, note and remaining-stock flag, and an options popup that fills the note
 * from preset option values. The details controls bind to properties of this page, because the
 * popup's binding context is the page. Those properties are seeded from PurchaseVoucher before the
 * popup is pushed, and are copied back to the voucher only when Confirm is tapped. The options
 * popup opens on top of the details popup from its Options chip. Picking a value there writes the
 * note straight into both Note and the voucher.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.ViewModels;
using Model;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class PurchaseVoucherEntryPage : ContentPage
    {
        private async Task OpenDetailPopup()
        {
            // The file name is the voucher id with a .png extension; for example, voucher 42 gives
            // 42.png. The folder to look in is picked from that extension.
            string url = PurchaseVoucher.voucherid.ToString() + ".png";
            Functions.GetFileFromLocal(Functions.GetFolderNameByFileExtension(url), url);

            var viewPermissionId = PurchaseManager.GetPermissionIdByType(PurchaseVoucher.invtype);
            // A locked voucher short-circuits to false without any permission check. Otherwise the
            // permission for this invoice type is checked as "new" for a new voucher and as "edit"
            // for an existing one. IsCanChange later disables both the warehouse picker and the
            // whole scrolled content.
            bool IsCanChange = PurchaseVoucher.@lock ? false : Functions.IsAccessPermission(viewPermissionId, (viewModel.IsNewVoucher ? PermissionStatus.@new : PermissionStatus.edit));

            // This flag decides which due-date control is visible. When it is set, the editable
            // DatePicker shows. Otherwise the DateTimeView shows. Both are bound to DueDate, so
            // exactly one of them is visible.
            bool allowToChangeDate =  Functions.IsAccessPermission("allowToChangeDate");

            BoxView lineDetailTop = new BoxView();
            lineDetailTop.Style = (Style)Application.Current.Resources["Line"];

            BoxView lineDetailBottom = new BoxView();
            lineDetailBottom.Style = (Style)Application.Current.Resources["Line"];


            var imgClosePopup = new Image();
            imgClosePopup.Style = (Style)Application.Current.Resources["ModalCloseImage"];
            var tabClosePopup = new TapGestureRecognizer();
            // Closing here pops the popup without copying anything to the voucher. The page
            // properties keep the unconfirmed values until the next open seeds them again.
            tabClosePopup.Tapped += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
            };
            imgClosePopup.GestureRecognizers.Add(tabClosePopup);

            StackLayout detailTitleLayout = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children =
                        {
                            new Label
                            {
                                Text = AppResources.Details,
                                Style = (Style)Application.Current.Resources["BoldTextStyle"],
                                FontSize = 18
                            },
                            imgClosePopup
                        }
            };

            // Tags are not bound like the other fields. On Confirm they are read back from
            // viewModel.DataTagList, and their UI is refreshed in the popup's Appearing handler.
            var tagLayout = InitializeTagLayout(true);

            Label lblWarehouse = new Label { Text = AppResources.Warehouse, Style = (Style)Application.Current.Resources["TextStyle"] };
            var pickerWarehouse = new PopupPicker
            {
                ItemsSource = viewModel.DataWarehouseList,
                DisplayMember = nameof(RalriVio.Models.Warehouse.name),
                TitleName = AppResources.ChooseWarehouse,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                IsEnable = IsCanChange
            };
            // The binding path names a property of this page, which becomes the binding context
            // when the popup page is created below. Assigning Warehouse next seeds the picker with
            // the voucher's current warehouse.
            pickerWarehouse.SetBinding(PopupPicker.SelectedItemProperty, nameof(Warehouse));

            Warehouse = PurchaseVoucher.warehouse;
            StackLayout warehouseLayout = new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    lblWarehouse,
                    pickerWarehouse
                }
            };


            Label lblStockRemaining = new Label { Text = AppResources.StockRemaining, Style = (Style)Application.Current.Resources["TextStyle"]};
            var stockRemaining = new Switch
            {
                HorizontalOptions = LayoutOptions.End,
                ThumbColor = (Color)Application.Current.Resources["ButtonColor"],
                Margin = new Thickness(15,0,0,0)
            };
            stockRemaining.SetBinding(Switch.IsToggledProperty, nameof(IsStockRemaining));

            // The switch is seeded from the voucher even when the row is hidden, and its value is
            // written back on Confirm either way.
            IsStockRemaining = PurchaseVoucher.is_remainingstock;
            StackLayout stockRemainingLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    lblStockRemaining,
                    stockRemaining
                },
                Padding = 0,
                Spacing = 0,
                IsVisible = PurchaseVoucher.invtype == "p"
            };

            // The box starts checked exactly when the voucher has a due date. Tapping the label
            // toggles it, which raises the same CheckedChanged handler as tapping the box.
            CheckBox cbDueDate = new CheckBox() { IsChecked = PurchaseVoucher.duedate.HasValue };
            Label lblDate = new Label { Text = AppResources.DueDate, Style = (Style)Application.Current.Resources["TextStyle"], VerticalTextAlignment = TextAlignment.Center };
            var tabDate = new TapGestureRecognizer();
            tabDate.Tapped += (sd, er) => { cbDueDate.IsChecked = !cbDueDate.IsChecked; };
            lblDate.GestureRecognizers.Add(tabDate);
            StackLayout checkboxLayout = new StackLayout
            {
                Spacing = 5,
                Orientation = StackOrientation.Horizontal,
                Children = { cbDueDate, lblDate }
            };
            
            DatePicker dpDuedate = new DatePicker { HorizontalOptions = LayoutOptions.FillAndExpand, IsVisible = allowToChangeDate };
            dpDuedate.Format = variables._default_date_format;
            dpDuedate.SetBinding(DatePicker.DateProperty, nameof(DueDate));
            // With no due date, the picker starts disabled and gray, which matches the unchecked
            // box.
            if(!PurchaseVoucher.duedate.HasValue)
            {
                dpDuedate.TextColor = Color.Gray;
                dpDuedate.IsEnabled = false;
            }
            DateTimeView dpDuedate_readonly = new DateTimeView { HorizontalOptions = LayoutOptions.FillAndExpand, IsJustLabel = false, IsVisible = !allowToChangeDate
            };
            dpDuedate_readonly.SetBinding(DateTimeView.DateProperty, nameof(DueDate));
            DueDate = PurchaseVoucher.duedate;

            // Checking the box enables the picker. If no due date exists yet, it sets both DueDate
            // and the read-only view to the current time, so an undated voucher gets today.
            // Unchecking sets both to null, so Confirm clears the voucher's due date.
            cbDueDate.CheckedChanged += (sd, er) =>
            {
                if (er.Value)
                {
                    dpDuedate.IsEnabled = true;
                    dpDuedate.TextColor = Color.Black;
                    if (!DueDate.HasValue)
                        dpDuedate_readonly.Date = DueDate = DateTime.Now;
                }
                else
                {
                    dpDuedate.IsEnabled = false;
                    dpDuedate.TextColor = Color.Gray;
                    dpDuedate_readonly.Date = DueDate = null;
                }
            };

            StackLayout dueDateLayout = new StackLayout()
            {
                Padding = 0,
                Spacing = 0,
                Children = { checkboxLayout, dpDuedate, dpDuedate_readonly }
            };

            Label lblOption = new Label { Text = AppResources.Options, Style = (Style)Application.Current.Resources["TextStyle"], TextColor = Color.White };
            IconView imgOption = new IconView
            {
                Source = "edit_options.png",
                Foreground = Color.White,
                WidthRequest = 20,
                HeightRequest = 20
            };
            Frame frameOption = new Frame
            {
                Padding = new Thickness(10, 5, 10, 5),
                CornerRadius = 30,
                BackgroundColor = (Color)Application.Current.Resources["Primary"],
                IsVisible = viewModel.DataOptionValueList.Count > 0,
                Content = new StackLayout { Children = { imgOption }, Orientation = StackOrientation.Horizontal }

            };
            var tabOption = new TapGestureRecognizer();
            tabOption.Tapped += async (sd, er) =>
            {
                await OpenOptionPopup();
            };
            frameOption.GestureRecognizers.Add(tabOption);
            Label lblNote = new Label { Text = AppResources.Note, Style = (Style)Application.Current.Resources["TextStyle"], VerticalTextAlignment = TextAlignment.Center };
            ValidationEditor eNote = new ValidationEditor { HeightRequest = 100, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center };
            // The binding is two-way so typed text reaches Note, which Confirm copies to the
            // voucher.
            eNote.SetBinding(ValidationEditor.TextProperty, new Binding(nameof(Note), BindingMode.TwoWay));
            // The rule reads the bound Note property rather than its argument. A null note or up
            // to 100 characters passes, while 101 characters fails.
            eNote.Rules.Add(new ValidationRule { Rule = (t) => (Note?.Length ?? 0) <= 100, ErrMsg = AppResources.WarningMax_100 });
            Note = PurchaseVoucher.note;
            StackLayout noteLayout = new StackLayout
            {
                Padding = 0,
                Spacing = 5,
                Children =
                {
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            lblNote,
                            frameOption
                        }
                    },
                    eNote
                }
            };

            

            // The inner stack's IsEnabled is set from IsCanChange, so one setting disables every
            // section at once when the user may not change the voucher.
            ScrollView scrllPopup = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = new Thickness(10, 5, 10, 10),
                    Spacing = 10,
                    Children =
                    {
                        tagLayout,
                        warehouseLayout,
                        dueDateLayout,
                        noteLayout,
                        stockRemainingLayout
                    },
                    IsEnabled = IsCanChange
                },
                Margin = new Thickness(0, 5, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            Controls.MyButton btnConfirm = new MyButton
            {
                Style = (Style)Application.Current.Resources["ContinueButton"],
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            btnConfirm.Clicked += async (sd, er) =>
            {
                // A failed note check leaves the popup open and the voucher untouched.
                if (!eNote.Validate())
                    return;

                var tags = viewModel.DataTagList.Select(t => t.tagid).ToArray();
                // IsVoucherDataChange is only ever set to true here and never cleared, so a change
                // flagged by an earlier confirm stays flagged.
                if (tags != PurchaseVoucher.tags || PurchaseVoucher.warehouse != Warehouse || PurchaseVoucher.is_remainingstock != IsStockRemaining
                    || PurchaseVoucher.duedate != DueDate || PurchaseVoucher.note != Note)
                    IsVoucherDataChange = true;

                // With no warehouse chosen, the voucher keeps its existing warehouse and id. All
                // other fields are overwritten unconditionally.
                if (Warehouse != null)
                {
                    PurchaseVoucher.warehouse = Warehouse;
                    PurchaseVoucher.warehouseid = Warehouse.warehouseid;
                }
                PurchaseVoucher.tags = tags;
                PurchaseVoucher.is_remainingstock = IsStockRemaining;
                PurchaseVoucher.duedate = DueDate;
                PurchaseVoucher.note = Note;
                // The updated voucher is handed to vd, then the page is restyled for its invoice
                // type. The popup closes last.
                vd.PurchaseVoucher = PurchaseVoucher;

                ChangeColorAndVoucherType(PurchaseVoucher.invtype);

                await PopupNavigation.Instance.PopAsync(true);
            };

            StackLayout btnLayout = new StackLayout
            {
                Padding = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    btnConfirm
                }
            };


            Frame popupLayout = new Frame
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        detailTitleLayout,
                        lineDetailTop,
                        scrllPopup,
                        lineDetailBottom,
                        btnLayout
                    }
                },
                BackgroundColor = Color.White,
                Padding = 0,
                CornerRadius = 5,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Every SetBinding path above resolves against this page. Tapping the background does
            // not dismiss the popup, so the close icon and Confirm are its exits.
            var popupPage = new PopupPage
            {
                Content = popupLayout,
                Padding = new Thickness(20),
                BindingContext = this,
                CloseWhenBackgroundIsClicked = false
            };
            // Tags are redrawn each time the popup appears.
            popupPage.Appearing += (sd, er) =>
            {
                UpdateTagUI();
            };
            // The popup is pushed without animation but popped with animation.
            await PopupNavigation.Instance.PushAsync(popupPage, false);
        }

        async Task OpenOptionPopup()
        {
            // This guard ignores repeated taps while an options popup is open or still being
            // pushed. The flag is reset in the Disappearing handler below.
            if (IsTappedOptionPopup)
                return;
            IsTappedOptionPopup = true;
           
            BoxView lineDetailTop = new BoxView();
            lineDetailTop.Style = (Style)Application.Current.Resources["Line"];

            BoxView lineDetailBottom = new BoxView();
            lineDetailBottom.Style = (Style)Application.Current.Resources["Line"];


            var imgClosePopup = new Image();
            imgClosePopup.Style = (Style)Application.Current.Resources["ModalCloseImage"];
            var tabClosePopup = new TapGestureRecognizer();
            tabClosePopup.Tapped += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
            };
            imgClosePopup.GestureRecognizers.Add(tabClosePopup);

            StackLayout detailTitleLayout = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children =
                        {
                            new Label
                            {
                                Text = AppResources.Options,
                                Style = (Style)Application.Current.Resources["BoldTextStyle"],
                                FontSize = 18
                            },
                            imgClosePopup
                        }
            };

            var listOption = new ListView
            {
                ItemsSource = viewModel.DataOptionValueList,
                RowHeight = 45,
                HeightRequest = 46 * viewModel.DataOptionValueList?.Count ?? 0,
                ItemTemplate = new DataTemplate(() =>
                {
                    var lastamt = new Label();
                    lastamt.Style = (Style)Application.Current.Resources["TextStyle"];
                    lastamt.SetBinding(Label.TextProperty, nameof(OptionValue.ovalue));

                    var gridList = new StackLayout
                    {
                        Padding = 10,
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            lastamt
                        }
                    };

                    return new ViewCell { View = gridList };
                })
            };
            listOption.ItemSelected += async (sd, er) => {

                // SelectedItem can be null, for example when the selection is cleared, and such
                // events are ignored.
                var item = er.SelectedItem as OptionValue;

                if (item == null)
                    return;

                // The voucher's note is set here immediately, without waiting for Confirm in the
                // details popup. The details editor picks up the new text through its Note
                // binding.
                Note = PurchaseVoucher.note = item.ovalue;

                // Only the options popup is popped, which returns the user to the details popup
                // beneath it.
                await PopupNavigation.Instance.PopAsync(true);
            };



            StackLayout listLayout = new StackLayout
            {
                Padding = 10,
                Children =
                {
                    listOption
                }
            };

            Frame popupLayout = new Frame
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        detailTitleLayout,
                        lineDetailTop,
                        listLayout,
                        lineDetailBottom,
                    }
                },
                BackgroundColor = Color.White,
                Padding = 0,
                Margin = 10,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 300
            };

            var popupPage = new PopupPage
            {
                Content = popupLayout
            };
            // The flag is reset however the popup closes, whether through the close icon or a
            // selection, so the Options chip works again afterwards.
            popupPage.Disappearing += (sd, er) => IsTappedOptionPopup = false;
            await PopupNavigation.Instance.PushAsync(popupPage, false);
        }
    }
}
