/*
 * Builds two popup pages in code for the sale voucher entry page: a barcode scanner whose scan
 * results go to Handle_OnScanResult, and a small task menu that offers a new task or links an
 * existing one. Each opener uses a page flag (isTappedScanner, IsTappedTaskPlus) as a re-entry
 * guard, so repeated taps during an awaited push don't stack popups. The flag is cleared as soon
 * as PushAsync returns, not when the popup closes.
 */
using System.Threading.Tasks;
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

namespace RalriVio.Views
{
	public partial class SaleVoucherEntryPage : ContentPage
	{
		private async Task OpenBarcodeScannerPopup()
		{
			// Drops a second tap that arrives while an earlier call is still awaiting PushAsync.
			if (isTappedScanner)
				return;
			isTappedScanner = true;

			var line = new BoxView { Style = (Style)Application.Current.Resources["Line"] };

			var closeImage = new Image { Style = (Style)Application.Current.Resources["ModalCloseImage"] };
			var closeTap = new TapGestureRecognizer();
			closeTap.Tapped += async (sd, er) =>
			{
				await PopupNavigation.Instance.PopAsync(true);
			};
			closeImage.GestureRecognizers.Add(closeTap);

			var header = new StackLayout
			{
				Padding = 10,
				Orientation = StackOrientation.Horizontal
			};
			header.Children.Add(new Label
			{
				Text = "Barcode Scanner",
				FontSize = 18,
				Style = (Style)Application.Current.Resources["BoldTextStyle"]
			});
			header.Children.Add(closeImage);

			var scannerView = new ZXingScannerView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				IsScanning = true
			};
			// Removing the handler before adding it keeps exactly one subscription.
			scannerView.OnScanResult -= Handle_OnScanResult;
			scannerView.OnScanResult += Handle_OnScanResult;
			var overlay = new ZXingDefaultOverlay();

			var scannerGrid = new Grid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			scannerGrid.Children.Add(scannerView);
			// The overlay is added after the scanner view in the same grid cell, so it is drawn on
			// top of the camera view.
			scannerGrid.Children.Add(overlay);

			var frame = new Frame
			{
				Content = new StackLayout
				{
					Children = { header, line, scannerGrid }
				},
				BackgroundColor = Color.White,
				Padding = 0,
				CornerRadius = 5,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			// Tapping the background does not close this popup, so the close image is its dismiss
			// control.
			var popup = new PopupPage
			{
				Content = frame,
				Padding = new Thickness(20),
				BindingContext = this,
				CloseWhenBackgroundIsClicked = false
			};

			await PopupNavigation.Instance.PushAsync(popup, false);
			isTappedScanner = false;
		}

		private async Task OpenTaskMenuPopup()
		{
			if (IsTappedTaskPlus)
				return;
			IsTappedTaskPlus = true;

			var newTaskIcon = new Image
			{
				Source = "uncheck.png",
				WidthRequest = 25,
				HeightRequest = 25,
				Rotation = 45
			};
			newTaskIcon.Effects.Add(new TintImageEffect { TintColor = Color.Black });
			var newTaskLabel = new Label
			{
				Text = AppResources.NewTask,
				Style = (Style)Application.Current.Resources["BoldTextStyle"],
				FontSize = 15,
				Padding = new Thickness(0, 5, 0, 0)
			};
			var newTaskRow = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Children = { newTaskIcon, newTaskLabel },
				Spacing = 5,
				Padding = 0
			};
			// The row is shown only when there is no bad-debt date, invtype is "s" or "r", and the
			// user has Add permission on TaskList. The existing-task row below uses the same rule
			// but checks Edit permission.
			newTaskRow.IsVisible = !VoucherObj.baddebt_date.HasValue
				&& (VoucherObj.invtype == "s" || VoucherObj.invtype == "r")
				&& Functions.IsAccessPermission("TaskList", PermissionStatus.Add, null);
			var newTaskTap = new TapGestureRecognizer();
			newTaskTap.Tapped += async (sd, er) =>
			{
				// The menu is popped first so it doesn't remain over the page navigated to next.
				await PopupNavigation.Instance.PopAsync(true);
				// For example, voucherid 42 gives the route "TaskInfoEntryPage?RefType=<value from
				// GetTaskRefTypeByInvType>&VoucherId=42".
				await Shell.Current.GoToAsync(string.Format("TaskInfoEntryPage?RefType={0}&VoucherId={1}", GetTaskRefTypeByInvType(), VoucherObj.voucherid));
			};
			newTaskRow.GestureRecognizers.Add(newTaskTap);

			var existingTaskIcon = new Image
			{
				Source = "uncheck.png",
				WidthRequest = 25,
				HeightRequest = 25,
				Rotation = 45
			};
			existingTaskIcon.Effects.Add(new TintImageEffect { TintColor = Color.Black });
			var existingTaskLabel = new Label
			{
				Text = AppResources.AddExistingTask,
				Style = (Style)Application.Current.Resources["BoldTextStyle"],
				FontSize = 15,
				Padding = new Thickness(0, 5, 0, 0)
			};
			var existingTaskRow = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Children = { existingTaskIcon, existingTaskLabel },
				Spacing = 5,
				Padding = 0
			};
			existingTaskRow.IsVisible = !VoucherObj.baddebt_date.HasValue
				&& (VoucherObj.invtype == "s" || VoucherObj.invtype == "r")
				&& Functions.IsAccessPermission("TaskList", PermissionStatus.Edit, null);
			var existingTaskTap = new TapGestureRecognizer();
			existingTaskTap.Tapped += async (sd, er) =>
			{
				await PopupNavigation.Instance.PopAsync(true);
				// The voucher's tasks are refreshed only when the existing-tasks popup returns
				// true.
				if (await taskListView.OpenExistingTasksPopup())
					await UpdateTask();
			};
			existingTaskRow.GestureRecognizers.Add(existingTaskTap);

			var menuFrame = new Frame
			{
				Content = new StackLayout
				{
					Children = { newTaskRow, existingTaskRow },
					Spacing = 15,
					Padding = 0
				},
				BackgroundColor = Color.White,
				Padding = 15,
				CornerRadius = 10,
				WidthRequest = 250,
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.End
			};
			// The margin follows the page's TaskMenuThickness property, resolved through the
			// popup's BindingContext. With End alignment on both axes, the menu sits in the
			// bottom-right corner offset by that margin.
			menuFrame.SetBinding(View.MarginProperty, "TaskMenuThickness");

			var popup = new PopupPage
			{
				Content = menuFrame,
				Padding = new Thickness(10),
				BindingContext = this
			};

			// The guard flag is cleared here, so a later tap can open the menu again.
			await PopupNavigation.Instance.PushAsync(popup, false);
			IsTappedTaskPlus = false;
		}
	}
}
