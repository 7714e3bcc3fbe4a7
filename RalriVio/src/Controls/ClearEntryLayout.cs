/*
 * Wraps a read-only entry and a clear icon into one field that reports taps instead of accepting
 * typing. A transparent overlay covers the entry except its right edge. A tap on the text area
 * raises Touch through TouchAction, while the uncovered clear icon raises Clear, and the consumer
 * decides what each means. Text and PlaceHolder are copied one way into the inner entry by their
 * change handlers, and the Text handler also recomputes the icon's visibility.
 */
using System;
using Xamarin.Forms;

namespace RalriVio.Controls
{
    public class ClearEntryLayout : StackLayout
    {
        /// <summary>
        /// Created once in the constructor; the property change handlers write through them.
        /// </summary>
        public readonly EntryValid entry;
        public readonly Image imgClear;

        /// <summary>
        /// One callback serves both kinds of tap. While it is null, taps are ignored.
        /// </summary>
        public System.Action<ActionType> TouchAction;
        public void OnTouchAction(ActionType e)
        {
            TouchAction?.Invoke(e);
        }
        /// <summary>
        /// Because Default and Showing equal Touch, a switch on this enum can use only one of the
        /// three as a case label.
        /// </summary>
        public enum ActionType
        {
            Touch,
            Clear,
            // other names the pickers use for a tap on the field
            Default = Touch,
            Showing = Touch
        }

        bool _IsClearButtonVisible = false;
        /// <summary>
        /// Setting this does not show or hide the icon by itself. The icon is recomputed only when
        /// Text changes, so this must be set before Text is assigned.
        /// </summary>
        public bool IsClearButtonVisible
        {
            get => _IsClearButtonVisible;
            set
            {
                _IsClearButtonVisible = value;
                OnPropertyChanged(nameof(IsClearButtonVisible));
            }
        }

        public static readonly BindableProperty PlaceHolderProperty =
            BindableProperty.Create(
                propertyName: "PlaceHolder",
                returnType: typeof(string),
                declaringType: typeof(ClearEntryLayout),
                defaultValue: null,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var b = bindable as ClearEntryLayout;
                    if (b != null) b.entry.Placeholder = (string)newValue;
                });

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(
                propertyName: "Text",
                returnType: typeof(string),
                declaringType: typeof(ClearEntryLayout),
                defaultValue: null,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var b = bindable as ClearEntryLayout;
                    if (b != null)
                    {
                        b.entry.Text = newValue?.ToString();
                        // Example: with IsClearButtonVisible true, Text "abc" shows the icon and
                        // Text "  " hides it. The same result is copied to the entry's
                        // IsClearBtnVisible.
                        b.entry.IsClearBtnVisible = b.imgClear.IsVisible = b.IsClearButtonVisible && !string.IsNullOrWhiteSpace(b.entry.Text);
                    }
                });

        public string PlaceHolder
        {
            get { return (string)GetValue(PlaceHolderProperty); }
            set { SetValue(PlaceHolderProperty, value); }
        }
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public ClearEntryLayout()

        {
            entry = new EntryValid()
            {
                IsReadOnly = true,
                IsClearBtnVisible = false,
            };
            // Starts hidden until a Text change decides otherwise.
            imgClear = new Image() { Source = "uncheck.png", WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.End, Margin = new Thickness(0, 5, 11, 5), BackgroundColor = Color.White, IsVisible = false };
            imgClear.Effects.Add(new TintImageEffect() { TintColor = Color.Black });
            var imgClearTap = new TapGestureRecognizer();
            imgClearTap.Tapped += (sd, er) =>
            {
                OnTouchAction(ActionType.Clear);
            };
            imgClear.GestureRecognizers.Add(imgClearTap);

            var gridlayout = new Grid
            {
                Children = {
                     entry,
                     imgClear
                }
            };


            // The 45 right margin stops the overlay short of the clear icon, which spans 41 from
            // the edge (30 wide plus an 11 right margin), so taps there reach the icon.
            var outerlayout = new StackLayout()
            {
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 45, 0)
            };
            var outertapgesture = new TapGestureRecognizer();
            outertapgesture.Tapped += (sd, er) =>
            {
                OnTouchAction(ActionType.Touch);
            };
            outerlayout.GestureRecognizers.Add(outertapgesture);


            // Later Grid children draw on top, so the overlay sits above the entry and catches
            // taps on the field.
            var layout = new Grid()
            {
                Children = {
                    gridlayout,outerlayout
                }
            };

            Children.Add(layout);

        }
    }
}
