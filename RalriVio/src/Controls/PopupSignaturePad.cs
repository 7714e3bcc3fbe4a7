/*
 * Collects one or two handwritten signatures in a popup and saves each as a PNG through
 * Functions.SaveFileToLocal. The constructor reads the first two entries of the list. With one
 * entry the pad offers Save directly. With more it offers Next, which saves the first signature,
 * retitles the header and swaps in Save for the second. IsSigned is the shared state: a finished
 * stroke sets it, Clear and Next reset it, and it controls whether Next and Save are enabled. Save
 * closes the popup and then runs SignAction.
 */
using RalriVio.Models;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SignaturePad.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using RalriVio.Globals;
using Xamarin.Essentials;
using RalriVio.Resources;

namespace RalriVio.Controls
{
    public class PopupSignaturePad : PopupPage
    {
        private bool isSigned = false;
        /// <summary>
        /// Every set raises PropertyChanged with a null name, which signals that all properties
        /// changed and refreshes the IsEnabled bindings of Next and Save.
        /// </summary>
        public bool IsSigned
        {
            get
            {
                return isSigned;
            }
            set
            {
                isSigned = value;
                OnPropertyChanged(null);
            }
        }
        /// <summary>
        /// Invoked after the last signature is saved and the popup has closed.
        /// </summary>
        public Action SignAction;
        /// <summary>
        /// Built by a field initializer, so the BoldTextStyle resource must already be in the
        /// application resources when the popup is constructed. Next later rewrites its text to the
        /// second title.
        /// </summary>
        Label headerLabel = new Label
        {
            Style = (Style)Application.Current.Resources["BoldTextStyle"],
            FontSize = 18
        };
        public PopupSignaturePad(List<Models.Signature> signatures)
        {

            // Both start as empty Signature objects, so a null or short list leaves defaults
            // rather than nulls. Entries after the second are never read.
            Models.Signature first_sign = new Models.Signature();
            Models.Signature snd_sign = new Models.Signature();

            if(signatures != null)
            {
                if(signatures.Count > 0)
                {
                    first_sign = signatures.First();
                }

                if(signatures.Count > 1)
                {
                    snd_sign = signatures.ElementAt(1);
                }
            }

            #region header
            var footer1 = new BoxView
            {
                Style = (Style)Application.Current.Resources["Line"]
            };


            var footer2 = new BoxView
            {
                Style = (Style)Application.Current.Resources["Line"]
            };

            headerLabel.Text = first_sign?.title;

            var header = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children = { headerLabel }
            };
            #endregion

            #region content
            // Caption, prompt, baseline and clear text are blanked so only the strokes show, and
            // the built-in clear label is hidden below. Clearing goes through the separate Clear
            // button.
            var signaturePad = new SignaturePadView
            {
                StrokeWidth = 9,
                StrokeColor = Color.Black,
                BackgroundColor = Color.White,
                CaptionText = string.Empty,
                PromptText = string.Empty,
                SignatureLineWidth = 0,
                SignatureLineColor = Color.White,
                ClearText = string.Empty,
                ClearTextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            signaturePad.ClearLabel.IsVisible = false;

            // Any completed stroke enables Next or Save through the IsSigned binding.
            signaturePad.StrokeCompleted += (sd, er) =>
            {
                IsSigned = true;
            };

            var scroll = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = 10,
                    Children = { signaturePad },
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                },
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            #endregion

            #region button
            var btnClear = new MyButton
            {
                Style = (Style)Application.Current.Resources["ClearButton"],
                HorizontalOptions = LayoutOptions.End
            };
            // Wipes the pad and sets IsSigned to false, which disables Next or Save until a new
            // stroke.
            btnClear.Clicked += (sd, er) =>
            {
                signaturePad.Clear();
                IsSigned = false;
            };

            // Save shows at the start only when there is exactly one signature; for two or more it
            // appears after Next. A null or empty list shows neither button, leaving only Clear.
            var btnSave = new MyButton
            {
                Style = (Style)Application.Current.Resources["SaveButton"],
                HorizontalOptions = LayoutOptions.End,
                IsVisible = signatures?.Count == 1
            };

            btnSave.SetBinding(IsEnabledProperty, new Binding("IsSigned", mode: BindingMode.Default, source: this));

            btnSave.Clicked += async (sd, er) =>
            {
                // The button is disabled while the image is built and saved, so a second tap
                // cannot save twice.
                btnSave.IsEnabled = false;
                ImageConstructionSettings imageConstructionSettings = new ImageConstructionSettings
                {
                    DesiredSizeOrScale = new SizeOrScale(new Size(100, 100), SizeOrScaleType.Size),
                    Padding = 100 /* add some extra to the image */
                };

                var result = await signaturePad.GetImageStreamAsync(SignatureImageFormat.Png, imageConstructionSettings);
                // A count of one means the single signature. Otherwise this is the second step,
                // saved under the second entry's file name, with the folder still chosen from the
                // first entry's extension.
                if(signatures.Count == 1 )
                {
                    Functions.SaveFileToLocal(Functions.GetFolderNameByFileExtension(first_sign.filename), first_sign.filename, result, true, first_sign.IsOnlyShowSignImage);
                }
                else
                {
                    Functions.SaveFileToLocal(Functions.GetFolderNameByFileExtension(first_sign.filename), snd_sign.filename, result, true, snd_sign.IsOnlyShowSignImage);
                }
               
                // SignAction runs once the file has been saved and the popup has closed, so a popup it
                // opens (the printer settings of a first print) is not the one closed here; it is
                // taken before closing, because the callers clear it when the popup disappears.
                var signAction = SignAction;
                await PopupNavigation.Instance.PopAsync(true);
                signAction?.Invoke();
                btnSave.IsEnabled = true;
              
            };

            var btnNext = new MyButton
            {
                Style = (Style)Application.Current.Resources["CustomButton"],
                Text = AppResources.SignatureNext,
                HorizontalOptions = LayoutOptions.End,
                IsVisible = signatures?.Count > 1
            };
            btnNext.SetBinding(IsEnabledProperty, new Binding("IsSigned", mode: BindingMode.Default, source: this));

            btnNext.Clicked += async (sd, er) =>
            {

                ImageConstructionSettings imageConstructionSettings = new ImageConstructionSettings
                {
                    DesiredSizeOrScale = new SizeOrScale(new Size(100, 100), SizeOrScaleType.Size),
                    Padding = 100 /* add some extra to the image */
                };

                // Saves the first signature, then prepares the pad for the second. The header
                // shows the second title, Next is hidden and Save shown, the pad is cleared, and
                // IsSigned goes false so Save stays disabled until a new stroke.
                var result = await signaturePad.GetImageStreamAsync(SignatureImageFormat.Png, imageConstructionSettings);
                Functions.SaveFileToLocal(Functions.GetFolderNameByFileExtension(first_sign?.filename), first_sign?.filename, result, true, first_sign.IsOnlyShowSignImage);
                headerLabel.Text = snd_sign?.title;
                btnNext.IsVisible = false;
                btnSave.IsVisible = true;
                signaturePad.Clear();
                IsSigned = false;
            };


            var footer = new StackLayout
            {
                Padding = 10,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Children = { btnClear,btnNext, btnSave }
            };
            #endregion

            // Header, separator, pad, separator and buttons stack top to bottom inside a rounded
            // white frame.
            var container = new Frame
            {
                BackgroundColor = Color.White,
                Padding = 0,
                CornerRadius = 5,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = new StackLayout
                {
                    Children = { header, footer1, scroll, footer2, footer }
                }
            };

            Content = container;
            // With background taps off and the back button consumed below, the Save handler is the
            // only place in this popup that closes it.
            CloseWhenBackgroundIsClicked = false;
            Padding = new Thickness(20, 20, 20, 20);

        }
        /// <summary>
        /// Returning true marks the hardware back press as handled, so it does not dismiss the
        /// popup.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

    }
}
