/*
 * Shows a read-only entry that, when tapped, opens a popup page listing ItemsSource under a search
 * box, with an optional horizontal row of sub-item chips filtered from SubItemsSource by the
 * chosen row. While the popup is open, choices are held in TempSelectedItem and
 * TempSelectedSubItem. They are committed to SelectedItem and SelectedSubItem, whose
 * property-changed callbacks rebuild Text and raise SelectedItemChanged. With no sub-items,
 * picking a row commits and closes at once; with sub-items, picking a row only rebuilds the chips,
 * and a chip tap or the button commits. Members to show, filter and compare are given by name and
 * read through GetValue, and PopupClosed fires each time the popup page disappears.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using RalriVio.Globals;
using Application = Xamarin.Forms.Application;

namespace RalriVio.Controls
{
    /// <summary>
    /// A StackLayout holding one Grid. Its state lives in the bindable properties plus the private
    /// fields below, and one instance serves every popup it opens.
    /// </summary>
    public class PopupMultiPicker : StackLayout
    {
        /// <summary>
        /// Displays Text only and takes no input itself. Taps are caught by the transparent layer
        /// laid over it.
        /// </summary>
        private readonly Entry entry;
        /// <summary>
        /// Row of sub-item chips. This one instance becomes the content of every popup and is
        /// emptied and refilled by FilterSubgroup.
        /// </summary>
        private readonly StackLayout slSndbody = new StackLayout { Orientation = StackOrientation.Horizontal };

        /// <summary>
        /// Keeps InitializePicker from pushing a second popup while one is shown. It is set just
        /// before PushAsync and cleared in the page's Disappearing handler.
        /// </summary>
        private bool isModalOpened = false;
        /// <summary>
        /// The chip currently drawn as selected, kept with its label so a tap on another chip can
        /// set its colors back to white and black.
        /// </summary>
        private Frame LastSelectedFrame;
        private Label LastSelectedLabel;
        /// <summary>
        /// Pending choices inside the open popup. They reach SelectedItem and SelectedSubItem only
        /// through AssignSelectedData or, when there are no sub-items, through the list's
        /// SelectionChanged handler.
        /// </summary>
        private object TempSelectedItem = null;
        private object TempSelectedSubItem = null;

        /// <summary>
        /// True only for a non-null list with at least one element, because a null list makes the
        /// lifted comparison false. It chooses between the one-step and two-step selection flows.
        /// </summary>
        bool IsExistSubItem => SubItemsSource?.Count > 0;

        #region bindable properties
        public static readonly BindableProperty TextProperty =
          BindableProperty.Create(nameof(Text), typeof(string), typeof(PopupMultiPicker), default(string), BindingMode.TwoWay);

        public static readonly BindableProperty PlaceholderTextProperty =
          BindableProperty.Create(nameof(PlaceholderText), typeof(string), typeof(PopupMultiPicker), "",
            BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
            {
                // Copies the new placeholder into the inner entry; a null value stays null.
                var popupMultiPicker = bindable as PopupMultiPicker;
                if (popupMultiPicker != null)
                {
                    popupMultiPicker.entry.Placeholder = newValue?.ToString();
                }
            });

        public static readonly BindableProperty ItemsSourceProperty =
          BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(PopupMultiPicker), default(IList), BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var popupMultiPicker = bindable as PopupMultiPicker;
                if (popupMultiPicker != null)
                    popupMultiPicker.ItemsSource = (IList)newValue;
            });

        public static readonly BindableProperty SubItemsSourceProperty =
          BindableProperty.Create(nameof(SubItemsSource), typeof(IList), typeof(PopupMultiPicker), default(IList), BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var popupMultiPicker = bindable as PopupMultiPicker;
                if (popupMultiPicker != null)
                {
                    popupMultiPicker.SubItemsSource = (IList)newValue;
                    // A new sub-list rebuilds the chips at once for whatever item is held in
                    // TempSelectedItem.
                    popupMultiPicker.FilterSubgroup();
                }
            });

        public static readonly BindableProperty TitleNameProperty =
          BindableProperty.Create(nameof(TitleName), typeof(string), typeof(PopupMultiPicker), "", BindingMode.OneWay);

        public static readonly BindableProperty DisplayMemberProperty =
          BindableProperty.Create(nameof(DisplayMember), typeof(string), typeof(PopupMultiPicker), "", BindingMode.OneWay);

        public static readonly BindableProperty SubDisplayMemberProperty =
          BindableProperty.Create(nameof(SubDisplayMember), typeof(string), typeof(PopupMultiPicker), "", BindingMode.OneWay);

        public static readonly BindableProperty SubFilterMemberProperty =
          BindableProperty.Create(nameof(SubFilterMember), typeof(string), typeof(PopupMultiPicker), "", BindingMode.OneWay);

        public static readonly BindableProperty SubSelectedMemberProperty =
          BindableProperty.Create(nameof(SubSelectedMember), typeof(string), typeof(PopupMultiPicker), "", BindingMode.OneWay);

        public static readonly BindableProperty SelectedItemProperty =
          BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(PopupMultiPicker), default(object), BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var popupMultiPicker = bindable as PopupMultiPicker;
                if (popupMultiPicker != null)
                {
                    // With no DisplayMember the handler returns before touching Text, so no
                    // SelectedItemChanged is raised either. Xamarin.Forms calls this callback only
                    // when the stored value actually changes.
                    if (string.IsNullOrWhiteSpace(popupMultiPicker.DisplayMember)) return;
                    popupMultiPicker.Text = newValue?.GetValue(popupMultiPicker.DisplayMember)?.ToString() ?? "";
                    // While a sub-item is selected, the event is skipped here and left to the
                    // SelectedSubItem handler, which passes the sub-item rather than the item as
                    // its argument.
                    if (popupMultiPicker.SubItemsSource == null || popupMultiPicker.SelectedSubItem == null)
                    {
                        OnSelectedItemChanged(bindable, newValue);
                    }
                }
            });

        public static readonly BindableProperty SelectedSubItemProperty =
          BindableProperty.Create(nameof(SelectedSubItem), typeof(object), typeof(PopupMultiPicker), default(object), BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var popupMultiPicker = bindable as PopupMultiPicker;
                if (popupMultiPicker != null)
                {
                    if (string.IsNullOrWhiteSpace(popupMultiPicker.DisplayMember) || string.IsNullOrWhiteSpace(popupMultiPicker.SubDisplayMember)) return;
                    // Rebuilds Text from both values: item "Fruit" with sub-item "Apple" gives
                    // "Fruit , Apple", and a null sub-item leaves just "Fruit". Because it reads
                    // SelectedItem, that property has to be set first.
                    popupMultiPicker.Text = popupMultiPicker.SelectedItem?.GetValue(popupMultiPicker.DisplayMember)?.ToString() ?? "";
                    if (popupMultiPicker.SelectedSubItem != null) popupMultiPicker.Text += " , " + popupMultiPicker.SelectedSubItem?.GetValue(popupMultiPicker.SubDisplayMember)?.ToString();
                    OnSelectedItemChanged(bindable, newValue);
                }
            });
        #endregion

        #region Properties
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                SetValue(TextProperty, value);
                // Mirrors the value into the entry. A value arriving through a binding is written
                // to TextProperty without passing this setter.
                entry.Text = value;
            }
        }

        public string PlaceholderText
        {
            get { return (string)GetValue(PlaceholderTextProperty); }
            set { SetValue(PlaceholderTextProperty, value); }
        }

        public IList ItemsSource
        {
            get { return (IList)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public IList SubItemsSource
        {
            get { return (IList)GetValue(SubItemsSourceProperty); }
            set { SetValue(SubItemsSourceProperty, value); }
        }

        public string TitleName
        {
            get { return (string)GetValue(TitleNameProperty); }
            set { SetValue(TitleNameProperty, value); }
        }

        public string DisplayMember
        {
            get { return (string)GetValue(DisplayMemberProperty); }
            set { SetValue(DisplayMemberProperty, value); }
        }

        public string SubDisplayMember
        {
            get { return (string)GetValue(SubDisplayMemberProperty); }
            set { SetValue(SubDisplayMemberProperty, value); }
        }

        public string SubFilterMember
        {
            get { return (string)GetValue(SubFilterMemberProperty); }
            set { SetValue(SubFilterMemberProperty, value); }
        }

        public string SubSelectedMember
        {
            get { return (string)GetValue(SubSelectedMemberProperty); }
            set { SetValue(SubSelectedMemberProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public object SelectedSubItem
        {
            get { return GetValue(SelectedSubItemProperty); }
            set { SetValue(SelectedSubItemProperty, value); }
        }
        #endregion

        #region SelectedItem Event
        public event EventHandler<SelectedItemChangedEventArgs> SelectedItemChanged;
        /// <summary>
        /// Raises SelectedItemChanged with the picker as sender. The index argument is always 0, so
        /// handlers cannot rely on it.
        /// </summary>
        private static void OnSelectedItemChanged(BindableObject bindable, object newValue)
        {
            var picker = bindable as PopupMultiPicker;
            picker?.SelectedItemChanged?.Invoke(bindable, new SelectedItemChangedEventArgs(newValue, 0));
        }
        #endregion

        #region SelectionChanged Event
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
        /// <summary>
        /// Forwards either the CollectionView's event args or null (from AssignSelectedData), so
        /// handlers must accept a null e.
        /// </summary>
        private static void OnSelectionChanged(BindableObject bindable, SelectionChangedEventArgs e)
        {
            var mulPicker = bindable as PopupMultiPicker;
            mulPicker?.SelectionChanged?.Invoke(bindable, e);
        }
        #endregion

        #region PopupClosed Event
        public event EventHandler<EventArgs> PopupClosed;
        private void OnPopupClosed(BindableObject bindable)
        {
            var mulPicker = bindable as PopupMultiPicker;
            mulPicker?.PopupClosed?.Invoke(bindable, new EventArgs());
        }
        #endregion

        #region Constructor & Other Function
        public PopupMultiPicker()
        {
            entry = new Entry
            {
                IsReadOnly = true,
            };
            // The entry sits in a clipping layout with a transparent layout stacked over it in the
            // same Grid cell. Every tap therefore lands on entryTapGesture instead of focusing the
            // entry.
            StackLayout sl1 = new StackLayout
            {
                Spacing = 0,
                Padding = 0,
                IsClippedToBounds = true,
                Children = { entry }
            };
            TapGestureRecognizer entryTapGesture = new TapGestureRecognizer();
            entryTapGesture.Tapped += Entry_Tapped;
            StackLayout sl2 = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                GestureRecognizers =
                {
                    entryTapGesture
                }
            };
            Grid g = new Grid
            {
                Children = { sl1, sl2 }
            };
            this.Children.Add(g);
        }

        void Entry_Tapped(object sender, EventArgs e)
        {
            InitializePicker();
        }

        /// <summary>
        /// Builds a new popup page on every open from the current property values, so changes to
        /// TitleName, DisplayMember or the sources take effect on the next tap. Being async void,
        /// any exception from PushAsync is not returned to the caller.
        /// </summary>
        async void InitializePicker()
        {
            if (isModalOpened)
                return;

            // Styles are looked up by key in the application resources, and the indexer throws if
            // a key is absent.
            BoxView top = new BoxView { Style = (Style)Application.Current.Resources["Line"] };
            BoxView bottom = new BoxView { Style = (Style)Application.Current.Resources["Line"] };

            Image closeImage = new Image
            {
                Style = (Style)Application.Current.Resources["ModalCloseImage"],
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        // Without a choice, this image is the only way to close the popup, since
                        // CloseWhenBackgroundIsClicked is false. Disappearing still runs, so
                        // PopupClosed is raised.
                        Command = new Command(async()=>
                        {
                            await PopupNavigation.Instance.PopAsync();
                        })
                    }
                }
            };

            StackLayout sl1 = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label { Text = TitleName, FontSize = 18, Style = (Style)Application.Current.Resources["BoldTextStyle"] },
                    closeImage
                }
            };

            // Starts with the committed SelectedItem preselected, so reopening highlights the
            // current choice.
            CollectionView collectionView = new CollectionView
            {
                SelectionMode = SelectionMode.Single,
                ItemsSource = ItemsSource,
                SelectedItem = SelectedItem,
                ItemTemplate = new DataTemplate(() =>
                {
                    Label itemLabel = new Label();
                    // DisplayMember is the binding path of each row's label; if it is blank, rows
                    // show no text.
                    if (!string.IsNullOrWhiteSpace(DisplayMember)) itemLabel.SetBinding(Label.TextProperty, DisplayMember);
                    StackLayout sl2 = new StackLayout
                    {
                        Padding = 10,
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            itemLabel
                        }
                    };
                    BoxView boxView = new BoxView
                    {
                        Style = (Style)Application.Current.Resources["SeparatorLine"]
                    };
                    return new StackLayout
                    {
                        Padding = 0,
                        Spacing = 0,
                        Children =
                        {
                            sl2,
                            boxView
                        }
                    };
                })
            };

            collectionView.SelectionChanged += async (sender, e) =>
            {
                if (!IsExistSubItem)
                {
                    // One-step flow: commit the row, set Text directly, close the popup, then
                    // raise SelectionChanged with the list's own args.
                    SelectedItem = collectionView.SelectedItem;
                    if (!string.IsNullOrWhiteSpace(DisplayMember)) Text = SelectedItem?.GetValue(DisplayMember)?.ToString() ?? "";
                    await PopupNavigation.Instance.PopAsync();
                    OnSelectionChanged(this, e);
                }
                else
                {
                    // Two-step flow: keep the row pending and rebuild the chips for it. Nothing is
                    // committed until a chip is tapped or the button is pressed.
                    TempSelectedItem = collectionView.SelectedItem;
                    FilterSubgroup();
                }
            };

            SearchBar searchBar = new SearchBar { Placeholder = RalriVio.Resources.AppResources.Search };
            searchBar.TextChanged += delegate
            {
                // Filtering always starts from the full ItemsSource, not the previous result, so
                // deleting characters widens the list again. Matching is a lowercase substring
                // test on the DisplayMember value: "an" matches "Banana" and "Mango".
                var source = ItemsSource;
                string searchText = searchBar.Text?.ToLower();
                if (!string.IsNullOrWhiteSpace(searchText))
                {
                    source = ItemsSource.Cast<object>().Where(i => i.GetValue(DisplayMember)?.ToString()?.ToLower().Contains(searchText) == true).ToList();
                }
                collectionView.ItemsSource = source;
            };

            // Seeds the pending values from the committed ones before building chips.
            // FilterSubgroup then resets TempSelectedSubItem to null and only marks the committed
            // sub-item visually.
            TempSelectedItem = SelectedItem;
            TempSelectedSubItem = SelectedSubItem;
            FilterSubgroup();

            // Its visibility, like the button's, is fixed when the popup is built, so a
            // SubItemsSource assigned while the popup is open does not show or hide the row.
            ScrollView svSubBody = new ScrollView
            {
                Padding = 0,
                IsVisible = IsExistSubItem,
                Orientation = ScrollOrientation.Horizontal,
                Content = slSndbody
            };

            StackLayout sl3 = new StackLayout
            {
                Padding = 10,
                Children =
                {
                    searchBar,
                    collectionView,
                    svSubBody
                }
            };

            MyButton okBtn = new MyButton
            {
                Text = RalriVio.Resources.AppResources.Search,
                Style = (Style)Application.Current.Resources["OkButton"],
                IsVisible = IsExistSubItem,
                Command = new Command(() =>
                {
                    // Commits the pending item along with whichever chip is pending, which may be
                    // null.
                    AssignSelectedData();
                })
            };

            StackLayout sl4 = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 10,
                HorizontalOptions = LayoutOptions.End,
                Children =
                {
                    okBtn
                }
            };

            Frame frame = new Frame
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        sl1,
                        top,
                        sl3,
                        bottom,
                        sl4
                    }
                },
                BackgroundColor = Color.White,
                Padding = 0,
                CornerRadius = 5,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            PopupPage popupPage = new PopupPage
            {
                Content = frame,
                Padding = new Thickness(20),
                CloseWhenBackgroundIsClicked = false,
            };

            popupPage.Appearing += async delegate
            {
                await Task.Delay(80);
            };
            // Runs however the page closes, so the guard is always released and PopupClosed is
            // raised after each popup.
            popupPage.Disappearing += delegate
            {
                isModalOpened = false;
                OnPopupClosed(this);
            };
            isModalOpened = true;
            // Passing false pushes the page without animation.
            await PopupNavigation.Instance.PushAsync(popupPage, false);
        }

        void FilterSubgroup()
        {
            // Needs both SubFilterMember and a sub-list; otherwise the existing chips are left
            // unchanged.
            if (string.IsNullOrWhiteSpace(SubFilterMember) || SubItemsSource == null) return;
            // Keeps sub-items whose SubFilterMember value equals the same member on the pending
            // item, compared with Equals. For example, with SubFilterMember "GroupId" and a
            // pending item of GroupId 3, only sub-items with GroupId 3 remain. No pending item
            // gives null and an empty row.
            List<object> items = TempSelectedItem == null ? null : SubItemsSource.Cast<object>().Where(i => i.GetValue(SubFilterMember)?.Equals(TempSelectedItem?.GetValue(SubFilterMember)) == true).ToList();
            slSndbody.Children.Clear();
            // Any chip pending for the previous item is dropped, since it belonged to a different
            // group.
            TempSelectedSubItem = null;

            if (items?.Count > 0)
            {
                foreach (var sub in items)
                {
                    // Marks the chip whose SubSelectedMember value matches the committed
                    // SelectedSubItem, not the pending one.
                    bool isSelected = SelectedSubItem != null && sub.GetValue(SubSelectedMember)?.Equals(SelectedSubItem?.GetValue(SubSelectedMember)) == true;

                    Label subLabel = new Label
                    {
                        Text = sub.GetValue(SubDisplayMember)?.ToString(),
                        TextColor = isSelected ? Color.White : Color.Black,
                    };
                    Frame subFrame = new Frame
                    {
                        VerticalOptions = LayoutOptions.Center,
                        BorderColor = (Color)Application.Current.Resources["Primary"],
                        Padding = 12,
                        Content = new StackLayout
                        {
                            Children = { subLabel },
                            Padding = 0
                        },
                        BackgroundColor = isSelected ? (Color)Application.Current.Resources["Primary"] : Color.White,
                        HasShadow = false,
                    };
                    slSndbody.Children.Add(subFrame);

                    if (isSelected)
                    {
                        LastSelectedFrame = subFrame;
                        LastSelectedLabel = subLabel;
                    }

                    TapGestureRecognizer tapGesture = new TapGestureRecognizer();
                    tapGesture.Tapped += delegate
                    {
                        // Clears the previous highlight first. It then highlights the tapped chip,
                        // or leaves it cleared if it was already highlighted, so a second tap
                        // deselects.
                        if (LastSelectedFrame != null) LastSelectedFrame.BackgroundColor = Color.White;
                        if (LastSelectedLabel != null) LastSelectedLabel.TextColor = Color.Black;

                        if (LastSelectedFrame != subFrame)
                        {
                            subFrame.BackgroundColor = (Color)Application.Current.Resources["Primary"];
                            subLabel.TextColor = Color.White;
                            TempSelectedSubItem = sub;
                            LastSelectedFrame = subFrame;
                            LastSelectedLabel = subLabel;
                            // Selecting a chip commits immediately and closes the popup.
                            AssignSelectedData();
                        }
                        else
                        {
                            // Deselecting only clears the pending value. The popup stays open, and
                            // nothing is committed until the button is pressed.
                            TempSelectedSubItem = null;
                            LastSelectedFrame = null;
                            LastSelectedLabel = null;
                        }
                    };
                    subFrame.GestureRecognizers.Add(tapGesture);
                }
            }
        }

        async void AssignSelectedData()
        {
            // Removes focus from the picker before the popup closes.
            this.Unfocus();
            // Order matters: the SelectedSubItem handler builds Text from SelectedItem, so the
            // item must be committed first.
            SelectedItem = TempSelectedItem;
            SelectedSubItem = TempSelectedSubItem;
            await PopupNavigation.Instance.PopAsync();
            // Raised after the popup is popped, with null args because there is no list event to
            // forward.
            OnSelectionChanged(this, null);
        }
        #endregion
    }
}
