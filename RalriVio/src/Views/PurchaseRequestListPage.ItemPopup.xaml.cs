/*
 * Builds a read-only popup for the purchase request detail held in viewModel.SelectedDetail and
 * pushes it onto the Rg.Plugins popup stack. The popup has a header with a close image, a
 * scrollable body and a footer button. The body shows the item plus the expected date, quantity
 * and remark. The footer button closes the popup and then opens the request's entry page through
 * Shell routing. Two colour helpers set the look of an option box and its label, one for the
 * selected state and one for the unselected state.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Resources;
using RalriVio.Services;
using RalriVio.ViewModels;
using FontConverter;
using Model;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class PurchaseRequestListPage : ContentPage
    {

        /// <summary>
        /// Builds the whole view tree on every call. viewModel.SelectedDetail must be non-null,
        /// because its item is read directly while the popup is being built. The entries instead
        /// bind through the view model, so they follow any later change to SelectedDetail.
        /// </summary>
        async Task OpenItemPopup()
        {
            var topBorder = new BoxView
            {
                Style = (Style)Application.Current.Resources["Line"]
            };
            var cancellImage = new Image
            {
                Style = (Style)Application.Current.Resources["ModalCloseImage"],
            };
            // Tapping the close image pops the topmost popup with animation, which is this page
            // while it is shown.
            cancellImage.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    await PopupNavigation.Instance.PopAsync(true);
                })
            });
            var closeLayout = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children =
                    {
                        new Label
                        {
                            Text = AppResources.Item,
                            Style =  (Style)Application.Current.Resources["BoldTextStyle"],
                            FontSize = 18
                        },
                        cancellImage
                    }
            };

            //popup body
            var itemInfoView = new ItemInfoView
            {
                Item = viewModel.SelectedDetail.item
            };

            var expecteddate = new Label { Text = "Expected Date", Style = (Style)Application.Current.Resources["TextStyle"] };
            // Read-only entries with grey text keep the framed entry look while making the fields
            // display-only.
            var expecteddateEntry = new Entry { IsReadOnly = true, TextColor=Color.Gray};
            // The binding names viewModel as its source explicitly, so it does not depend on the
            // popup's BindingContext. Variables.DateFormat is applied as the binding's string
            // format.
            expecteddateEntry.SetBinding(Entry.TextProperty, new Binding("SelectedDetail.expecteddate", stringFormat: Variables.DateFormat, source: viewModel));
            var expecteddateEntryLayout = new StackLayout
            {
                Children =
                    {
                        expecteddate,
                        expecteddateEntry
                    }
            };

            var qty = new Label { Text = AppResources.Qty, Style = (Style)Application.Current.Resources["TextStyle"] };
            var qtyEntry = new Entry { IsReadOnly = true, TextColor = Color.Gray, HorizontalTextAlignment = TextAlignment.End };
            // The quantity is formatted with the app-wide decimal format from
            // Options.options.QtDecFormat. It is right-aligned, like numeric columns.
            qtyEntry.SetBinding(Entry.TextProperty, new Binding("SelectedDetail.qty", stringFormat: Options.options.QtDecFormat, source: viewModel));

            var qtyEntryLayout = new StackLayout
            {
                Children =
                    {
                        qty,
                        qtyEntry
                    }
            };

            var remark = new Label { Text = AppResources.Remark, Style = (Style)Application.Current.Resources["TextStyle"] };
            var remarkEntry = new Entry { IsReadOnly = true, TextColor = Color.Gray };
            // The remark binding has no string format, so the raw text is shown.
            remarkEntry.SetBinding(Entry.TextProperty, new Binding("SelectedDetail.remark", source: viewModel));


            var remarkEntryLayout = new StackLayout
            {
                Children =
                    {
                        remark,
                        remarkEntry
                    }
            };

            var layout = new StackLayout
            {
                Padding = 10,
                Spacing = 15,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                {
                   itemInfoView,
                   expecteddateEntryLayout,
                   qtyEntryLayout,
                   remarkEntryLayout
                }
            };

            // Only the body scrolls. The header and footer stay fixed when the fields are taller
            // than the screen.
            var scrollView = new ScrollView
            {
                Content = layout,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };

            //footer
            var editButton = new MyButton
            {
                Text = AppResources.PurchaseRequisitionDetail,
                Style = (Style)Application.Current.Resources["CustomButton"],
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            // The popup is popped before navigating. Otherwise it would stay above the newly
            // pushed page.
            editButton.Clicked += async (sender, args) => {
                await PopupNavigation.Instance.PopAsync(true);
                // The detail's prid is passed as the PrId query parameter of the Shell route. For
                // example, a prid of 42 gives PurchaseRequestEntryPage?PrId=42.
                await Shell.Current.GoToAsync($"PurchaseRequestEntryPage?PrId={viewModel.SelectedDetail.prid}");
            };

            var footerLayout = new StackLayout
            {
                Padding = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                Children = { editButton }
            };


            // A white, rounded frame holds the header, separator line, scrolling body, second line
            // and footer. It is centred within the popup page's 10-unit padding.
            var content = new Frame
            {
                Content = new StackLayout
                {
                    Children = {
                        closeLayout,
                        topBorder,
                        scrollView,
                        new BoxView { Style = (Style)Application.Current.Resources["Line"] },
                        footerLayout
                    },
                },
                BackgroundColor = Color.White,
                Padding = 0,
                CornerRadius = 5,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            //popup page
            var popupLayout = new PopupPage
            {
                Content = content,
                Padding = new Thickness(10),
                BindingContext = this,
                CloseWhenBackgroundIsClicked = false
            };

            // The popup has CloseWhenBackgroundIsClicked set to false, so tapping outside it does
            // not close it. The close image and the footer button both pop it.
            await PopupNavigation.Instance.PushAsync(popupLayout, true);
        }

        #region Color
        /// <summary>
        /// Shows an option as selected: white box and white label text.
        /// </summary>
        private void ChangeSelectedOptionUI(BoxView boxView, Label label)
        {
            boxView.BackgroundColor = Color.White;
            label.TextColor = Color.White;
        }

        /// <summary>
        /// Shows an option as unselected: the box takes the app's Primary resource colour and the
        /// label turns black. The Primary resource must hold a Color, or the cast throws.
        /// </summary>
        private void ChangeUnSelectedOptionUI(BoxView boxView, Label label)
        {
            boxView.BackgroundColor = (Color)Application.Current.Resources["Primary"];
            label.TextColor = Color.Black;
        }
        #endregion
    }
}
