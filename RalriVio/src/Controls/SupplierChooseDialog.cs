/*
 * Shows a modal supplier picker as a popup and lets the caller await the chosen supplier, or null
 * if the dialog is closed or is already open. All state is static, so only one picker can be open
 * at a time: a flag blocks reentry until the popup disappears, and a TaskCompletionSource shared
 * by the handlers carries the result. The close image completes the task with null, and a
 * selection from SupplierChooseListView completes it with that supplier after the popups are
 * dismissed.
 */
using RalriVio.Models;
using RalriVio.Resources;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace RalriVio.Controls
{
    public class SupplierChooseDialog
    {
        static bool IsSupplierChooseOpening = false;

        static TaskCompletionSource<PurchaseSupplier> tcs;
        static PurchaseSupplier Supplier;

        public static Action DialogAppearing { get; set; }

        public static async Task<PurchaseSupplier> ChooseSupplierData(bool IsEnableToAdd = false, bool IsSelectableAll = false)
        {
            // A second call while a picker is showing returns null at once instead of stacking
            // another dialog.
            if (IsSupplierChooseOpening)
                return null;
            IsSupplierChooseOpening = true;

            Supplier = null;
            // A fresh source per call keeps an earlier dialog's result from leaking into this one.
            tcs = new TaskCompletionSource<PurchaseSupplier>();

            var boxCenterLine = new BoxView { Style = (Style)Application.Current.Resources["Line"] };

            Image closeImg = new Image { Style = (Style)Application.Current.Resources["ModalCloseImage"] };
            var closeTap = new TapGestureRecognizer();
            closeTap.Tapped += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync();
                // TrySetResult ignores a second completion, so a late tap cannot throw.
                tcs.TrySetResult(null);
            };
            closeImg.GestureRecognizers.Add(closeTap);

            StackLayout stackTitle = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label {Text = AppResources.ChooseSupplier, Style=(Style)Application.Current.Resources["BoldTextStyle"],FontSize=18},
                    closeImg
                }
            };


            SupplierChooseListView listView = new SupplierChooseListView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsSelectableAll = IsSelectableAll,
                IsEnableToAddSupplier = IsEnableToAdd
            };
            listView.SupplierSelected += async (sd, er) =>
            {
                Supplier = er;
                // When adding is allowed and more than one popup is stacked, every popup is closed
                // so none is left behind; otherwise only the picker is popped.
                if (IsEnableToAdd && Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 1)
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync();
                }
                else
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
                }
                // The result is set only after the popups are closed, so the caller resumes with
                // the dialog already gone.
                tcs.TrySetResult(Supplier);
            };

            StackLayout stackBody = new StackLayout
            {
                Children = { listView }
            };

            Frame frameMemberView = new Frame
            {
                Content = new StackLayout
                {
                    Children = { stackTitle, boxCenterLine, stackBody }
                },
                BackgroundColor = Color.White,
                Padding = 0,
                CornerRadius = 5f,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            

            Popup boardPopup = new Popup(false)
            {
                Content = frameMemberView,
                Padding = new Thickness(20),
                CloseWhenBackgroundIsClicked = false,
            };

            boardPopup.Appearing += (sd, er) =>
            {
                // Runs the caller's hook each time the popup appears.
                if (DialogAppearing != null)
                    DialogAppearing();
            };
            boardPopup.Disappearing += (sd, er) =>
            {
                // Clears the reentry guard however the popup is closed, so the next call can open
                // a new picker.
                IsSupplierChooseOpening = false;
            };

            await PopupNavigation.Instance.PushAsync(boardPopup);

            // Waits until the close image or a selection completes the task.
            return await tcs.Task;
        }
    }
}
