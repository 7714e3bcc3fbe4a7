/*
 * Shows one sync job as a row: the name on the left, an optional "N to sync" count in the middle
 * and, on the right, a spinner or a success or failure icon stacked in the same cell. The
 * SyncCount, SyncName and Status bindable properties push each new value into these views from
 * their change callbacks, and InitStatus switches icon and spinner visibility. Error is a plain
 * property read when the frame is tapped: if the failure icon is showing and Error is not blank,
 * an error dialog displays it.
 */
using RalriVio.Models;
using Xamarin.Forms;

namespace RalriVio.Controls
{
    public class SyncFrame : Frame
    {
        private ActivityIndicator activityIndicator;
        private IconView imgSuccess;
        private Image imgFail;
        private Label lblFrame;
        private Label lblSyncCount;
        private Grid grid;
        /// <summary>
        /// True while a tap is being handled, so taps made while the error dialog is awaited are
        /// ignored rather than opening a second dialog.
        /// </summary>
        private bool IsTappedFrame;

        public static readonly BindableProperty SyncCountProperty = BindableProperty.Create(
            propertyName: "SyncCount",
            returnType: typeof(string),
            declaringType: typeof(SyncFrame),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            validateValue: null,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var control = bindable as SyncFrame;
                // A blank count gives the name both columns 0 and 1 and stops before the count
                // label is placed.
                if (string.IsNullOrWhiteSpace((string)newValue))
                {
                    Grid.SetColumnSpan(control.lblFrame, 2);
                    return;
                }
                // The count label goes into the fixed middle column and the name shrinks to column
                // 0.
                control.grid.Children.Add(control.lblSyncCount, 1, 0);
                Grid.SetColumnSpan(control.lblFrame, 1);
                // A count is written unless it is "0" arriving from null or "0". For example "3"
                // shows "3 to sync", and "0" after "5" shows "0 to sync", so the drop to zero
                // stays visible. "0" from null or "0" gives the name both columns again.
                if ((string)newValue != "0" || ((string)oldValue != "0" && (string)oldValue != null))
				{
                    control.lblSyncCount.Text = $"{(string)newValue} to sync";
                }
                else
                    Grid.SetColumnSpan(control.lblFrame, 2);
            }
        );

        public static readonly BindableProperty NameProperty = BindableProperty.Create(
            propertyName: "SyncName",
            returnType: typeof(string),
            declaringType: typeof(SyncFrame),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            validateValue: null,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var control = bindable as SyncFrame;
                control.lblFrame.Text = (string)newValue;
            }
        );

        /// <summary>
        /// The default None matches the initial state of the views: both icons hidden and the
        /// spinner not running.
        /// </summary>
        public static readonly BindableProperty StatusProperty = BindableProperty.Create(
            propertyName: "Status",
            returnType: typeof(Models.Status),
            declaringType: typeof(SyncFrame),
            defaultValue: Models.Status.None,
            defaultBindingMode: BindingMode.OneWay,
            validateValue: null,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var control = bindable as SyncFrame;
                control.InitStatus((Models.Status)newValue);
            }
        );

        /// <summary>
        /// Not bindable; it has change notification, and the tap handler reads its current value.
        /// </summary>
        private string error;
        public string Error
        {
            get
            {
                return error;
            }
            set
            {
                error = value;
                OnPropertyChanged(nameof(Error));
            }
        }

        public string SyncCount
        {
            get
            {
                return (string)GetValue(SyncCountProperty);
            }
            set
            {
                SetValue(SyncCountProperty, value);
            }
        }

        public string SyncName
        {
            get
            {
                return (string)GetValue(NameProperty);
            }
            set
            {
                SetValue(NameProperty, value);
            }
        }

        public Models.Status Status
        {
            get
            {
                return (Models.Status)GetValue(StatusProperty);
            }
            set
            {
                SetValue(StatusProperty, value);
            }
        }

        public SyncFrame()
        {
            // Columns 0 and 2 share the leftover width equally around a fixed 130-unit middle
            // column that holds the count.
            grid = new Grid { Padding = 10 };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(130) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            lblFrame = new Label
            {
                TextColor = Color.White,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            };

            lblSyncCount = new Label
            {
                TextColor = Color.White,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            }; 

            activityIndicator = new ActivityIndicator
            {
                Color = Color.White,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 35,
                WidthRequest = 35,
                Margin = 0
            };

            imgSuccess = new IconView
            {
                Source = "success.png",
                Foreground = Color.White,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,                
                HeightRequest = 35,
                WidthRequest = 35,
                IsVisible = false
            };

            imgFail = new Image
            {
                Source = "fail.png",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,                
                HeightRequest = 35,
                WidthRequest = 35,
                IsVisible = false
            }; 

            // The name starts across columns 0 and 1 because no count is shown yet. The three
            // status views overlap in column 2, and their visibility decides which one is seen.
            grid.Children.Add(lblFrame, 0 , 0);
            Grid.SetColumnSpan(lblFrame, 2);
            grid.Children.Add(activityIndicator, 2, 0);
            grid.Children.Add(imgSuccess, 2 , 0);
            grid.Children.Add(imgFail, 2, 0);
            Content = grid;
            Padding = 0;

            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += async (s, e) =>
            {
                if (IsTappedFrame)
					return;
				IsTappedFrame = true;
                // Only a failure with a non-blank message opens a dialog; any other tap just
                // clears the flag again.
                if (imgFail.IsVisible && !string.IsNullOrWhiteSpace(Error))
                {
                    await AlertDialog.ShowErrorDialog(Error);
                }
				IsTappedFrame = false;
			};
            GestureRecognizers.Add(tapGesture);
        }

        /// <summary>
        /// Success and Fail only switch their own icon on and leave the spinner as it is, while
        /// NotRunning only stops the spinner. The icons are hidden only by Running or None, and
        /// Running also starts the spinner.
        /// </summary>
        void InitStatus(Models.Status status)
        {
            switch (status)
            { 
                case Models.Status.Success:
                    imgSuccess.IsVisible = true;
                    break;
                case Models.Status.Fail:
                    imgFail.IsVisible = true;
                    break;
                case Models.Status.Running:
                    imgSuccess.IsVisible = false;
                    imgFail.IsVisible = false;
                    activityIndicator.IsRunning = true;
                    break;
                case Models.Status.NotRunning:
                    activityIndicator.IsRunning = false;
                    break;
                case Models.Status.None:
                    imgSuccess.IsVisible = false;
                    imgFail.IsVisible = false;
                    activityIndicator.IsRunning = false;
                    break;
            }            
        }
    }
}
