/*
 * Builds a read-only entry that, when tapped, opens a popup list of ItemsSource and writes the
 * chosen item back to SelectedItem. The constructor lays a transparent tap layer over the entry.
 * The tap handler builds a CollectionView inside a Frame on a Rg.Plugins.Popup PopupPage and
 * pushes it. Picking a row sets SelectedItem, whose property callback fills the entry text and
 * raises SelectedItemChanged, and then pops the page. The page's Disappearing handler clears the
 * open flag and raises PopupClosed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Controls
{
    public class MyPicker : StackLayout
    {
        /// <summary>
        /// Set just before the popup is pushed and cleared in its Disappearing handler, so taps
        /// while a popup is showing do not stack a second one.
        /// </summary>
        private bool isModalOpened = false;

        /// <summary>
        /// Shows the selected item's text. It is read-only, so the popup list is the only way to
        /// choose, and its IsEnabled follows IsEnable.
        /// </summary>
        public readonly Entry entry = new Entry() { IsReadOnly = true };

        #region Bindable Properties
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(
                propertyName: nameof(ItemsSource),
                returnType: typeof(IList),
                declaringType: typeof(MyPicker),
                defaultValue: null,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                });
        public IList ItemsSource
        {
            get { return (IList)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public static readonly BindableProperty DisplayMemberProperty =
            BindableProperty.Create(
                propertyName: nameof(DisplayMember),
                returnType: typeof(string),
                declaringType: typeof(MyPicker),
                defaultValue: "",
                defaultBindingMode: BindingMode.TwoWay);
        public string DisplayMember
        {
            get { return (string)GetValue(DisplayMemberProperty); }
            set { SetValue(DisplayMemberProperty, value); }
        }

        public static readonly BindableProperty IsEnableProperty =
            BindableProperty.Create(
                propertyName: nameof(IsEnable),
                returnType: typeof(bool),
                declaringType: typeof(MyPicker),
                defaultValue: true,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    // Copies the value to the inner entry. Entry_Tapped also checks IsEnable, so a
                    // disabled picker opens no popup.
                    var ct = bindable as MyPicker;
                    if (ct is not null)
                    {
                        ct.entry.IsEnabled = (bool)newValue;
                    }
                });
        public bool IsEnable
        {
            get { return (bool)GetValue(IsEnableProperty); }
            set { SetValue(IsEnableProperty, value); }
        }

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(
                propertyName: nameof(SelectedItem),
                returnType: typeof(object),
                declaringType: typeof(MyPicker),
                defaultValue: null,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var ct = bindable as MyPicker;
                    // With no DisplayMember the item's ToString is shown. Otherwise reflection
                    // reads the public property named by DisplayMember: DisplayMember "Name" and
                    // an item whose Name is "Red" give "Red". A null item, or a type without that
                    // property, gives an empty string.
                    if (string.IsNullOrWhiteSpace(ct.DisplayMember) && newValue is not null)
                    {
                        ct.entry.Text = newValue.ToString();
                    }
                    else
                    {
                        ct.entry.Text = newValue?.GetType()?.GetProperty(ct.DisplayMember)?.GetValue(newValue, null)?.ToString() ?? "";
                    }
                    OnSelectedItemChanged(bindable, oldValue, newValue);
                });
        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }
        #endregion

        #region Events
        public event EventHandler<SelectedItemChangedEventArgs> SelectedItemChanged;
        /// <summary>
        /// Raises SelectedItemChanged with the new item; the index argument is always 0, not the
        /// item's position in ItemsSource.
        /// </summary>
        private static void OnSelectedItemChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as MyPicker)?.SelectedItemChanged?.Invoke(
                bindable,
                new SelectedItemChangedEventArgs(newValue, 0));
        }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
        private static void OnSelectionChanged(BindableObject bindable, SelectionChangedEventArgs e)
        {
            (bindable as MyPicker)?.SelectionChanged?.Invoke(bindable, e);
        }

        public event EventHandler<EventArgs> PopupClosed;
        private void OnPopupClosed(BindableObject bindable)
        {
            (bindable as MyPicker)?.PopupClosed?.Invoke(bindable, new EventArgs());
        }
        #endregion

        /// <summary>
        /// Height of one list row; the list and frame heights are multiples of it.
        /// </summary>
        private int lvRowHeight = 45;
        public MyPicker()
        {
            var dataEntry = new StackLayout()
            {
                Children = { entry },
                Spacing = 0,
                Padding = 0,
                IsClippedToBounds = true
            };
            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += Entry_Tapped;
            var tapEvent = new StackLayout()
            {
                BackgroundColor = Color.Transparent,
                GestureRecognizers =
                {
                    tapGesture
                }
            };

            // Both layouts share the grid's single cell. tapEvent is added second and sits above
            // the entry, so taps reach the gesture recognizer instead of the entry.
            var grid = new Grid();
            grid.Children.Add(dataEntry);
            grid.Children.Add(tapEvent);

            Children.Add(grid);
        }

        private async void Entry_Tapped(object sender, EventArgs e)
        {
            if (isModalOpened || !IsEnable) return;

            CollectionView collectionView = new CollectionView()
            {
                SelectionMode = SelectionMode.Single,
                ItemsSource = this.ItemsSource,
                HeightRequest = lvRowHeight * ItemsSource?.Count ?? 0,
                ItemTemplate = new DataTemplate(() =>
                {
                    var stacklayout = new StackLayout()
                    {
                        Padding = new Thickness(0, 0, 0, 20),
                        Orientation = StackOrientation.Horizontal,
                    };
                    var label = new Label()
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"]
                    };
                    // DisplayMember is used as a binding path on each item. When it is blank, the
                    // path "." binds to the item itself, so its ToString is shown.
                    if (!string.IsNullOrWhiteSpace(DisplayMember))
                    {
                        label.SetBinding(Label.TextProperty, DisplayMember);
                    }
                    else
                    {
                        label.SetBinding(Label.TextProperty, ".");
                    }

                    stacklayout.Children.Add(label);

                    return stacklayout;
                })
            };
            collectionView.SelectionChanged += async (sd, er) =>
            {
                // Setting SelectedItem runs its property callback, which updates the entry text
                // and raises SelectedItemChanged. SelectionChanged is then raised with the
                // CollectionView's own event args, and only after that is the popup popped.
                SelectedItem = collectionView.SelectedItem;
                if (string.IsNullOrWhiteSpace(DisplayMember))
                {
                    entry.Text = SelectedItem?.ToString();
                }
                else
                {
                    entry.Text = SelectedItem?.GetType()?.GetProperty(this.DisplayMember)?.GetValue(this.SelectedItem, null)?.ToString() ?? "";
                }
                OnSelectionChanged(this, er);
                await PopupNavigation.Instance.PopAsync();
            };

            var btn_Cancel = new MyButton()
            {
                Style = (Style)Application.Current.Resources["CancelButton"]
            };
            // Cancel pops the popup without touching SelectedItem; the Disappearing handler still
            // runs.
            btn_Cancel.Clicked += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync();
            };
            var btn_Wrapper = new StackLayout()
            {
                Children = { btn_Cancel },
                Margin = new Thickness(0, -20, 0, 0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End
            };

            var frame = new Frame()
            {
                BackgroundColor = Color.White,
                Margin = new Thickness(10),
                Padding = new Thickness(10),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 300,
                HeightRequest = (lvRowHeight * ItemsSource?.Count ?? 0) + 20,
                Content = new StackLayout()
                {
                    Children = { collectionView, btn_Wrapper }
                }
            };

            var modal = new PopupPage()
            {
                Content = frame
            };
            modal.Appearing += async (sd, er) =>
            {
                await Task.Delay(80);
            };
            // Runs when the popup page disappears, after a selection or a Cancel tap alike. It
            // resets the open flag and raises PopupClosed.
            modal.Disappearing += (sd, er) =>
            {
                isModalOpened = false;
                OnPopupClosed(this);
            };

            // Set before awaiting the push, so a tap during the push is ignored. The false
            // argument asks for no push animation.
            isModalOpened = true;
            await PopupNavigation.Instance.PushAsync(modal, false);
        }
    }
}
