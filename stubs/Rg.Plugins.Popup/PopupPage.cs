// Stand-in for Rg.Plugins.Popup's PopupPage (package Rg.Plugins.Popup, not served): a ContentPage
// shown above the current page while it is on PopupNavigation.Instance's stack.
using System;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public static readonly BindableProperty HasKeyboardOffsetProperty =
            BindableProperty.Create(nameof(HasKeyboardOffset), typeof(bool), typeof(PopupPage), true);

        /// <summary>A tap outside the popup's content closes it when this is true.</summary>
        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        /// <summary>The popup moves up by the keyboard's height while the keyboard is shown.</summary>
        public bool HasKeyboardOffset
        {
            get => (bool)GetValue(HasKeyboardOffsetProperty);
            set => SetValue(HasKeyboardOffsetProperty, value);
        }

        public event EventHandler BackgroundClicked;

        /// <summary>
        /// A tap on the background around the content (the device stand-in calls this): raises
        /// BackgroundClicked, then closes the popup when CloseWhenBackgroundIsClicked is set.
        /// </summary>
        public void SendBackgroundClick()
        {
            BackgroundClicked?.Invoke(this, EventArgs.Empty);
            if (CloseWhenBackgroundIsClicked)
                PopupNavigation.Stack.Remove(this);
        }

        /// <summary>Not handled by default: the back button closes the popup.</summary>
        protected override bool OnBackButtonPressed()
        {
            return false;
        }
    }
}
