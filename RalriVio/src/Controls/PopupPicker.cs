/*
 * Provides a picker control that shows a clearable entry above a hidden error label and, when the
 * entry is touched, opens an Rg.Plugins popup that lists ItemsSource in a searchable
 * single-selection CollectionView. Choosing a row writes SelectedItem, whose property-changed
 * callback copies the item's display text into Text and raises SelectedItemChanged;
 * SelectionChanged is raised next and the popup is popped. The isModalOpened flag is set before
 * the popup is pushed and cleared when the popup disappears, so only one popup is opened at a
 * time. Validate runs the Rules list against Text and drives IsValid, which toggles the inner
 * entry's validity and the error label together.
 */
using RalriVio.Globals;
using RalriVio.Resources;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using SelectionMode = Xamarin.Forms.SelectionMode;

namespace RalriVio.Controls {
    public class PopupPicker : StackLayout {
        #region BindableProperties

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create("Text", typeof(string), typeof(PopupPicker), null, BindingMode.TwoWay);

        public static readonly BindableProperty PlaceholderTextProperty =
            BindableProperty.Create("PlaceholderText", typeof(string), typeof(PopupPicker), "",
                BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => {
                    // The callback runs only when the value changes, so a placeholder equal to the
                    // current one never reaches the inner entry.
                    if (bindable is PopupPicker entryLayout)
                        entryLayout.clearEntryLayout.PlaceHolder = newValue?.ToString();
                });

        public static readonly BindableProperty TitleNameProperty =
            BindableProperty.Create("TitleName", typeof(string), typeof(PopupPicker), "",
                BindingMode.OneWay);

        public static readonly BindableProperty ErrorTextProperty =
            BindableProperty.Create("ErrorText", typeof(string), typeof(PopupPicker), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => {
                    (bindable as PopupPicker).errorLabel.Text = newValue?.ToString();
                });

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create("ItemsSource", typeof(IList), typeof(PopupPicker));

        public static readonly BindableProperty DisplayMemberProperty =
            BindableProperty.Create("DisplayMember", typeof(string), typeof(PopupPicker), "");

        public static readonly BindableProperty ExtraDisplayMemberProperty =
            BindableProperty.Create("ExtraDisplayMember", typeof(string), typeof(PopupPicker), "");

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create("SelectedItem", typeof(object), typeof(PopupPicker), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => {
                    if (bindable is PopupPicker entryLayout) {
                        if (string.IsNullOrWhiteSpace(entryLayout.DisplayMember)) {
                            return;
                        }

                        // A DisplayMember of "." shows the item's own ToString(); any other name
                        // is passed to GetValue on the item. A null item gives "". This goes
                        // through the CLR Text setter, so the inner entry's text is updated as
                        // well.
                        entryLayout.Text = entryLayout.DisplayMember == "."
                            ? newValue?.ToString() ?? ""
                            : newValue?.GetValue(entryLayout.DisplayMember)?.ToString() ?? "";
                        // Because of the early return above, SelectedItemChanged is not raised
                        // when DisplayMember is blank, even though SelectedItem has changed.
                        OnSelectedItemChanged(bindable, oldValue, newValue);
                    }
                });

        public static readonly BindableProperty IsEnableProperty =
            BindableProperty.Create("IsEnable", typeof(bool), typeof(PopupPicker), true, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => {
                    if (bindable is PopupPicker entryLayout) {
                        if (entryLayout.clearEntryLayout != null) {
                            // The null check covers a change that reaches this callback before the
                            // constructor has assigned clearEntryLayout.
                            entryLayout.clearEntryLayout.entry.IsEnabled = (bool) newValue;
                        }
                    }
                });

        public static readonly BindableProperty IsNullableProperty =
            BindableProperty.Create("IsNullable", typeof(bool), typeof(PopupPicker), true, BindingMode.OneWay);

        public static readonly BindableProperty CheckValidProperty =
            BindableProperty.Create("CheckValid", typeof(bool), typeof(PopupPicker), true, BindingMode.TwoWay);
        
        public static readonly BindableProperty TextAlignmentProperty =
            BindableProperty.Create("TextAlignment", typeof(TextAlignment), typeof(PopupPicker), null,
                propertyChanged: (bindable, oldValue, newValue) => {
                    if (bindable is PopupPicker entryLayout) {
                        if (entryLayout.clearEntryLayout != null) {
                            entryLayout.clearEntryLayout.entry.HorizontalTextAlignment = (TextAlignment)newValue;
                        }
                    }
                });

        #endregion

        /// <summary>
        /// Checked in list order by Validate; each rule receives the current Text, which can be
        /// null.
        /// </summary>
        public List<ValidationRule> Rules { get; set; }

        #region Event Members

        public event EventHandler<SelectedItemChangedEventArgs> SelectedItemChanged;

        /// <summary>
        /// The index in the event args is always 0, whatever position the item holds in
        /// ItemsSource.
        /// </summary>
        private static void OnSelectedItemChanged(BindableObject bindable, object oldValue, object newValue) {
            (bindable as PopupPicker)?.SelectedItemChanged?.Invoke(bindable,
                new SelectedItemChangedEventArgs(newValue, 0));
        }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        private static void OnSelectionChanged(BindableObject bindable, SelectionChangedEventArgs e) {
            (bindable as PopupPicker)?.SelectionChanged?.Invoke(bindable, e);
        }

        public event EventHandler<EventArgs> PopupClosed;

        private void OnPopupClosed(BindableObject bindable) {
            (bindable as PopupPicker)?.PopupClosed?.Invoke(bindable, new EventArgs());
        }

        public event EventHandler<EventArgs> ClearTapped;
        
        private void OnClearTapped(BindableObject bindable) {
            (bindable as PopupPicker)?.ClearTapped?.Invoke(bindable, new EventArgs());
        }

        #endregion

        #region Properties

        private readonly Label errorLabel;
        private readonly ClearEntryLayout clearEntryLayout;
        
        public bool IsValid {
            get => isValid;
            set {
                isValid = value;
                // IsValid and the error label's visibility are kept opposite, so the label appears
                // only while validation has failed.
                clearEntryLayout.entry.IsValid = isValid;
                errorLabel.IsVisible = !isValid;
                OnPropertyChanged(nameof(IsValid));
            }
        }

        bool isValid;
        
        public bool IsClearButtonVisible {
            get => _IsClearButtonVisible;
            set {
                _IsClearButtonVisible = value;
                if (clearEntryLayout != null) {
                    // clearEntryLayout is readonly and assigned in the constructor, so the check
                    // only matters if this setter runs during construction.
                    clearEntryLayout.IsClearButtonVisible = _IsClearButtonVisible;
                }
                OnPropertyChanged(nameof(IsClearButtonVisible));
            }
        }
        bool _IsClearButtonVisible = false;

        public string Text {
            get => (string) GetValue(TextProperty);
            set {
                SetValue(TextProperty, value);
                // Only writes through this CLR setter reach the inner entry; a binding that sets
                // TextProperty directly bypasses this line.
                clearEntryLayout.Text = value;
            }
        }

        public string PlaceholderText {
            get => (string) GetValue(PlaceholderTextProperty);
            set => SetValue(PlaceholderTextProperty, value);
        }

        public string TitleName {
            get => (string) GetValue(TitleNameProperty);
            set => SetValue(TitleNameProperty, value);
        }

        public string ErrorText {
            get => GetValue(ErrorTextProperty)?.ToString();
            set => SetValue(ErrorTextProperty, value);
        }
        
        public IList ItemsSource {
            get => (IList) GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public string DisplayMember {
            get => (string) GetValue(DisplayMemberProperty);
            set => SetValue(DisplayMemberProperty, value);
        }

        public string ExtraDisplayMember {
            get => (string) GetValue(ExtraDisplayMemberProperty);
            set => SetValue(ExtraDisplayMemberProperty, value);
        }

        public object SelectedItem {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public bool IsEnable {
            get => (bool) GetValue(IsEnableProperty);
            set => SetValue(IsEnableProperty, value);
        }

        public bool IsNullable {
            get => (bool) GetValue(IsNullableProperty);
            set => SetValue(IsNullableProperty, value);
        }

        public bool CheckValid {
            get => (bool) GetValue(CheckValidProperty);
            set => SetValue(CheckValidProperty, value);
        }
        
        public TextAlignment TextAlignment {
            get => (TextAlignment) GetValue(TextAlignmentProperty);
            set => SetValue(TextAlignmentProperty, value);
        }
        #endregion

        /// <summary>
        /// Set just before the popup is pushed and cleared in the page's Disappearing handler;
        /// InitializePicker returns early while it is true.
        /// </summary>
        bool isModalOpened = false;

        public PopupPicker() {
            Rules = new List<ValidationRule>();

            clearEntryLayout = new ClearEntryLayout {
                IsClearButtonVisible = false
            };
            // Showing opens the popup unless IsEnable is false. Clear resets the selection without
            // opening the popup.
            clearEntryLayout.TouchAction += (action) => {
                if (action == ClearEntryLayout.ActionType.Showing) {
                    if (!IsEnable) {
                        return;
                    }
                    InitializePicker();
                }
                else if (action == ClearEntryLayout.ActionType.Clear) {
                    // Setting null runs the SelectedItem callback, which sets Text to "" and
                    // raises SelectedItemChanged if the old item was non-null and DisplayMember is
                    // set.
                    SelectedItem = null;
                    if (!string.IsNullOrWhiteSpace(DisplayMember)) {
                        // With SelectedItem now null, both branches give null, so Text ends up
                        // null here.
                        Text = DisplayMember == "." ? SelectedItem?.ToString() : SelectedItem?.GetValue(DisplayMember)?.ToString();
                    }

                    // Listeners receive null event args for a clear, so SelectionChanged handlers
                    // must allow for that.
                    OnSelectionChanged(this, null);
                }
            };

            errorLabel = new Label() {
                TextColor = Color.Red, IsVisible = false, Margin = new Thickness(2, 0, 0, 0)
            };

            Spacing = 5;
            Padding = 0;
            Children.Add(clearEntryLayout);
            Children.Add(errorLabel);
        }

        /// <summary>
        /// Stops at the first failing rule. An empty Rules list marks the control valid. A failure
        /// shows the rule's own message, or ErrorText when the rule has none.
        /// </summary>
        public bool Validate() {
            foreach (var rule in Rules) {
                var validation = rule.Rule.Invoke(Text);
                if (!validation) {
                    if (!string.IsNullOrWhiteSpace(rule.ErrMsg)) {
                        errorLabel.Text = rule.ErrMsg;
                    }
                    else {
                        errorLabel.Text = ErrorText;
                    }

                    // validation is false at this point, so this hides the control's valid state
                    // and shows the error label.
                    IsValid = validation;
                    return false;
                }
            }

            IsValid = true;
            return true;
        }

        private void Entry_Tapped(object sender, EventArgs e) {
            if (!IsEnable) {
                return;
            }

            InitializePicker();
        }

        /// <summary>
        /// Builds a new popup page on every call: a header with TitleName and a close image, a
        /// line, then the search bar above the list.
        /// </summary>
        private async void InitializePicker() {
            if (isModalOpened) {
                return;
            }

            // These resource keys must exist in the application resources; each lookup result is
            // cast to Style.
            var topLine = new BoxView() {Style = (Style) Application.Current.Resources["Line"]};
            var bottomLine = new BoxView() {Style = (Style) Application.Current.Resources["Line"]};
            var closeImage = new Image() {Style = (Style) Application.Current.Resources["ModalCloseImage"]};
            var closeImageTap = new TapGestureRecognizer();
            // Popping the page raises Disappearing below, which resets isModalOpened and raises
            // PopupClosed.
            closeImageTap.Tapped += async (sd, er) => { await PopupNavigation.Instance.PopAsync(); };
            closeImage.GestureRecognizers.Add(closeImageTap);
            var headerLayout = new StackLayout {
                Padding = 10, Orientation = StackOrientation.Horizontal, Children = {
                    new Label() {Text = TitleName, Style = (Style) Application.Current.Resources["BoldTextStyle"], FontSize = 18}, closeImage
                }
            };

            var searchBar = new SearchBar() {
                Placeholder = AppResources.Search
            };

            // Bound to the same ItemsSource instance at first; searching later replaces it with
            // filtered copies, and the bound collection itself is never changed.
            CollectionView collectionView = new CollectionView {
                SelectionMode = SelectionMode.Single,
                ItemsSource = ItemsSource,
                ItemTemplate = new DataTemplate(() => {
                    var stackLayout = new FlexLayout() {Padding = 10, Direction = FlexDirection.Column};

                    var lbl = new Label();
                    if (!string.IsNullOrWhiteSpace(DisplayMember)) {
                        // DisplayMember is used as a binding path, so "." binds the label to the
                        // item itself. With a blank DisplayMember the label stays empty.
                        lbl.SetBinding(Label.TextProperty, DisplayMember, BindingMode.Default);
                    }

                    stackLayout.Children.Add(lbl);
                    // Without an extra member the main label takes grow 1 alone. With one, it
                    // takes 0.4 against 1 for the extra label.
                    FlexLayout.SetGrow(lbl, string.IsNullOrWhiteSpace(ExtraDisplayMember) ? 1f : 0.4f);

                    if (!string.IsNullOrWhiteSpace(ExtraDisplayMember)) {
                        var lblExtra = new Label();
                        lblExtra.SetBinding(Label.TextProperty, ExtraDisplayMember, BindingMode.Default);
                        stackLayout.Children.Add(lblExtra);
                        FlexLayout.SetGrow(lblExtra, 1f);
                    }

                    var separator = new BoxView() {Style = (Style) Application.Current.Resources["SeparatorLine"]};

                    return new StackLayout() {Padding = 0, Spacing = 0, Children = {stackLayout, separator}};
                })
            };

            // The element type comes from the array element type or the first generic type
            // argument of ItemsSource. If neither exists, or ItemsSource is null, the search does
            // nothing.
            var itemType = ItemsSource?.GetType().GetElementType() ?? ItemsSource?.GetType().GetGenericArguments().FirstOrDefault();
            
            collectionView.SelectionChanged += async (sd, er) => {
                // Assigning SelectedItem runs its property-changed callback first: Text is set and
                // SelectedItemChanged is raised before this handler continues.
                SelectedItem = collectionView.SelectedItem;
                
                if (!string.IsNullOrWhiteSpace(DisplayMember)) {
                    Text = DisplayMember == "." ? SelectedItem?.ToString() : SelectedItem?.GetValue(DisplayMember)?.ToString();
                }

                // Raised before the popup is popped, so handlers run while the popup is still
                // open.
                OnSelectionChanged(this, er);
                await PopupNavigation.Instance.PopAsync();
            };
            
            searchBar.TextChanged += (sd, er) => {
                if (itemType == null) {
                    return;
                }

                // When DisplayMember is "." or "", no property is found and prop is null. With "."
                // the filter then falls back to ToString(); with "" the main text never matches.
                var prop = itemType.GetProperty(DisplayMember);
                PropertyInfo secprop = null;

                if (!string.IsNullOrWhiteSpace(ExtraDisplayMember)) {
                    secprop = itemType.GetProperty(ExtraDisplayMember);
                }
                
                var list = ItemsSource;
                // The search text and each candidate value are lowercased, so matching ignores
                // case. For example, searching "AB" finds an item whose display value is "Cabin",
                // because "cabin" contains "ab".
                var text = searchBar.Text?.ToLower();

                // A blank or whitespace search restores the full ItemsSource instead of filtering.
                if (!string.IsNullOrWhiteSpace(text)) {
                    // Builds a new List, so the original ItemsSource is untouched. An item matches
                    // when either its display value or its extra value contains the text.
                    list = ItemsSource.Cast<object>().Where(i => {
                        var first = ((DisplayMember == "." && prop == null)
                            ? i.ToString()
                            : prop?.GetValue(i)?.ToString())?.ToLower().Contains(text) ?? false;

                        if (secprop == null) {
                            return first;
                        }
                        else {
                            // A null extra value counts as no match instead of throwing.
                            var second = secprop.GetValue(i)?.ToString().ToLower().Contains(text) ?? false;

                            return first || second;
                        }
                    }).ToList();
                }

                collectionView.ItemsSource = list;
            };

            var searchLayout = new StackLayout() {
                Padding = 10, Children = {searchBar, collectionView}
            };

            var showDialogLayout = new Frame {
                Content = new StackLayout() {
                    Children = {
                        headerLayout, topLine, searchLayout
                    }
                }, BackgroundColor = Color.White, Padding = 0, CornerRadius = 5,
                VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center
            };

            // A background tap does not close this page; the close image and a row selection both
            // pop it.
            var modalPage = new PopupPage {
                Content = showDialogLayout,
                Padding = new Thickness(20),
                CloseWhenBackgroundIsClicked = false
            };
            modalPage.Appearing += async (sd, er) => {
                await Task.Delay(80);
            };
            modalPage.Disappearing += (sd, er) => {
                // Clearing the flag here lets the next touch open a fresh popup, however the page
                // was closed.
                isModalOpened = false;
                OnPopupClosed(this);
            };

            // Set before the await, so a second touch while the push is still running is ignored.
            isModalOpened = true;
            await PopupNavigation.Instance.PushAsync(modalPage, false);
        }
    }
}
