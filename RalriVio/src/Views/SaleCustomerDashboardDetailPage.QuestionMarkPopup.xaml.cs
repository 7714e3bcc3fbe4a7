/*
 * Builds and shows a help popup that pairs colour swatches and icons with short invoice-status
 * descriptions, and handles the two options that switch between payable and receivable stock. The
 * popup is assembled entirely in code from Application-level styles and pushed onto the
 * Rg.Plugins.Popup navigation stack. The shared IsTappedQuestionMark flag keeps repeated taps from
 * starting a second build while one is in progress. The stock handlers swap the selected look
 * between two option views, record the chosen StockRemainingType, and then await
 * FilterDeliverOrderData.
 */
using RalriVio.Globals;

using Rg.Plugins.Popup.Services;

using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class SaleCustomerDashboardDetailPage : ContentPage
    {
        /// <summary>
        /// Tap handler for the help icon. As an async void handler it returns to the caller at the
        /// first await, so any exception from the push surfaces on the UI synchronization context
        /// rather than to the event source.
        /// </summary>
        async void QuestionMark_Clicked(object sender, EventArgs e)
        {
            // Re-entry guard: a second tap that arrives while the popup is still being built or
            // pushed returns here, so only one popup is stacked.
            if (IsTappedQuestionMark)
                return;

            // Set before any await so that taps arriving during the push see it as true.
            IsTappedQuestionMark = true;

            var line = new BoxView
            {
                Style = (Style)Application.Current.Resources["Line"]
            };

            // This separator is the one placed between the title row and the scrolling legend.
            var line1 = new BoxView
            {
                Style = (Style)Application.Current.Resources["Line"]
            };

            // Styles are fetched by key from the application resource dictionary and cast to
            // Style. A key absent from that dictionary makes the lookup fail before the popup is
            // shown.
            Image close = new Image
            {
                Style = (Style)Application.Current.Resources["ModalCloseImage"]
            };

            var tapGestureRecognizer = new TapGestureRecognizer();

            // Pops the top page off the popup stack. Because CloseWhenBackgroundIsClicked is false
            // below, this close image's tap is the dismissal path that this code provides.
            tapGestureRecognizer.Tapped += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync();
            };

            close.GestureRecognizers.Add(tapGestureRecognizer);

            // Title row: a horizontal stack with the bold "Help" label followed by the close
            // image.
            var titleTextStackLayout = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label
                    {
                        Text = "Help", 
                        Style = (Style)Application.Current.Resources["BoldTextStyle"],
                        FontSize = 18,
                    },

                    close
                }
            };

            // Legend swatches are 25 by 25 frames with zero padding, so the background colour
            // fills the whole square. The four rows run yellow, orange, orange-red and red, for
            // one, two, three and four-or-more months overdue.
            var yellowFrame = new Frame
            {
                Padding = 0,
                WidthRequest = 25,
                HeightRequest = 25,
                BackgroundColor = Color.Yellow,
                VerticalOptions = LayoutOptions.Center
            };

            // NoWrap keeps each description on a single line beside its swatch, and centred
            // vertical text lines it up with the 25-unit swatch.
            var yellowFrameLabel = new Label
            {
                Text = "Overdue invoice within one month", 
                Style = (Style)Application.Current.Resources["TextStyle"],
                LineBreakMode = LineBreakMode.NoWrap,
                VerticalTextAlignment = TextAlignment.Center
            };

            // Every legend row uses this shape: a horizontal stack with 15 units between the
            // marker and the text, plus 15 units of bottom padding that separates it from the next
            // row.
            var yellowFrameLabelStackLayout = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 15),
                Orientation = StackOrientation.Horizontal,
                Spacing = 15,
                Children =
                {
                    yellowFrame,
                    yellowFrameLabel
                }
            };

            var orangeFrame = new Frame
            {
                Padding = 0,
                WidthRequest = 25,
                HeightRequest = 25,
                BackgroundColor = Color.Orange,
                VerticalOptions = LayoutOptions.Center
            };

            var orangeFrameLabel = new Label
            {
                Text = "Overdue invoice within two months", 
                Style = (Style)Application.Current.Resources["TextStyle"],
                LineBreakMode = LineBreakMode.NoWrap,
                VerticalTextAlignment = TextAlignment.Center
            };

            var orangeFrameLabelStackLayout = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 15),
                Orientation = StackOrientation.Horizontal,
                Spacing = 15,
                Children =
                {
                    orangeFrame,
                    orangeFrameLabel
                }
            };

            var orangeRedFrame = new Frame
            {
                Padding = 0,
                WidthRequest = 25,
                HeightRequest = 25,
                BackgroundColor = Color.OrangeRed,
                VerticalOptions = LayoutOptions.Center
            };

            var orangeRedFrameLabel = new Label
            {
                Text = "Overdue invoice within three months", 
                Style = (Style)Application.Current.Resources["TextStyle"],
                LineBreakMode = LineBreakMode.NoWrap,
                VerticalTextAlignment = TextAlignment.Center
            };

            var orangeRedFrameLabelStackLayout = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 15),
                Orientation = StackOrientation.Horizontal,
                Spacing = 15,
                Children =
                {
                    orangeRedFrame,
                    orangeRedFrameLabel
                }
            };

            var redFrame = new Frame
            {
                Padding = 0,
                WidthRequest = 25,
                HeightRequest = 25,
                BackgroundColor = Color.Red,
                VerticalOptions = LayoutOptions.Center
            };

            var redFrameLabel = new Label
            {
                Text = "Overdue invoice above and within four months", 
                Style = (Style)Application.Current.Resources["TextStyle"],
                LineBreakMode = LineBreakMode.NoWrap,
                VerticalTextAlignment = TextAlignment.Center
            };

            var redFrameLabelStackLayout = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 15),
                Orientation = StackOrientation.Horizontal,
                Spacing = 15,
                Children =
                {
                    redFrame,
                    redFrameLabel
                }
            };

            // The icon rows use text glyphs taken from Variables instead of coloured frames.
            // FontSize 16 sizes the glyph next to the description.
            var lockedLabel = new Label
            {
                Text = $"{Variables.LockIcon}",
                FontSize = 16,
                VerticalOptions = LayoutOptions.Center
            };

            var lockedInvoiceLabel = new Label
            {
                Text = "Locked invoice", 
                Style = (Style)Application.Current.Resources["TextStyle"],
                LineBreakMode = LineBreakMode.NoWrap,
                VerticalTextAlignment = TextAlignment.Center
            };

            var lockedInvoiceLabelStackLayout = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 15),
                Orientation = StackOrientation.Horizontal,
                Spacing = 15,
                Children =
                {
                    lockedLabel,
                    lockedInvoiceLabel
                }
            };

            // Marker for the row describing invoices whose stock availability has been confirmed.
            var confirmedLabel = new Label
            {
                Text = $"{Variables.RightMarkIcon}",
                FontSize = 16,
                VerticalOptions = LayoutOptions.Center
            };

            var confirmedLabelLabel = new Label
            {
                Text = "Confirmed that stocks are available for order invoice", 
                Style = (Style)Application.Current.Resources["TextStyle"],
                LineBreakMode = LineBreakMode.NoWrap,
                VerticalTextAlignment = TextAlignment.Center
            };

            var confirmedLabelStackLayout = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 15),
                Orientation = StackOrientation.Horizontal,
                Spacing = 15,
                Children =
                {
                    confirmedLabel,
                    confirmedLabelLabel
                }
            };

            // StockRemainingIcon is used here as the marker for proforma sale invoices.
            var proformaLabel = new Label
            {
                Text = $"{Variables.StockRemainingIcon}",
                FontSize = 16,
                VerticalOptions = LayoutOptions.Center
            };

            var proformaLabelLabel = new Label
            {
                Text = "Proforma sale invoice", 
                Style = (Style)Application.Current.Resources["TextStyle"],
                LineBreakMode = LineBreakMode.NoWrap,
                VerticalTextAlignment = TextAlignment.Center
            };

            var proformaLabelStackLayout = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 15),
                Orientation = StackOrientation.Horizontal,
                Spacing = 15,
                Children =
                {
                    proformaLabel,
                    proformaLabelLabel
                }
            };

            // The bad-debt marker is an image file rather than a glyph, and its width request is
            // 35 instead of the 25 used by the frames.
            var badDebtImage = new Image
            {
                Source = "bad_debt.png",
                WidthRequest = 35
            };

            var badDebtLabel = new Label
            {
                Text = "Bad debt invoice", 
                Style = (Style)Application.Current.Resources["TextStyle"],
                LineBreakMode = LineBreakMode.NoWrap,
                VerticalTextAlignment = TextAlignment.Center
            };

            var badDebtLabelStackLayout = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 15),
                Orientation = StackOrientation.Horizontal,
                Spacing = 15,
                Children =
                {
                    badDebtImage,
                    badDebtLabel
                }
            };

            // The eight rows are wrapped in a ScrollView so they can scroll vertically when the
            // popup is taller than the screen. The order of the children is the order shown in the
            // legend.
            var scrollView = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = 15,
                    Children =
                    {
                        yellowFrameLabelStackLayout,
                        orangeFrameLabelStackLayout,
                        orangeRedFrameLabelStackLayout,
                        redFrameLabelStackLayout,
                        lockedInvoiceLabelStackLayout,
                        confirmedLabelStackLayout,
                        proformaLabelStackLayout,
                        badDebtLabelStackLayout
                    }
                }
            };

            // White card with a 370-unit width request, centred both ways. Its content stacks the
            // title row, the separator and the scrolling legend in that order.
            var frame = new Frame
            {
                BackgroundColor = Color.White,
                Padding = 0,
                CornerRadius = 5,
                WidthRequest = 370,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Content = new StackLayout
                {
                    Children =
                    {
                        titleTextStackLayout,
                        line1,
                        scrollView
                    }
                }
            };

            // CloseWhenBackgroundIsClicked = false keeps a tap outside the card from dismissing
            // the popup. The outer padding of 20 keeps the card off the screen edges, and
            // BindingContext points back to this page.
            var popupPage = new Rg.Plugins.Popup.Pages.PopupPage
            {
                Content = frame,
                Padding = new Thickness(20),
                BindingContext = this,
                CloseWhenBackgroundIsClicked = false
            };

            // The false argument pushes without animation.
            await PopupNavigation.Instance.PushAsync(popupPage, false);
            // The flag is cleared once the push completes. If PushAsync throws, this line is not
            // reached and later taps return at the guard.
            IsTappedQuestionMark = false;
        }

        /// <summary>
        /// Selects the payable option by highlighting its view pair, dimming the receivable pair,
        /// recording the type and re-running the delivery-order filter.
        /// </summary>
        private async void PayableStock_Tapped(object sender, EventArgs e)
        {
            // Both option pairs are updated on every tap, so exactly one pair looks selected, even
            // when the already-selected option is tapped again.
            ChangeSelectedOptionUI(bvPayableStock, lblPayableStock);
            ChangeUnSelectedOptionUI(bvReceivableStock, lblReceivableStock);

            // The selection is stored before FilterDeliverOrderData is awaited, so the filter runs
            // after the new type is recorded.
            SelectedStockRemainingType = StockRemainingType.Payable;

            // Awaited inside an async void handler, so a failure here is not returned to the tap
            // event source.
            await FilterDeliverOrderData();
        }

        /// <summary>
        /// Mirror of PayableStock_Tapped: the receivable pair gets the selected style, the payable
        /// pair the unselected one, and the type becomes Receivable.
        /// </summary>
        private async void ReceivableStock_Tapped(object sender, EventArgs e)
        {
            // Unselect first and then select, the reverse of the payable handler. The end state is
            // still a single highlighted option.
            ChangeUnSelectedOptionUI(bvPayableStock, lblPayableStock);
            ChangeSelectedOptionUI(bvReceivableStock, lblReceivableStock);

            SelectedStockRemainingType = StockRemainingType.Receivable;

            // Re-applies the filter with the Receivable type that was just recorded.
            await FilterDeliverOrderData();
        }
    }
}
