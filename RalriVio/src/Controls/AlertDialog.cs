/*
 * Builds modal popups in code and shows them through Rg.Plugins.Popup's PopupNavigation. They
 * include a text prompt, a loading indicator, and error, confirmation, warning, information and
 * free-form message dialogs. Each dialog method builds its Xamarin.Forms views, starts pushing a
 * Popup page without awaiting the push, and returns the Task of a TaskCompletionSource. A button
 * or tap handler later pops the page and completes that source, so callers await the user's
 * answer: the entered text or null for the prompt, true or false for the message dialogs.
 * ShowInput and ShowConfirmationDialog keep their completion sources in public static fields,
 * while the other dialogs use locals. ShowLoading and HideLoading work as a pair and share one
 * static label whose text UpadateLoadingText changes.
 */
using RalriVio.Models;
using RalriVio.Resources;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RalriVio.Controls
{
    /// <summary>
    /// Every member is static, so callers never create an instance; the only state carried between
    /// calls is held in the three static fields below.
    /// </summary>
    public class AlertDialog
    {
        /// <summary>
        /// Holds the completion source of the most recent ShowInput call. Each call replaces it,
        /// and the prompt's handlers read the field only when they fire, so they complete whichever
        /// source is stored at that moment. A null result means the prompt was cancelled.
        /// </summary>
        public static TaskCompletionSource<string> tcs = null;
        /// <summary>
        /// Completion source of the most recent ShowConfirmationDialog call. As with tcs, it is
        /// replaced on each call and read by the Yes, No and icon handlers only when they run.
        /// </summary>
        public static TaskCompletionSource<bool> confirmation_tcs = null;
        /// <summary>
        /// One label instance reused by every loading popup. Because it lives in a field,
        /// UpadateLoadingText can change the caption of the visible indicator without holding a
        /// reference to the popup page.
        /// </summary>
        static Label LoadingLabel = new Label { HorizontalOptions = LayoutOptions.CenterAndExpand };

        /// <summary>
        /// Shows a text prompt and returns a task with the entry's text when OK is accepted, or
        /// null on Cancel or on a background tap when cancelable is true. If validation is given,
        /// OK awaits it and keeps the popup open while the returned Validity is not valid.
        /// validateText, when not null, replaces the OK caption and hides Cancel while validation
        /// runs.
        /// </summary>
        public static Task<string> ShowInput(string title, string text = "", bool ispassword = false, bool cancelable = true, Func<string, Task<Validity>> validation = null, string validateText = null)
        {
            // A new source is created for each call and overwrites the previous one in the static
            // field; the returned Task belongs to this new source.
            tcs = new TaskCompletionSource<string>();

            var titleLbl = new Label
            {
                Text = title,
                HorizontalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold
            };
            // The entry starts with the supplied text, and IsPassword masks what is typed when
            // ispassword is true.
            var txtInput = new MyCustomEntry
            {
                Text = text,
                WidthRequest = 200,
                IsPassword = ispassword
            };
            // Stays hidden until a validation fails; it then shows that Validity's errMsg in red
            // under the entry.
            var lblErr = new Label { HorizontalOptions = LayoutOptions.Center, IsVisible = false, TextColor = Color.Red };
            var btnCancel = new MyButton
            {
                Text = AppResources.Cancel,
                TextColor = Color.White,
                BackgroundColor = Color.DarkGray,
                WidthRequest = 100,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 40,
                CornerRadius = 20
            };
            // Pops the prompt first and then completes with null, so an awaiting caller resumes
            // only after PopAsync has finished. TrySetResult ignores a second completion of a
            // source that is already done instead of throwing.
            btnCancel.Clicked += async (s, e) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
                tcs.TrySetResult(null);
            };
            var btnOk = new MyButton
            {
                Style = (Style)Application.Current.Resources["OkButton"],
                Text = AppResources.OK,
                WidthRequest = 100,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 40,
            };
            // Without validation, OK pops and returns the text at once. With validation, it locks
            // the buttons, yields briefly, awaits the validator, unlocks, and then either shows
            // the error and stays open or pops and returns the text.
            btnOk.Clicked += async (s, e) =>
            {
                if (validation != null)
                {
                    // These changes are queued on the main thread. Disabling OK stops repeated
                    // clicks from starting a second validation while one is being awaited. When
                    // validateText is set, the caption change and hidden Cancel keep the user from
                    // dismissing mid-check.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (validateText != null)
                        {
                            btnOk.Text = validateText;
                            btnCancel.IsVisible = false;
                        }

                        btnOk.IsEnabled = false;
                        lblErr.IsVisible = false;

                    });
                    // BeginInvokeOnMainThread only queues the update above. This await gives the
                    // queue time to apply and draw it before the validator starts: 300 ms on iOS,
                    // 100 ms on other platforms.
                    if (Device.RuntimePlatform == "iOS")
                    {
                        await Task.Delay(300); //Show the Loading (Data Validation)...
                    }
                    else
                    {
                        await Task.Delay(100); //Show the Loading (Data Validation)...
                    }

                    // The validator receives the entry's text as it is at the moment of the click,
                    // and its Validity result decides whether the popup closes.
                    var validity = await validation(txtInput.Text);
                    // The caption, Cancel visibility and OK enabled state are restored whatever
                    // the outcome, so after a failure the user can edit the text and press OK
                    // again or cancel.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (validateText != null)
                        {
                            btnOk.Text = AppResources.OK;
                            btnCancel.IsVisible = true;
                        }
                        btnOk.IsEnabled = true;
                    });
                    // On failure the entry gets focus again and the error text is shown. The
                    // handler returns without popping or completing, so the caller's task stays
                    // pending until a later OK succeeds or the prompt is cancelled.
                    if (!validity.isValid)
                    {
                        txtInput.Focus();
                        lblErr.IsVisible = true;
                        lblErr.Text = validity.errMsg;
                        return;
                    }
                    else
                    {
                        // On success any earlier error text is cleared and the label is hidden
                        // before the popup closes.
                        lblErr.Text = "";
                        lblErr.IsVisible = false;
                    }
                }

                // Pops first and then completes with the entry text. With a validator, this is the
                // text that just passed validation.
                await PopupNavigation.Instance.PopAsync(true);
                tcs.TrySetResult(txtInput.Text);
            };

            // The row starts with OK only. When cancelable is true, Cancel is inserted at index 0
            // so it sits to the left of OK; otherwise Cancel is never placed on screen.
            var btnNew = new StackLayout
            {
                Children = { btnOk },
                Orientation = StackOrientation.Horizontal
            };

            if (cancelable)
            {
                btnNew.Children.Insert(0, btnCancel);
            }

            // A white rounded card with the title, entry, error label and button row stacked
            // vertically, centred in the popup.
            var mainLayout = new Frame
            {
                Content = new StackLayout
                {
                    Children = { titleLbl, txtInput, lblErr, btnNew },
                    Orientation = StackOrientation.Vertical
                },
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White,
                Padding = new Thickness(10),
                CornerRadius = 5
            };

            // cancelable is passed to the Popup constructor and also sets
            // CloseWhenBackgroundIsClicked, so with cancelable false a tap outside the card does
            // not close the prompt.
            var page = new Popup(cancelable)
            {
                Content = mainLayout,
                CloseWhenBackgroundIsClicked = cancelable
            };
            // Waits 80 ms after the page starts appearing before focusing the entry, so the focus
            // request is made once the popup is on screen rather than during its push.
            page.Appearing += async (s, e) =>
            {
                await Task.Delay(80);
                txtInput.Focus();
            };
            page.Disappearing += (s, e) =>
            {
            };
            // Does not pop the page itself; closing on a background tap comes from
            // CloseWhenBackgroundIsClicked. The handler only completes the task with null, and
            // does nothing when cancelable is false.
            page.BackgroundClicked += (s, e) =>
            {
                if (!cancelable) return;
                tcs.TrySetResult(null);
            };
            // The push is started but not awaited. The method returns the task at once, so the
            // caller waits for the user's answer rather than for the push animation.
            PopupNavigation.Instance.PushAsync(page, false);

            return tcs.Task;
        }
        /// <summary>
        /// Changes the caption of the shared loading label. It affects the loading popup that is
        /// currently shown, because ShowLoading overwrites the text each time it opens a new one.
        /// </summary>
        public static void UpadateLoadingText(string text) => LoadingLabel.Text = text;
        /// <summary>
        /// Shows a spinner beside the shared label. Unlike the dialogs, it awaits the push, so the
        /// returned task finishes once the popup has been pushed. There is no completion source;
        /// the popup stays until HideLoading pops it.
        /// </summary>
        public static async Task ShowLoading(string text = "")
        {
            var ai = new ActivityIndicator { IsRunning = true };
            // Resets the shared label's text each time, so text set through UpadateLoadingText for
            // an earlier indicator does not carry over. With the default empty text, only the
            // spinner shows.
            LoadingLabel.Text = text;

            var mainLayout = new Frame
            {
                Content = new StackLayout
                {
                    Children = { ai, LoadingLabel },
                    Orientation = StackOrientation.Horizontal
                },
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White,
                Padding = new Thickness(10),
                CornerRadius = 5
            };

            // Passing false and turning off background closing means a tap outside cannot dismiss
            // the indicator; only a pop from code removes it.
            var page = new Popup(false)
            {
                Content = mainLayout,
                CloseWhenBackgroundIsClicked = false
            };
            page.Disappearing += (s, e) =>
            {
            };
            await PopupNavigation.Instance.PushAsync(page, false);
        }
        /// <summary>
        /// Pops the topmost popup if the stack has any, and does nothing on an empty stack. It does
        /// not check which popup is on top, so if a dialog was pushed above the loading indicator,
        /// that dialog is the one removed.
        /// </summary>
        public static async Task HideLoading()
        {
            if (PopupNavigation.Instance.PopupStack.Count > 0)
                await PopupNavigation.Instance.PopAsync(true);
        }
        /// <summary>
        /// Shows an error card with an icon circle, a title, a scrollable message and buttons. The
        /// task completes true on the accept button or a tap on the icon, and false on the cancel
        /// button, which appears only when cancel is not null. accept defaults to
        /// AppResources.ErrorDialogOk. Each call uses its own local source, so separate error
        /// dialogs never complete each other's tasks.
        /// </summary>
        public static Task<bool> ShowErrorDialog(string text = "", string accept = null, string cancel = null)
        {
            TaskCompletionSource<bool> error_tcs = new TaskCompletionSource<bool>();
            // Shared by this dialog's three handlers. A second tap while the first PopAsync is
            // still awaited returns at once. For example, a double tap on OK pops once and sets
            // one result, instead of calling PopAsync twice and removing a popup underneath.
            bool isBusy = false;
            accept = accept ?? AppResources.ErrorDialogOk;

            // A 40 by 40 icon tinted white through TintImageEffect, drawn on the error-coloured
            // circle.
            var button = new Image { Source = "uncheck.png", WidthRequest = 40, HeightRequest = 40 };
            button.Effects.Add(new TintImageEffect { TintColor = Color.White });
            // The icon is 40 wide with 10 padding on each side, so the frame is 60 wide, and
            // CornerRadius 30 makes it a circle. The -30 top margin pulls it upward so that,
            // layered in the same grid cell after the card, it overlaps the card's top edge.
            var circle = new Frame
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        button
                    }
                },
                Padding = (Thickness)10,
                CornerRadius = 30,
                BackgroundColor = (Color)Application.Current.Resources["ErrorColor"],
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0, -30, 0, 30)
            };
            // Tapping the icon circle behaves like the accept button and completes the task with
            // true.
            var circleTap = new TapGestureRecognizer();
            circleTap.Tapped += async (sd, er) =>
                {
                    if (isBusy) return;
                    isBusy = true;
                    await PopupNavigation.Instance.PopAsync(true);
                    error_tcs.TrySetResult(true);
                    isBusy = false;
                };
            circle.GestureRecognizers.Add(circleTap);
            // The 30 top margin leaves room for the part of the circle that overlaps the card, and
            // the -5 bottom margin pulls the message closer to the title.
            var titleLbl = new Label
            {
                Text = AppResources.CriticalMessage + "!",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontAttributes = FontAttributes.Bold,
                FontSize = 28,
                TextColor = (Color)Application.Current.Resources["ErrorColor"],
                Margin = new Thickness(0, 30, 0, -5)
            };
            var msgLbl = new Label
            {
                Text = text,
                LineBreakMode = LineBreakMode.WordWrap,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 15,
                TextColor = Color.Black,
            };
            // Wrapping the message in a ScrollView lets long error text scroll inside the card.
            var scrollViewH = new ScrollView
            {
                Content = msgLbl,
                Margin = new Thickness(0, 20, 0, 0)
            };
            // The accept button takes its look from the "CustomButton" style and its colour from
            // the "ErrorColor" resource; its caption is accept or the default set above.
            var okBtn = new MyButton
            {
                Style = (Style)Application.Current.Resources["CustomButton"],
                BackgroundColor = (Color)Application.Current.Resources["ErrorColor"],
                Text = accept
            };
            okBtn.Clicked += async (s, e) =>
            {
                if (isBusy) return;
                isBusy = true;
                await PopupNavigation.Instance.PopAsync(true);
                error_tcs.TrySetResult(true);
                isBusy = false;
            };
            // The frame gives the button rounded corners of radius 20 and the same background
            // colour as the button.
            var okBtnFrame = new Frame
            {
                Content = okBtn,
                Padding = 0,
                CornerRadius = 20,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 20, 0, 0),
                BackgroundColor = (Color)Application.Current.Resources["ErrorColor"]
            };
            // When cancel is null, both this button and its frame are hidden, which leaves only a
            // true result reachable.
            var cancelBtn = new MyButton
            {
                Style = (Style)Application.Current.Resources["CustomButton"],
                BackgroundColor = Color.Gray,
                Text = cancel,
                IsVisible = cancel != null
            };
            cancelBtn.Clicked += async (s, e) =>
            {
                if (isBusy) return;
                isBusy = true;
                await PopupNavigation.Instance.PopAsync(true);
                error_tcs.TrySetResult(false);
                isBusy = false;
            };
            var cancelBtnFrame = new Frame
            {
                Content = cancelBtn,
                Padding = 0,
                CornerRadius = 20,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 50, 0, 0),
                BackgroundColor = Color.Gray,
                IsVisible = cancel != null
            };

            // Cancel sits on the left and OK on the right. With cancel hidden, the OK frame is the
            // only visible child and takes the row.
            var modalBtnsRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    cancelBtnFrame,
                    okBtnFrame
                },
                Padding = (Thickness)0
            };

            var modal = new Frame
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        titleLbl,
                        scrollViewH,
                        modalBtnsRow
                    },
                    Spacing = 0
                },
                BackgroundColor = Color.White,
                Padding = new Thickness(20),
                CornerRadius = 10,
                IsClippedToBounds = true
            };

            // A single 300-wide column fixes the dialog's width. The card and the circle share
            // cell 0,0, and the circle, added last, is drawn on top.
            var modalGrid = new Grid
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition{Width = 300}
                },
                Children = { modal, circle }
            };

            // The popup is built with false and background closing is turned off, so only the
            // buttons or the icon dismiss it.
            var page = new Popup(false)
            {
                Content = new StackLayout
                {
                    Children = { modalGrid }
                },
                CloseWhenBackgroundIsClicked = false
            };

            page.Appearing += async (s, e) =>
            {
                await Task.Delay(100);
            };
            page.BackgroundClicked += (s, e) =>
            {
            };

            // The push is not awaited; the caller gets the task straight away and resumes only
            // when a button or the icon completes it.
            PopupNavigation.Instance.PushAsync(page, false);

            return error_tcs.Task;
        }
        /// <summary>
        /// Yes/No confirmation with the same icon-over-card layout in the "Primary" colour. Yes or
        /// an icon tap gives true and No gives false. The source is stored in the static
        /// confirmation_tcs field, which the handlers read when they run.
        /// </summary>
        public static Task<bool> ShowConfirmationDialog(string text = "")
        {
            // Overwrites the field with a fresh source each call; the task returned at the end
            // belongs to this source.
            confirmation_tcs = new TaskCompletionSource<bool>();
            bool isBusy = false;

            // Checkmark icon tinted white to stand out on the "Primary"-coloured circle.
            var button = new Image { Source = "checked.png", WidthRequest = 40, HeightRequest = 40 };
            button.Effects.Add(new TintImageEffect { TintColor = Color.White });
            var circle = new Frame
            {
                Content = new StackLayout
                {
                    Children =
                {
                    button
                }
                },
                Padding = (Thickness)10,
                CornerRadius = 30,
                BackgroundColor = (Color)Application.Current.Resources["Primary"],
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0, -30, 0, 30)
            };
            // As in the error dialog, tapping the circle counts as a positive answer and sets
            // true.
            var circleTap = new TapGestureRecognizer();
            circleTap.Tapped += async (sd, er) =>
                {
                    if (isBusy) return;
                    isBusy = true;
                    await PopupNavigation.Instance.PopAsync(true);
                    confirmation_tcs.TrySetResult(true);
                    isBusy = false;
                };
            circle.GestureRecognizers.Add(circleTap);
            var titleLbl = new Label
            {
                Text = AppResources.ConfirmationMessage,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontAttributes = FontAttributes.Bold,
                FontSize = 28,
                TextColor = (Color)Application.Current.Resources["Primary"],
                Margin = new Thickness(0, 30, 0, -5)
            };
            // Unlike the error, warning and information dialogs, the message is not wrapped in a
            // ScrollView here, so long text makes the card taller. The 20 top margin is set on the
            // label itself.
            var msgLbl = new Label
            {
                Text = text,
                LineBreakMode = LineBreakMode.WordWrap,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 15,
                TextColor = Color.Black,
                Margin = new Thickness(0, 20, 0, 0)
            };
            // Yes is filled with the "Primary" colour to match the title and circle.
            var yesBtn = new MyButton
            {
                Style = (Style)Application.Current.Resources["CustomButton"],
                BackgroundColor = (Color)Application.Current.Resources["Primary"],
                Text = AppResources.Yes
            };
            // The isBusy flag blocks a second answer while the pop is awaited; the pop finishes
            // before the answer is set.
            yesBtn.Clicked += async (s, e) =>
            {
                if (isBusy) return;
                isBusy = true;
                await PopupNavigation.Instance.PopAsync(true);
                confirmation_tcs.TrySetResult(true);
                isBusy = false;
            };
            var yesBtnFrame = new Frame
            {
                Content = yesBtn,
                Padding = 0,
                CornerRadius = 20,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = (Color)Application.Current.Resources["Primary"]
            };
            // No is grey and sets false, which tells the caller the user declined.
            var noBtn = new MyButton
            {
                Style = (Style)Application.Current.Resources["CustomButton"],
                BackgroundColor = Color.Gray,
                Text = AppResources.No
            };
            noBtn.Clicked += async (s, e) =>
            {
                if (isBusy) return;
                isBusy = true;
                await PopupNavigation.Instance.PopAsync(true);
                confirmation_tcs.TrySetResult(false);
                isBusy = false;
            };
            var noBtnFrame = new Frame
            {
                Content = noBtn,
                Padding = 0,
                CornerRadius = 20,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Gray
            };

            // No is on the left and Yes on the right, and both frames expand to share the row's
            // width.
            var modalBtnsRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    noBtnFrame,
                    yesBtnFrame
                },
                Margin = new Thickness(0, 20, 0, 0),
            };

            var modal = new Frame
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        titleLbl,
                        msgLbl,
                        modalBtnsRow
                    },
                    Spacing = 0
                },
                BackgroundColor = Color.White,
                Padding = new Thickness(20),
                CornerRadius = 10,
                IsClippedToBounds = true
            };

            // The same 300-wide single-cell grid layers the circle above the card.
            var modalGrid = new Grid
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition{Width = 300}
                },
                Children = { modal, circle }
            };

            // Background taps do not close the confirmation, so the task completes only from Yes,
            // No or the icon.
            var page = new Popup(false)
            {
                Content = new StackLayout
                {
                    Children = { modalGrid }
                },
                CloseWhenBackgroundIsClicked = false
            };

            page.Appearing += async (s, e) =>
            {
                await Task.Delay(100);
            };
            page.BackgroundClicked += (s, e) =>
            {
            };

            // Not awaited; the confirmation's task is returned at once.
            PopupNavigation.Instance.PushAsync(page, false);

            return confirmation_tcs.Task;
        }
        /// <summary>
        /// Warning card with one accept button, which defaults to AppResources.ErrorDialogOk. The
        /// task completes only with true, from the button or an icon tap; there is no path in this
        /// method that sets false.
        /// </summary>
        public static Task<bool> ShowWarningDialog(string text = "", string accept = null)
        {
            TaskCompletionSource<bool> warning_tcs = new TaskCompletionSource<bool>();
            bool isBusy = false;
            accept = accept ?? AppResources.ErrorDialogOk;

            // Unlike the other dialogs' icons, this image has no TintImageEffect, so it keeps its
            // own colours on the "WarningColor" circle.
            var button = new Image { Source = "warning.png", WidthRequest = 40, HeightRequest = 40 };
            var circle = new Frame
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        button
                    }
                },
                Padding = (Thickness)10,
                CornerRadius = 30,
                BackgroundColor = (Color)Application.Current.Resources["WarningColor"],
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0, -30, 0, 30)
            };
            // An icon tap acts like the accept button and is guarded by the same isBusy flag.
            var circleTap = new TapGestureRecognizer();
            circleTap.Tapped += async (sd, er) =>
                {
                    if (isBusy) return;
                    isBusy = true;
                    await PopupNavigation.Instance.PopAsync(true);
                    warning_tcs.TrySetResult(true);
                    isBusy = false;
                };
            circle.GestureRecognizers.Add(circleTap);
            var titleLbl = new Label
            {
                Text = AppResources.WarningMessage + "!",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontAttributes = FontAttributes.Bold,
                FontSize = 28,
                TextColor = (Color)Application.Current.Resources["WarningColor"],
                Margin = new Thickness(0, 30, 0, -5)
            };
            var msgLbl = new Label
            {
                Text = text,
                LineBreakMode = LineBreakMode.WordWrap,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 15,
                TextColor = Color.Black,
            };
            // Long warning text scrolls inside the card instead of stretching it.
            var scrollViewH = new ScrollView
            {
                Content = msgLbl,
                Margin = new Thickness(0, 20, 0, 0)
            };
            var okBtn = new MyButton
            {
                Style = (Style)Application.Current.Resources["CustomButton"],
                BackgroundColor = (Color)Application.Current.Resources["WarningColor"],
                Text = accept
            };
            // Pops first and then completes with true, the only result this dialog can produce.
            okBtn.Clicked += async (s, e) =>
            {
                if (isBusy) return;
                isBusy = true;
                await PopupNavigation.Instance.PopAsync(true);
                warning_tcs.TrySetResult(true);
                isBusy = false;
            };
            var okBtnFrame = new Frame
            {
                Content = okBtn,
                Padding = 0,
                CornerRadius = 20,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 20, 0, 0),
                BackgroundColor = (Color)Application.Current.Resources["WarningColor"]
            };

            // The row uses the default vertical orientation because it holds only the accept
            // frame.
            var modalBtnsRow = new StackLayout
            {
                Children =
                {
                    okBtnFrame
                },
                Padding = (Thickness)0
            };

            var modal = new Frame
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        titleLbl,
                        scrollViewH,
                        modalBtnsRow
                    },
                    Spacing = 0
                },
                BackgroundColor = Color.White,
                Padding = new Thickness(20),
                CornerRadius = 10,
                IsClippedToBounds = true
            };

            // The 300-wide single-cell grid again places the circle over the card's top edge.
            var modalGrid = new Grid
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition{Width = 300}
                },
                Children = { modal, circle }
            };

            // Background closing is off, so the warning stays until the button or the icon is
            // tapped.
            var page = new Popup(false)
            {
                Content = new StackLayout { Children = { modalGrid } },
                CloseWhenBackgroundIsClicked = false
            };

            page.Appearing += async (s, e) =>
            {
                await Task.Delay(100);
            };
            page.BackgroundClicked += (s, e) =>
            {
            };

            // Starts the push without waiting and hands back the warning task.
            PopupNavigation.Instance.PushAsync(page, false);

            return warning_tcs.Task;
        }
        /// <summary>
        /// Information card in the "InformationColor" colour. Accept or an icon tap gives true, and
        /// the optional cancel button gives false. It follows the error dialog's flow with its own
        /// local source and isBusy flag.
        /// </summary>
        public static Task<bool> ShowInformationDialog(string text = "", string accept = null, string cancel = null)
        {
            TaskCompletionSource<bool> info_tcs = new TaskCompletionSource<bool>();
            bool isBusy = false;
            accept = accept ?? AppResources.ErrorDialogOk;

            // Information icon tinted white for contrast on the coloured circle.
            var button = new Image { Source = "information.png", WidthRequest = 40, HeightRequest = 40 };
            button.Effects.Add(new TintImageEffect { TintColor = Color.White });
            var circle = new Frame
            {
                Content = new StackLayout
                {
                    Children =
                {
                    button
                }
                },
                Padding = (Thickness)10,
                CornerRadius = 30,
                BackgroundColor = (Color)Application.Current.Resources["InformationColor"],
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0, -30, 0, 30)
            };
            // Tapping the icon circle confirms the dialog with true.
            var circleTap = new TapGestureRecognizer();
            circleTap.Tapped += async (sd, er) =>
                {
                    if (isBusy) return;
                    isBusy = true;
                    await PopupNavigation.Instance.PopAsync(true);
                    info_tcs.TrySetResult(true);
                    isBusy = false;
                };
            circle.GestureRecognizers.Add(circleTap);
            var titleLbl = new Label
            {
                Text = AppResources.InformationMessage,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontAttributes = FontAttributes.Bold,
                FontSize = 28,
                TextColor = (Color)Application.Current.Resources["InformationColor"],
                Margin = new Thickness(0, 30, 0, -5)
            };
            var msgLbl = new Label
            {
                Text = text,
                LineBreakMode = LineBreakMode.WordWrap,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 15,
                TextColor = Color.Black,
            };
            // Scrollable message area so long information text stays inside the card.
            var scrollViewH = new ScrollView
            {
                Content = msgLbl,
                Margin = new Thickness(0, 20, 0, 0)
            };
            var okBtn = new MyButton
            {
                Style = (Style)Application.Current.Resources["CustomButton"],
                BackgroundColor = (Color)Application.Current.Resources["InformationColor"],
                Text = accept,
            };
            okBtn.Clicked += async (s, e) =>
            {
                if (isBusy) return;
                isBusy = true;
                await PopupNavigation.Instance.PopAsync(true);
                info_tcs.TrySetResult(true);
                isBusy = false;
            };
            // Unlike the error dialog's OK frame, this one has no top margin; the row's own 20
            // margin provides the spacing.
            var okBtnFrame = new Frame
            {
                Content = okBtn,
                Padding = 0,
                CornerRadius = 20,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = (Color)Application.Current.Resources["InformationColor"]
            };
            // Both this button and its frame are hidden when cancel is null, leaving only the
            // accept button.
            var cancelBtn = new MyButton
            {
                Style = (Style)Application.Current.Resources["CustomButton"],
                BackgroundColor = Color.Gray,
                Text = cancel,
                IsVisible = cancel != null
            };
            cancelBtn.Clicked += async (s, e) =>
            {
                if (isBusy) return;
                isBusy = true;
                await PopupNavigation.Instance.PopAsync(true);
                info_tcs.TrySetResult(false);
                isBusy = false;
            };
            var cancelBtnFrame = new Frame
            {
                Content = cancelBtn,
                Padding = 0,
                CornerRadius = 20,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Gray,
                IsVisible = cancel != null
            };

            // Cancel is on the left and accept on the right, with a 20 top margin on the row.
            var modalBtnsRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    cancelBtnFrame,
                    okBtnFrame
                },
                Margin = new Thickness(0, 20, 0, 0),
                Padding = (Thickness)0
            };

            var modal = new Frame
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        titleLbl,
                        scrollViewH,
                        modalBtnsRow
                    },
                    Spacing = 0
                },
                BackgroundColor = Color.White,
                Padding = new Thickness(20),
                CornerRadius = 10,
                IsClippedToBounds = true
            };

            // The card and circle are layered in one fixed 300-wide column, as in the other icon
            // dialogs.
            var modalGrid = new Grid
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition{Width = 300}
                },
                Children = { modal, circle }
            };

            var page = new Popup(false)
            {
                Content = new StackLayout
                {
                    Children = { modalGrid }
                },
                CloseWhenBackgroundIsClicked = false
            };

            page.Appearing += async (s, e) =>
            {
                await Task.Delay(100);
            };
            page.BackgroundClicked += (s, e) =>
            {
            };

            // The push is not awaited, and the information task is returned at once.
            PopupNavigation.Instance.PushAsync(page, false);

            return info_tcs.Task;
        }
        /// <summary>
        /// A plain message card with no icon or title. The task completes true on the accept button
        /// and false on the cancel button. Each button is added only when its text is not null,
        /// empty or whitespace. If both are blank the card has no button, and since background taps
        /// are ignored, nothing in this method completes the task.
        /// </summary>
        public static Task<bool> ShowCustomDialog(string text, string accept, string cancel = null)
        {
            TaskCompletionSource<bool> plane_tcs = new TaskCompletionSource<bool>();
            // Keeps a quick second click from popping twice while the first pop is still awaited.
            bool isBusy = false;

            // The text is left-aligned, unlike the centred messages in the other dialogs.
            var msgLbl = new Label
            {
                Text = text,
                LineBreakMode = LineBreakMode.WordWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = 15,
                TextColor = Color.Black,
            };
            // No top margin here, because no title sits above the message.
            var scrollViewH = new ScrollView
            {
                Content = msgLbl
            };
            var okBtn = new MyButton
            {
                Style = (Style)Application.Current.Resources["CustomButton"],
                BackgroundColor = (Color)Application.Current.Resources["Primary"],
                Text = accept
            };
            okBtn.Clicked += async (s, e) =>
            {
                if (isBusy) return;
                isBusy = true;
                // Pops before setting true, so the caller resumes only after the card is gone.
                await PopupNavigation.Instance.PopAsync(true);
                plane_tcs.TrySetResult(true);
                isBusy = false;
            };
            var okBtnFrame = new Frame
            {
                Content = okBtn,
                Padding = 0,
                CornerRadius = 20,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 20, 0, 0),
                BackgroundColor = (Color)Application.Current.Resources["Primary"]
            };
            var cancelBtn = new MyButton
            {
                Style = (Style)Application.Current.Resources["CustomButton"],
                BackgroundColor = Color.Gray,
                Text = cancel,
            };
            cancelBtn.Clicked += async (s, e) =>
            {
                if (isBusy) return;
                isBusy = true;
                // Cancel pops and then completes with false.
                await PopupNavigation.Instance.PopAsync(true);
                plane_tcs.TrySetResult(false);
                isBusy = false;
            };
            var cancelBtnFrame = new Frame
            {
                Content = cancelBtn,
                Padding = 0,
                CornerRadius = 20,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 20, 0, 0),
                BackgroundColor = Color.Gray
            };

            // The row aligns its buttons to the right of the card, and it starts empty so only
            // non-blank captions get a button.
            var btnRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Children = { }
            };
            // Blank cancel text (null, empty or whitespace only) leaves the cancel button out
            // entirely, a stricter check than the null test in the error and information dialogs.
            if (!string.IsNullOrWhiteSpace(cancel))
            {
                btnRow.Children.Add(cancelBtnFrame);
            }
            if (!string.IsNullOrWhiteSpace(accept))
            {
                btnRow.Children.Add(okBtnFrame);
            }

            // With no fixed-width grid, the card fills the screen width minus its 20 margin and is
            // centred vertically.
            var modal = new Frame
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        scrollViewH,
                        btnRow
                    },
                    Spacing = 0
                },
                BackgroundColor = Color.White,
                Padding = 20,
                Margin = 20,
                CornerRadius = 10,
                IsClippedToBounds = true,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // Background closing is off, so only a button present in the row can close this card.
            var page = new Popup(false)
            {
                Content = new StackLayout
                {
                    Children = { modal }
                },
                CloseWhenBackgroundIsClicked = false
            };

            page.Appearing += async (s, e) =>
            {
                await Task.Delay(100);
            };
            page.BackgroundClicked += (s, e) =>
            {
            };

            // The push is not awaited, and the caller receives the task immediately.
            PopupNavigation.Instance.PushAsync(page, false);

            return plane_tcs.Task;
        }
    }
}
