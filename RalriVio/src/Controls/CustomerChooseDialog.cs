/*
 * Shows a modal customer picker popup and hands back the chosen customer asynchronously.
 * ChooseCustomerData builds a header with a close image and a CustomerChooseListView inside a
 * Frame, wraps them in a Popup and pushes it. It then awaits a TaskCompletionSource that is
 * completed by either the close tap (null) or a selection (the selected customer). A static flag
 * blocks a second picker while one is shown and is cleared only when the popup disappears.
 */
using RalriVio.Models;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Contracts;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace RalriVio.Controls
{
    public class CustomerChooseDialog
    {
        /// <summary>
        /// Set before the popup is built and reset in the Disappearing handler, so a call made
        /// while a picker is still on screen gets null straight away, the same result as closing
        /// the dialog.
        /// </summary>
        static bool IsCustomerChooseOpening = false;
        /// <summary>
        /// Shared across calls and replaced on each open; handlers use TrySetResult, so any second
        /// completion of the same task is ignored.
        /// </summary>
        static TaskCompletionSource<SaleCustomerSync> tcs;
        public static Action DialogAppearing { get; set; }
        static SaleCustomerSync Customer = null;

        public static async Task<SaleCustomerSync> ChooseCustomerData(bool IsEnableToAddCustomer=false, bool IsSelectableAll= false, bool IsFiterableConsignCustomer = false, bool IsNullable = false)
        {
            if (IsCustomerChooseOpening)
            {
                return null;
            }
            IsCustomerChooseOpening = true;

            Customer = null;
            tcs = new TaskCompletionSource<SaleCustomerSync>();

            BoxView roundLine = new BoxView { Style = (Style)Xamarin.Forms.Application.Current.Resources["Line"] };
            Image closeImage = new Image { Style = (Style)Xamarin.Forms.Application.Current.Resources["ModalCloseImage"] };
            var closeTGR = new TapGestureRecognizer();
            closeTGR.Tapped += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
                // The popup is removed before the result is set, so the awaiting caller resumes
                // only after it has left the stack.
                tcs.TrySetResult(null);
            };
            closeImage.GestureRecognizers.Add(closeTGR);

            StackLayout buttonStack = new StackLayout { Padding = 10, 
                Orientation = StackOrientation.Horizontal,                
                Children = {
                    new Label { Text = RalriVio.Resources.AppResources.ChooseCustomer, Style = (Style)Xamarin.Forms.Application.Current.Resources["BoldTextStyle"], FontSize = 18 },
                    closeImage
                } };


            var customerListView = new CustomerChooseListView{ HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, IsSelectableAll= IsSelectableAll, IsEnableToAddCustomer= IsEnableToAddCustomer, IsFiterableConsignCustomer=IsFiterableConsignCustomer, IsNullable= IsNullable};
            customerListView.CustomerSelected += async (sd, er) =>
            {
                Customer = er;
                // When adding is enabled and more than one popup is on the stack, every popup is
                // cleared; otherwise only the top one is popped.
                if (IsEnableToAddCustomer && PopupNavigation.Instance.PopupStack.Count>1)
                {
                    await PopupNavigation.Instance.PopAllAsync(true);
                }
                else
                {
                    await PopupNavigation.Instance.PopAsync(true);
                }
                tcs.TrySetResult(Customer);
             };

            StackLayout contentStack = new StackLayout { 
                Children = {
                    customerListView
                } };

            Frame frame = new Frame
            {
                BackgroundColor = Color.White,
                Padding = 0,
                CornerRadius = 5,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,

                Content = new StackLayout
                {
                    Children = {
                        buttonStack,
                        roundLine,
                        contentStack
                    }
                }
            };

            Popup popup = new Popup(false)
            {
                Content = frame,
                Padding = new Thickness(20),
                CloseWhenBackgroundIsClicked = false
            };
            popup.Appearing += (sd, er) =>
            {
                DialogAppearing?.Invoke();
            };
            popup.Disappearing += (sd, er) => { 
                IsCustomerChooseOpening = false; 
            };

            

            // Pushed without animation; the method then waits until one of the handlers completes
            // the task.
            await PopupNavigation.Instance.PushAsync(popup,false);

            return await tcs.Task;
        }
    }
}
