/*
 * Builds the detail section of the sale voucher entry page in code and appends it to slDetail
 * inside a ScrollView. Voucher fields (sale person, note, order information, due date) bind
 * through slDetail's BindingContext to its VoucherObj, so they follow whatever object that context
 * holds. Section visibility and the signature images bind to properties on the page itself or on
 * viewModel. Picking a sale person or editing the note sets the page's IsVoucherDataChange flag,
 * and the note path also keeps TempNote as the last note seen. viewModel and slDetail are read
 * while the controls are built, so both must exist before this method runs.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class SaleVoucherEntryPage : ContentPage
    {
        /// <summary>
        /// Returns nothing; its results are side effects on slDetail and handlers that later update
        /// VoucherObj, IsVoucherDataChange and TempNote. Each call appends another ScrollView to
        /// slDetail, so calling it twice shows the detail section twice.
        /// </summary>
        void InitializeDetailLayout()
        {
            //sale person
            var lblSalePerson = new Label { Text = AppResources.SalePerson, FontSize = 16, Style = (Style)Application.Current.Resources["TextStyle"], };
            // The picker is editable only when Variables.CurrentUser is null or has no
            // default_salepersonid. A user whose default sale person is set, for example to 3,
            // gets a disabled picker. The short-circuit || keeps default_salepersonid from being
            // read when CurrentUser is null.
            var ppSalePerson = new RalriVio.Controls.PopupPicker
            {
                ItemsSource = viewModel.DataSalePersonList,
                DisplayMember = "saleperson_ref_id",
                ExtraDisplayMember = "name",
                TitleName = AppResources.SalePerson,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                IsEnable = Variables.CurrentUser == null || !Variables.CurrentUser.default_salepersonid.HasValue,
            };
            // The path starts at slDetail's BindingContext rather than at the picker's own, so the
            // selected item is resolved against that context's VoucherObj.
            ppSalePerson.SetBinding(RalriVio.Controls.PopupPicker.SelectedItemProperty, new Binding("BindingContext.VoucherObj.sale_person", source: slDetail));
            // This handler only refreshes the shown text. Unlike the SelectionChanged handler
            // below, it leaves IsVoucherDataChange as it is.
            ppSalePerson.SelectedItemChanged += (sd, er) =>
                {
                    // The direct cast throws if SelectedItem holds anything other than a
                    // SalePerson. A null item passes the cast and leaves the text unchanged.
                    var sp = ((SalePerson)(ppSalePerson).SelectedItem);
                    if (sp != null)
                    {
                        ppSalePerson.Text = GenerateSaPerData(sp);
                    }
                };

            // The change flag is set before any check, so it is set even when the selected item is
            // null.
            ppSalePerson.SelectionChanged += (sd, er) =>
                {
                    this.IsVoucherDataChange = true;
                    var acc = ((SalePerson)(ppSalePerson).SelectedItem);
                    if (acc != null)
                    {
                        ppSalePerson.Text = GenerateSaPerData(acc);
                    }
                    // This reads sale_person from VoucherObj, not from the picker. It relies on
                    // the binding having written the new item before this event runs, and it
                    // clears the id if sale_person is null.
                    this.VoucherObj.salepersonid = this.VoucherObj.sale_person?.salepersonid;
                };
            var saleInformation = new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                Children =
                    {
                        lblSalePerson,
                        ppSalePerson
                    }
            };
            //option
            var lblOptions = new Label { Text = AppResources.Options, Style = (Style)Application.Current.Resources["TextStyle"], TextColor = Color.White };
            // The tap gesture sits on the surrounding Frame, not on the icon, so the whole padded,
            // rounded area responds.
            var fileImage = new IconView { Source = "edit_options.png", Foreground = Color.White, WidthRequest = 20, HeightRequest = 20 };
            var optionTouch = new Frame
            {
                Content = new StackLayout
                {
                    Children =
                     {
                            fileImage
                     },
                    Orientation = StackOrientation.Horizontal
                },
                Padding = new Thickness(10, 5, 10, 5),
                CornerRadius = 30,
                BackgroundColor = (Color)Application.Current.Resources["Primary"]
            };
            // Each tap runs OpenOptionPopup inside an async lambda that awaits it.
            optionTouch.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                 {
                     await OpenOptionPopup();
                 })
            });
            //note
            var lblNote = new Label { Text = AppResources.Note, FontSize = 16, Style = (Style)Application.Current.Resources["TextStyle"], VerticalTextAlignment = TextAlignment.Center, };
            var txtNote = new Controls.ValidationEditor
            {
                HeightRequest = 100,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
            };
            // Like the picker, the editor reaches the note through slDetail's BindingContext
            // rather than through the page.
            txtNote.SetBinding(Controls.ValidationEditor.TextProperty, new Binding("BindingContext.VoucherObj.note", source: slDetail));
            txtNote.TextChanged += (sd, er) =>
            {
                // This reads VoucherObj.note, not the editor text, so it relies on the binding
                // having copied the text into note first. Example: TempNote is "ab" and the user
                // types "c"; note becomes "abc", which differs, so the flag is set and TempNote
                // becomes "abc". A later TextChanged that leaves note at "abc" flags nothing. A
                // null VoucherObj skips the check.
                if (this.VoucherObj != null && this.VoucherObj.note != this.TempNote)
                {
                    this.IsVoucherDataChange = true;
                    TempNote = this.VoucherObj.note;
                }
            };
            // The header row places the options button beside the Note label, above the editor.
            var noteInformation = new StackLayout
            {
                Padding = 0,
                Spacing = 5,
                Children =
                {
                    new StackLayout{Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        lblNote,
                        optionTouch
                    }
                    },
                    txtNote,
                }
            };
            //tag
            var lblTags = new Label { Text = "Tags", FontSize = 16, Style = (Style)Application.Current.Resources["TextStyle"], VerticalTextAlignment = TextAlignment.Center, };
            var addTagImage = new Image { Source = "plus.png", WidthRequest = 25 };
            var addTagTouch = new Frame
            {
                Content = new StackLayout
                {
                    Children =
                     {
                            addTagImage
                     },
                    Orientation = StackOrientation.Horizontal
                },
                Padding = new Thickness(8, 3, 8, 3),
                CornerRadius = 30,
                BackgroundColor = (Color)Application.Current.Resources["Primary"]
            };
            // Taps go to AddTagTapGestureRecognizer_Tapped, the add-tag entry point for this
            // section.
            var addTagTap = new TapGestureRecognizer();
            addTagTap.Tapped += AddTagTapGestureRecognizer_Tapped;
            addTagTouch.GestureRecognizers.Add(addTagTap);
            var addTagHeader = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    lblTags,
                    addTagTouch
                }
            };
            // Tag chips start at the left and wrap onto a new line when a row is full.
            FlexLayout flTag = new FlexLayout
            {
                Wrap = FlexWrap.Wrap,
                JustifyContent = FlexJustify.Start,
                AlignItems = FlexAlignItems.Start,
            };
            // The template runs once per tag. Inside it the BindingContext is the tag item, so
            // "name" is read from the tag.
            DataTemplate dt = new DataTemplate(() =>
            {
                var name = new Label
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    TextColor = Color.White,
                    VerticalTextAlignment = TextAlignment.Center,
                };
                name.SetBinding(Label.TextProperty, "name");
                // The negative top margin lifts the remove icon, and the white tint makes it
                // visible on the Primary-coloured chip.
                var removeImage = new Image { Source = "uncheck.png", WidthRequest = 32, Margin = new Thickness(0, -5, 0, 0) };
                removeImage.Effects.Add(new TintImageEffect() { TintColor = Color.White });
                var removeid = new TapGestureRecognizer();
                // The tap's BindingContext here is the tag, which has no command. The binding
                // therefore reads RemoveTagTappedCommand from flTag's BindingContext, which flTag
                // inherits from its parents because it never sets its own.
                removeid.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.RemoveTagTappedCommand", source: flTag));
                // "." passes the whole tag item as the command parameter, so the command knows
                // which tag to remove.
                removeid.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                removeImage.GestureRecognizers.Add(removeid);
                // The right and top margins space chips apart both within a row and across wrapped
                // rows.
                var fm = new Frame()
                {
                    Content = new StackLayout
                    {
                        Children =
                        {
                            name,
                            removeImage,
                        },
                        Orientation = StackOrientation.Horizontal,
                        Spacing = 0
                    },
                    Padding = new Thickness(8, 8, 0, 5),
                    Margin = new Thickness(0, 7, 7, 0),
                    BorderColor = (Color)Application.Current.Resources["Primary"],
                    BackgroundColor = (Color)Application.Current.Resources["Primary"],
                    CornerRadius = 20,
                };
                return fm;
            });
            // The template is set before the items source, so the chips for DataTagList's items
            // are built from it.
            BindableLayout.SetItemTemplate(flTag, dt);
            BindableLayout.SetItemsSource(flTag, viewModel.DataTagList);
            var tagInformation = new StackLayout
            {
                Spacing = 0,
                Padding = 0,
                Children =
                {
                   addTagHeader,
                   flTag,
                }
            };
            // Only this section takes its visibility from viewModel; the other sections bind
            // visibility to properties on the page.
            tagInformation.SetBinding(StackLayout.IsVisibleProperty, new Binding("IsVisibleTag", source: viewModel));
            //Order Information
            var lblOrderInformation = new Label { Text = AppResources.OrderInformation, FontSize = 16, Style = (Style)Application.Current.Resources["TextStyle"], VerticalTextAlignment = TextAlignment.Center, };
            // A read-only, grey Entry is used to display oinfo, so the user can see the value but
            // not type into it.
            var lblOrderInformationValue = new Xamarin.Forms.Entry { IsReadOnly = true, TextColor = Color.Gray, HorizontalOptions = LayoutOptions.FillAndExpand };
            lblOrderInformationValue.SetBinding(Xamarin.Forms.Entry.TextProperty, new Binding("BindingContext.VoucherObj.oinfo", source: slDetail));
            var infoInformation = new StackLayout
            {
                Padding = 0,
                Children =
                {
                      lblOrderInformation,
                      lblOrderInformationValue,
                }
            };
            // The order information section shows only while the page's IsVisibleOrderInformation
            // is true.
            infoInformation.SetBinding(StackLayout.IsVisibleProperty, new Binding("IsVisibleOrderInformation", source: this));
            //due date
            var lblDueDate = new Label { Text = AppResources.DueDate, Style = (Style)Application.Current.Resources["TextStyle"], VerticalTextAlignment = TextAlignment.Center, };
            // The date picker is disabled, so duedate is shown in the default date format but
            // cannot be changed here.
            var ddDueDate = new DatePicker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsEnabled = false,
                Format = Model.variables._default_date_format,
            };
            ddDueDate.SetBinding(DatePicker.DateProperty, new Binding("BindingContext.VoucherObj.duedate", source: slDetail));
            var dueInformation = new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                Children =
                    {
                       lblDueDate,
                       ddDueDate
                    }
            };
            dueInformation.SetBinding(StackLayout.IsVisibleProperty, new Binding("IsVisibleDueDate", source: this));
            //SalePersonSign
            var lblSalePersonSign = new Label { Text = AppResources.SalePerson, Style = (Style)Application.Current.Resources["fLabel"] };
            var imgSaPer = new Image { WidthRequest = 100, HeightRequest = 100 };
            // The image source comes from the page's SalePerson_SignStream property.
            imgSaPer.SetBinding(Image.SourceProperty, new Binding("SalePerson_SignStream", source: this));
            var lblSaPerDowloading = new Label { Text = AppResources.DownloadingImage, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.CenterAndExpand };
            // The label is visible only while the image's IsLoading is true, that is, while the
            // source is still loading.
            lblSaPerDowloading.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoading", source: imgSaPer));
            // Neither child gets a row or column, so both sit in the grid's first cell and the
            // loading label overlays the image.
            var gridSaPerSign = new Grid
            {
                Children =
                {
                    imgSaPer,
                    lblSaPerDowloading
                }
            };
            // The fixed 150 width lets the wrapping FlexLayout below move signature frames to a
            // new line on narrow screens.
            Frame frSaPerSign = new Frame
            {
                Margin = new Thickness(0, 0, 10, 0),
                Padding = 10,
                WidthRequest = 150,
                Style = (Style)Application.Current.Resources["DashFrame"],
                HorizontalOptions = LayoutOptions.Start,
                Content = new StackLayout
                {
                    Children =
                        {
                            lblSalePersonSign,
                            gridSaPerSign
                        }
                }
            };
            // Each signature frame is shown or hidden on its own, through a matching IsVisible
            // property on the page.
            frSaPerSign.SetBinding(Frame.IsVisibleProperty, new Binding("IsVisibleSalePersonSign", source: this));

            // Customer 
            var lblCustomerSign = new Label { Text = AppResources.Customer, Style = (Style)Application.Current.Resources["fLabel"] };
            var imgCustomer = new Image { WidthRequest = 100, HeightRequest = 100 };
            imgCustomer.SetBinding(Image.SourceProperty, new Binding("Customer_SignStream", source: this));
            var lblCustomerDowloading = new Label { Text = AppResources.DownloadingImage, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.CenterAndExpand };
            // Same loading overlay as the sale person signature, here driven by the customer
            // image.
            lblCustomerDowloading.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoading", source: imgCustomer));
            var gridCustomer = new Grid
            {
                Children =
                {
                    imgCustomer,
                    lblCustomerDowloading
                }
            };
            Frame frCustomer = new Frame
            {
                Margin = new Thickness(0, 0, 10, 0),
                Padding = 10,
                WidthRequest = 150,
                Style = (Style)Application.Current.Resources["DashFrame"],
                HorizontalOptions = LayoutOptions.Start,
                Content = new StackLayout
                {
                    Children =
                    {
                        lblCustomerSign,
                        gridCustomer
                    }
                }
            };
            // The customer signature shows only while IsVisibleCustomerSign is true.
            frCustomer.SetBinding(Frame.IsVisibleProperty, new Binding("IsVisibleCustomerSign", source: this));
            //StockCheckerSign
            var lblStockChecker = new Label { Text = AppResources.StockCheckerSign, Style = (Style)Application.Current.Resources["fLabel"] };
            var imgStockChecker = new Image { WidthRequest = 100, HeightRequest = 100 };
            imgStockChecker.SetBinding(Image.SourceProperty, new Binding("StockChecker_SignStream", source: this));
            var lblStockCheckerDowloading = new Label { Text = AppResources.DownloadingImage, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.CenterAndExpand };
            // Same loading overlay again, driven by the stock checker image.
            lblStockCheckerDowloading.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoading", source: imgStockChecker));
            var gridStockChecker = new Grid
            {
                Children =
                {
                    imgStockChecker,
                    lblStockCheckerDowloading
                }
            };
            // Margin is zero here, unlike the other two frames' right margin of 10, because this
            // frame comes last in the row.
            Frame frStockChecker = new Frame
            {
                Margin = new Thickness(0),
                Padding = 10,
                WidthRequest = 150,
                Style = (Style)Application.Current.Resources["DashFrame"],
                HorizontalOptions = LayoutOptions.Start,
                Content = new StackLayout
                {
                    Children =
                        {
                            lblStockChecker,
                            gridStockChecker
                        }
                }
            };
            // The stock checker signature shows only while IsVisibleStockCheckerSign is true.
            frStockChecker.SetBinding(Frame.IsVisibleProperty, new Binding("IsVisibleStockCheckerSign", source: this));

            // The three signature frames wrap from the left. Hidden frames take no space, so the
            // visible ones close up.
            FlexLayout fl = new FlexLayout
            {
                Wrap = FlexWrap.Wrap,
                JustifyContent = FlexJustify.Start,
                AlignItems = FlexAlignItems.Start,
                Children =
                {
                   frSaPerSign,
                   frCustomer,
                   frStockChecker
                }
            };

            // The order of the children sets the screen order: tags, sale person, note, due date,
            // order information, then signatures. The 10 spacing separates the sections.
            var scr = new ScrollView { Margin = new Thickness(0, 5, 0, 0), Content = new StackLayout { Padding = new Thickness(5, 0, 5, 5), Spacing = 10, Children = { tagInformation, saleInformation, noteInformation, dueInformation, infoInformation, fl } } };
            // Appended, not replaced, so any children slDetail already has stay above this
            // ScrollView.
            slDetail.Children.Add(scr);
        }
    }
}
