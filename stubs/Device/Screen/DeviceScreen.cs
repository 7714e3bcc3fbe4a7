// Part of the device stand-in (stubs/Device): the phone's screen as text and the user's touches as commands.
// The screen shows the current page (title, app bar, tabs, then each visible view numbered with its type, name,
// text or value and state), the popups above it (Rg.Plugins.Popup's stack), and the alert, action sheet or prompt
// on top (as Xamarin.Forms sends them on MessagingCenter). An open flyout shows its header above its items; a swipe
// view's side items are listed under its row; a picture inside a tappable view without a name shows by its file name
// (the header's badges). Commands: show, tap N|name|text (these too), type N|name text, pick N|name item,
// answer button|text, back, home and open (the user leaves the app and comes back to it),
// network off|on (the phone's network, as airplane mode turns it off and on); and the phone's devices: scan text|FILE.png
// (the scanner on screen sees that code), sign N (a finger draws a stroke on the signature pad N), camera FILE and file FILE
// (the photo the camera takes, the file the picker picks, the next time the app asks; without one they cancel),
// location LAT LON (the fix).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Plugin.Media;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SignaturePad.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AlertDialog = Android.App.AlertDialog;
using Application = Xamarin.Forms.Application;
using ZXingScannerView = ZXing.Net.Mobile.Forms.ZXingScannerView;

namespace DeviceStandIn
{
    /// <summary>One numbered thing on the screen.</summary>
    public sealed class ScreenItem
    {
        public int Number { get; internal set; }
        public string Kind { get; internal set; }
        public string Name { get; internal set; }
        public string Text { get; internal set; }
        public string State { get; internal set; }
        /// <summary>The element shown (a view, toolbar item, shell item or list item's view).</summary>
        public object Element { get; internal set; }
        /// <summary>Under a popup: a touch lands on the popup's background.</summary>
        public bool Covered { get; internal set; }
        internal int Layer;
        internal Action Tap;
        internal Action<string> Type;
        internal Action<string> Pick;

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(Number.ToString().PadLeft(3)).Append(' ').Append(Kind);
            if (!string.IsNullOrEmpty(Name)) sb.Append(" #").Append(Name);
            if (Text != null) sb.Append(" \"").Append(Text).Append('"');
            if (!string.IsNullOrEmpty(State)) sb.Append(" [").Append(State).Append(']');
            return sb.ToString();
        }
    }

    public sealed class DeviceScreen
    {
        static readonly FieldInfo NamesField = typeof(NameScope).GetField("_names", BindingFlags.Instance | BindingFlags.NonPublic);
        static readonly BindablePropertyKey IsFocusedKey = (BindablePropertyKey)typeof(VisualElement)
            .GetField("IsFocusedPropertyKey", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(null);

        readonly Activity _activity;
        readonly List<object> _dialogs = new List<object>();
        readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> _itemViews = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();
        List<ScreenItem> _items = new List<ScreenItem>();
        bool _away;
        Dictionary<object, string> _names = new Dictionary<object, string>();
        string _photo, _file;

        public DeviceScreen(Activity activity)
        {
            _activity = activity;
            // the phone's camera and file picker: each answers the file set for it once, else the user cancels
            CrossMedia.Camera = _ => Task.FromResult(Interlocked.Exchange(ref _photo, null));
            Xamarin.Essentials.FilePicker.Picker = _ => Task.FromResult(Interlocked.Exchange(ref _file, null));
            MainLoop.Invoke(() =>
            {
                MessagingCenter.Subscribe<Page, AlertArguments>(this, "Xamarin.SendAlert", (page, args) => Open(args));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, "Xamarin.ShowActionSheet", (page, args) => Open(args));
                MessagingCenter.Subscribe<Page, PromptArguments>(this, "Xamarin.SendPrompt", (page, args) => Open(args));
            });
        }

        /// <summary>Stops listening for dialogs (the screen is done with).</summary>
        public void Detach() => MainLoop.Invoke(() =>
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, "Xamarin.SendAlert");
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, "Xamarin.ShowActionSheet");
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, "Xamarin.SendPrompt");
        });

        /// <summary>The numbered items of the screen last shown.</summary>
        public IReadOnlyList<ScreenItem> Items => _items;

        /// <summary>The alert, action sheet or prompt on top (AlertArguments, ActionSheetArguments, PromptArguments), if any.</summary>
        public object Dialog
        {
            get { lock (_dialogs) return _dialogs.LastOrDefault(); }
        }

        void Open(object dialog)
        {
            lock (_dialogs) _dialogs.Add(dialog);
        }

        void Close(object dialog)
        {
            lock (_dialogs) _dialogs.Remove(dialog);
        }

        // ---------------------------------------------------------------- showing

        /// <summary>The screen as text (and Items renumbered).</summary>
        public string Show() => MainLoop.Invoke(Render);

        string Render()
        {
            var items = new List<ScreenItem>();
            var sb = new StringBuilder();
            var app = Application.Current;
            if (_activity.IsFinishing)
            {
                sb.AppendLine("(the app has closed)");
            }
            else if (_away)
            {
                sb.AppendLine("== home screen (the app is in the background)");
            }
            else if (app?.MainPage == null)
            {
                sb.AppendLine("(no page)");
            }
            else
            {
                var modals = app.MainPage.Navigation.ModalStack;
                var top = modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage;
                var popups = PopupNavigation.Instance.PopupStack;
                int layer = 0;
                RenderPage(top, sb, items, layer);
                foreach (var popup in popups)
                {
                    layer++;
                    sb.AppendLine("-- popup " + popup.GetType().Name + Quote(popup.Title, " "));
                    Walk(popup.Content, sb, items, layer, new HashSet<Element>());
                }
                foreach (var item in items)
                    item.Covered = item.Layer < layer;
            }
            var dialog = Dialog;
            if (dialog != null)
                sb.AppendLine(DescribeDialog(dialog));
            var native = AlertDialog.Showing;
            if (native != null)
                sb.AppendLine("-- dialog \"" + native.Message + "\" " + string.Join(" ", native.ButtonTexts.Select(b => "[" + b + "]")));
            _items = items;
            return sb.ToString();
        }

        void RenderPage(Page top, StringBuilder sb, List<ScreenItem> items, int layer)
        {
            var chain = new List<Page>();
            for (var page = top; page != null && !chain.Contains(page);)
            {
                chain.Add(page);
                page = page switch
                {
                    Shell shell => shell.CurrentPage,
                    NavigationPage navigation => navigation.CurrentPage,
                    TabbedPage tabs => tabs.CurrentPage,
                    FlyoutPage flyout => flyout.Detail,
                    _ => null,
                };
            }
            var leaf = chain[chain.Count - 1];
            var shellRoot = chain.OfType<Shell>().FirstOrDefault();
            _names = new Dictionary<object, string>();
            sb.AppendLine("== " + leaf.GetType().Name + Quote(leaf.Title, " "));

            // app bar: navigation back arrow, flyout menu button, toolbar items
            var stack = shellRoot?.CurrentItem?.CurrentItem?.Stack ?? chain.OfType<NavigationPage>().LastOrDefault()?.Navigation.NavigationStack;
            if (stack != null && stack.Count > 1)
                Add(items, layer, "Back", null, "←", null, leaf, tap: () => NavigateBack(leaf));
            var flyoutBehavior = shellRoot == null ? FlyoutBehavior.Disabled
                : leaf.IsSet(Shell.FlyoutBehaviorProperty) ? Shell.GetFlyoutBehavior(leaf) : shellRoot.FlyoutBehavior;
            if (shellRoot != null && flyoutBehavior == FlyoutBehavior.Flyout && (stack == null || stack.Count <= 1))
                Add(items, layer, "Menu", null, "☰", shellRoot.FlyoutIsPresented ? "open" : null, shellRoot, tap: () => shellRoot.FlyoutIsPresented = !shellRoot.FlyoutIsPresented);
            var flyoutPage = chain.OfType<FlyoutPage>().FirstOrDefault();
            if (flyoutPage != null)
                Add(items, layer, "Menu", null, "☰", flyoutPage.IsPresented ? "open" : null, flyoutPage, tap: () => flyoutPage.IsPresented = !flyoutPage.IsPresented);
            var toolbar = Platform.GetToolbar(leaf);
            for (int i = 0; toolbar != null && i < toolbar.Menu.Size(); i++)
            {
                var entry = (ToolbarMenuItem)toolbar.Menu.GetItem(i);
                var toolbarItem = entry.Item;
                Add(items, layer, "ToolbarItem", NameOf(toolbarItem), toolbarItem.Text ?? SourceName(toolbarItem.IconImageSource),
                    Join(toolbarItem.IsEnabled ? null : "disabled", entry.Icon?.ToString()), toolbarItem,
                    tap: toolbarItem.IsEnabled ? () => ((IMenuItemController)toolbarItem).Activate() : null);
            }

            // flyout open: its header and items cover the page
            if (shellRoot != null && shellRoot.FlyoutIsPresented)
            {
                sb.AppendLine("-- flyout");
                Walk(((IShellController)shellRoot).FlyoutHeader, sb, items, layer, new HashSet<Element>());
                foreach (var group in ((IShellController)shellRoot).GenerateFlyoutGrouping())
                {
                    foreach (var element in group)
                    {
                        var title = element is BaseShellItem b ? b.Title : (element as MenuItem)?.Text;
                        var current = element == shellRoot.CurrentItem || element == shellRoot.CurrentItem?.CurrentItem;
                        Add(items, layer, "FlyoutItem", NameOf(element), title, current ? "current" : null, element,
                            tap: () => TapFlyoutRow(shellRoot, element));
                    }
                }
                FlushItems(sb, items);
                return;
            }
            if (flyoutPage != null && flyoutPage.IsPresented)
            {
                sb.AppendLine("-- flyout");
                Walk(flyoutPage.Flyout, sb, items, layer, new HashSet<Element>());
                FlushItems(sb, items);
                return;
            }

            // tabs
            if (shellRoot?.CurrentItem != null && shellRoot.CurrentItem.Items.Count > 1)
            {
                foreach (var section in shellRoot.CurrentItem.Items.ToList())
                {
                    var shellItem = shellRoot.CurrentItem;
                    Add(items, layer, "Tab", NameOf(section), section.Title, section == shellItem.CurrentItem ? "selected" : null, section,
                        tap: () => shellItem.CurrentItem = section);
                }
            }
            var sectionNow = shellRoot?.CurrentItem?.CurrentItem;
            if (sectionNow != null && sectionNow.Items.Count > 1)
            {
                foreach (var content in sectionNow.Items.ToList())
                {
                    Add(items, layer, "Tab", NameOf(content), content.Title, content == sectionNow.CurrentItem ? "selected" : null, content,
                        tap: () => sectionNow.CurrentItem = content);
                }
            }
            var tabbed = chain.OfType<TabbedPage>().LastOrDefault();
            if (tabbed != null)
            {
                foreach (var child in tabbed.Children.ToList())
                    Add(items, layer, "Tab", NameOf(child), child.Title, child == tabbed.CurrentPage ? "selected" : null, child, tap: () => tabbed.CurrentPage = child);
            }
            FlushItems(sb, items);
            if (leaf is ContentPage content2)
                Walk(content2.Content, sb, items, layer, new HashSet<Element>());
            else
                Walk(leaf, sb, items, layer, new HashSet<Element>());
        }

        int _flushed;
        string _customName;
        Action _around;

        void FlushItems(StringBuilder sb, List<ScreenItem> items)
        {
            for (; _flushed < items.Count; _flushed++)
                sb.AppendLine(items[_flushed].ToString());
        }

        ScreenItem Add(List<ScreenItem> items, int layer, string kind, string name, string text, string state, object element,
            Action tap = null, Action<string> type = null, Action<string> pick = null)
        {
            if (items.Count == 0)
                _flushed = 0;
            // Unlike x:Name on a real page, a name can land on a child here: the first tappable,
            // typeable or pickable control inside a named custom control takes that control's
            // name. Only that one child gets it, and later children keep their own names or none.
            if (name == null && _customName != null && (tap != null || type != null || pick != null))
            {
                // the first control inside a named custom control answers to the custom control's name
                name = _customName;
                _customName = null;
            }
            var item = new ScreenItem
            {
                Number = items.Count + 1,
                Kind = kind,
                Name = name,
                Text = text,
                State = state,
                Element = element,
                Layer = layer,
                Tap = tap,
                Type = type,
                Pick = pick,
            };
            items.Add(item);
            return item;
        }

        void Walk(Element element, StringBuilder sb, List<ScreenItem> items, int layer, HashSet<Element> seen, bool inTappable = false)
        {
            if (element == null || !seen.Add(element))
                return;
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            var name = NameOf(element);
            var enabled = !(element is VisualElement ve) || ve.IsEnabled;
            var disabled = enabled ? null : "disabled";
            var taps = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() ?? new List<TapGestureRecognizer>();
            Action gestureTap = taps.Count > 0 && enabled ? () => { foreach (var t in taps) t.SendTapped((View)element); } : null;

            switch (element)
            {
                case Label label:
                    var text = LabelText(label);
                    if (gestureTap != null)
                        Add(items, layer, "Label", name, Short(text), disabled, label, tap: gestureTap);
                    else if (!inTappable && !string.IsNullOrEmpty(text))
                        Add(items, layer, "Label", name, Short(text), null, label);
                    break;
                case Button button:
                    Add(items, layer, element.GetType().Name, name, Short(button.Text ?? SourceName(button.ImageSource)), disabled, button,
                        tap: enabled ? () => { var c = (IButtonController)button; c.SendPressed(); c.SendReleased(); c.SendClicked(); } : null);
                    break;
                case ImageButton imageButton:
                    Add(items, layer, element.GetType().Name, name, SourceName(imageButton.Source), disabled, imageButton,
                        tap: enabled ? () => { var c = (IButtonController)imageButton; c.SendPressed(); c.SendReleased(); c.SendClicked(); } : null);
                    break;
                case InputView input when input is Entry || input is Editor || input is SearchBar:
                    var value = (input as Entry)?.Text ?? (input as Editor)?.Text ?? (input as SearchBar)?.Text;
                    var placeholder = input.Placeholder;
                    var editable = enabled && !input.IsReadOnly;
                    var renderer = Platform.GetRenderer(input)?.View?.Background;
                    Add(items, layer, element.GetType().Name, name, Short(value ?? string.Empty),
                        Join(string.IsNullOrEmpty(placeholder) ? null : "placeholder \"" + placeholder + "\"",
                             input is Entry e2 && e2.IsPassword ? "password" : null,
                             input.IsReadOnly ? "read-only" : null, disabled, input.IsFocused ? "focused" : null,
                             renderer != null ? "bg " + renderer : null),
                        input, type: editable ? t => TypeInto(input, t) : null, tap: gestureTap);
                    break;
                case Picker picker:
                    // Unlike a phone's picker, which lists every option when it opens, the screen
                    // lists options only up to 12. With 13 or more, only the count shows, though
                    // pick still matches against all of them.
                    var options = picker.Items.Count > 12 ? picker.Items.Count + " options" : "options: " + string.Join(" | ", picker.Items);
                    Add(items, layer, element.GetType().Name, name, picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : string.Empty,
                        Join(string.IsNullOrEmpty(picker.Title) ? null : "title \"" + picker.Title + "\"", options, disabled), picker,
                        pick: enabled ? o => PickFrom(picker, o) : null);
                    break;
                case DatePicker datePicker:
                    // A typed date is parsed in the current culture and only its date part is
                    // kept, where a phone would offer a calendar dialog. Text that does not parse
                    // throws FormatException, and Type returns that message.
                    Add(items, layer, element.GetType().Name, name, datePicker.Date.ToString(string.IsNullOrEmpty(datePicker.Format) ? "d" : datePicker.Format, CultureInfo.CurrentCulture), disabled, datePicker,
                        type: enabled ? t => datePicker.Date = DateTime.Parse(t, CultureInfo.CurrentCulture).Date : null);
                    break;
                case TimePicker timePicker:
                    Add(items, layer, element.GetType().Name, name, DateTime.Today.Add(timePicker.Time).ToString(string.IsNullOrEmpty(timePicker.Format) ? "t" : timePicker.Format, CultureInfo.CurrentCulture), disabled, timePicker,
                        type: enabled ? t => timePicker.Time = TimeSpan.Parse(t, CultureInfo.InvariantCulture) : null);
                    break;
                case Switch toggle:
                    Add(items, layer, element.GetType().Name, name, null, Join(toggle.IsToggled ? "on" : "off", disabled), toggle, tap: enabled ? () => toggle.IsToggled = !toggle.IsToggled : null);
                    break;
                case CheckBox check:
                    Add(items, layer, element.GetType().Name, name, null, Join(check.IsChecked ? "checked" : "unchecked", disabled), check, tap: enabled ? () => check.IsChecked = !check.IsChecked : null);
                    break;
                case RadioButton radio:
                    Add(items, layer, element.GetType().Name, name, Short(radio.Content?.ToString()), Join(radio.IsChecked ? "checked" : "unchecked", disabled), radio, tap: enabled ? () => radio.IsChecked = true : null);
                    break;
                case Slider slider:
                    Add(items, layer, element.GetType().Name, name, slider.Value.ToString(CultureInfo.InvariantCulture), disabled, slider, type: enabled ? t => slider.Value = double.Parse(t, CultureInfo.InvariantCulture) : null);
                    break;
                case Stepper stepper:
                    Add(items, layer, element.GetType().Name, name, stepper.Value.ToString(CultureInfo.InvariantCulture), disabled, stepper, type: enabled ? t => stepper.Value = double.Parse(t, CultureInfo.InvariantCulture) : null);
                    break;
                case ActivityIndicator busy:
                    if (busy.IsRunning)
                        Add(items, layer, element.GetType().Name, name, null, "running", busy);
                    break;
                case ProgressBar progress:
                    Add(items, layer, element.GetType().Name, name, progress.Progress.ToString("P0", CultureInfo.InvariantCulture), null, progress);
                    break;
                case Image image:
                    // a picture inside a tappable view without a name shows too, and a touch on it is a touch on that view
                    if (gestureTap != null || _around != null || !string.IsNullOrEmpty(name))
                        Add(items, layer, element.GetType().Name, name, SourceName(image.Source), disabled, image, tap: gestureTap ?? _around);
                    break;
                case WebView web:
                    var source = web.Source is UrlWebViewSource url ? url.Url : web.Source is HtmlWebViewSource html ? Short(html.Html) : null;
                    Add(items, layer, element.GetType().Name, name, source, null, web);
                    break;
                case SignaturePadView pad:
                    var strokes = pad.Strokes.Count();
                    Add(items, layer, element.GetType().Name, name, null, Join(strokes == 0 ? "blank" : strokes + " strokes", disabled), pad);
                    break;
                case ListView list:
                    RenderList(list, name, sb, items, layer, seen);
                    break;
                case ItemsView itemsView:
                    RenderItems(itemsView, name, sb, items, layer, seen);
                    break;
                default:
                    if (gestureTap != null)
                    {
                        Add(items, layer, element.GetType().Name, name, Short(Summary(element)), disabled, element, tap: gestureTap);
                        inTappable = true;
                    }
                    else if (element is View && !(element is Layout) && element.LogicalChildren.Count == 0 && (!string.IsNullOrEmpty(name) || element.GetType().Assembly != typeof(View).Assembly))
                    {
                        // a view of a kind the screen does not know (a custom control, a scanner): shown by its type
                        Add(items, layer, element.GetType().Name, name, null, disabled, element);
                    }
                    var outerName = _customName;
                    var outerTap = _around;
                    if (!string.IsNullOrEmpty(name) && gestureTap == null && element.GetType().Assembly != typeof(View).Assembly)
                        _customName = name;
                    if (gestureTap != null)
                        _around = string.IsNullOrEmpty(name) ? gestureTap : null;
                    foreach (var child in element.LogicalChildren.ToList())
                        Walk(child, sb, items, layer, seen, inTappable);
                    _customName = outerName;
                    _around = outerTap;
                    if (element is SwipeView swipeView)
                        RenderSwipeItems(swipeView, sb, items, layer, gestureTap);
                    break;
            }
            FlushItems(sb, items);
        }

        /// <summary>A swipe view's side items, under its row. A tap invokes the item, and the touch lands on the row too
        /// (the swipe view's own tap gestures get it after the item, as on Android).</summary>
        void RenderSwipeItems(SwipeView swipeView, StringBuilder sb, List<ScreenItem> items, int layer, Action rowTap)
        {
            foreach (var side in new[] { swipeView.LeftItems, swipeView.RightItems, swipeView.TopItems, swipeView.BottomItems })
            {
                foreach (var swipeItem in side?.ToList() ?? new List<ISwipeItem>())
                {
                    var element = (Element)swipeItem;
                    if (element is SwipeItem { IsVisible: false } || element is VisualElement { IsVisible: false })
                        continue;
                    var text = swipeItem is SwipeItem menuItem ? menuItem.Text ?? SourceName(menuItem.IconImageSource)
                        : Join(Summary(element), string.Join(" ", element.Descendants().OfType<Image>().Select(i => SourceName(i.Source))));
                    var swipeEnabled = swipeView.IsEnabled && (element is MenuItem m ? m.IsEnabled : ((VisualElement)element).IsEnabled);
                    Add(items, layer, element.GetType().Name, NameOf(element), Short(text), swipeEnabled ? null : "disabled", element,
                        tap: swipeEnabled ? () => { swipeItem.OnInvoked(); rowTap?.Invoke(); } : null);
                }
            }
            FlushItems(sb, items);
        }

        void RenderList(ListView list, string name, StringBuilder sb, List<ScreenItem> items, int layer, HashSet<Element> seen)
        {
            if (list.Header is Element header)
                Walk(header, sb, items, layer, seen);
            else if (list.Header is string headerText)
                Add(items, layer, "Label", null, headerText, null, list);
            var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            var enabled = list.IsEnabled;
            int shown = 0;
            void Row(Cell cell, int group, int index)
            {
                // Only the first 50 rows get numbered items and have their views walked, where a
                // phone would let the user scroll to the rest. shown keeps counting past 50, so a
                // 70-row list ends with shown at 70 and the note "... 20 more rows".
                if (shown++ >= 50)
                    return;
                Add(items, layer, "ListView row", name, Short(CellText(cell)), list.SelectedItem != null && list.SelectedItem == cell.BindingContext ? "selected" : null, cell,
                    tap: enabled ? () => { if (group < 0) list.NotifyRowTapped(index, cell); else list.NotifyRowTapped(group, index, cell); } : null);
                if (cell is ViewCell viewCell)
                    Walk(viewCell.View, sb, items, layer, seen, inTappable: true);
            }
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < rows.Count; g++)
                {
                    var groupRows = rows.GetGroup(g);
                    var headerCell = groupRows.HeaderContent;
                    if (headerCell != null)
                        Add(items, layer, "ListView group", name, Short(CellText(headerCell)), null, headerCell);
                    for (int i = 0; i < groupRows.Count; i++)
                        Row(groupRows[i], g, i);
                }
            }
            else
            {
                for (int i = 0; i < rows.Count; i++)
                    Row(rows[i], -1, i);
            }
            if (shown > 50)
                sb.AppendLine("    ... " + (shown - 50) + " more rows");
            if (list.Footer is Element footer)
                Walk(footer, sb, items, layer, seen);
        }

        void RenderItems(ItemsView itemsView, string name, StringBuilder sb, List<ScreenItem> items, int layer, HashSet<Element> seen)
        {
            var source = itemsView.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            // a grouped view shows each group's header and footer (their templates bound to the group) around its items
            var groupRows = new Dictionary<object, (object group, DataTemplate template)>();
            if (itemsView is GroupableItemsView groupable && groupable.IsGrouped)
                source = source.SelectMany(g =>
                {
                    var rows = (g is IEnumerable inner ? inner.Cast<object>() : new[] { g }).ToList();
                    object header = Tuple.Create(g, "header"), footer = Tuple.Create(g, "footer");
                    if (groupable.GroupHeaderTemplate != null)
                    {
                        groupRows[header] = (g, groupable.GroupHeaderTemplate);
                        rows.Insert(0, header);
                    }
                    if (groupable.GroupFooterTemplate != null)
                    {
                        groupRows[footer] = (g, groupable.GroupFooterTemplate);
                        rows.Add(footer);
                    }
                    return rows;
                }).ToList();
            if (source.Count == 0)
            {
                if (itemsView.EmptyView is string empty)
                    Add(items, layer, "Label", null, empty, null, itemsView);
                else if (itemsView.EmptyView is View emptyView)
                    Walk(emptyView, sb, items, layer, seen);
                return;
            }
            var views = _itemViews.GetValue(itemsView, _ => new Dictionary<object, View>());
            var selectable = itemsView as SelectableItemsView;
            int shown = 0;
            foreach (var data in source)
            {
                if (groupRows.TryGetValue(data, out var groupRow))
                {
                    if (!views.TryGetValue(data, out var rowView) && (rowView = groupRow.template.CreateContent() as View) != null)
                    {
                        rowView.Parent = itemsView;
                        rowView.BindingContext = groupRow.group;
                        views[data] = rowView;
                    }
                    if (rowView != null)
                        Add(items, layer, itemsView.GetType().Name + " group " + ((Tuple<object, string>)data).Item2, name, Short(Summary(rowView)), null, rowView);
                    continue;
                }
                // As with list rows, only 50 items are shown. The loop stops at the 51st item, and
                // the note below works out the rest from the length of source.
                if (shown++ >= 50)
                    break;
                if (!views.TryGetValue(data, out var view))
                {
                    var template = itemsView.ItemTemplate;
                    if (template is DataTemplateSelector selector)
                        template = selector.SelectTemplate(data, itemsView);
                    view = template?.CreateContent() as View;
                    if (view != null)
                    {
                        view.Parent = itemsView;
                        view.BindingContext = data;
                    }
                    views[data] = view;
                }
                var selected = selectable != null && (selectable.SelectedItem == data || (selectable.SelectedItems?.Contains(data) ?? false));
                var rootTaps = view?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                Action tap = null;
                if (rootTaps != null && rootTaps.Count > 0)
                    tap = () => { foreach (var t in rootTaps) t.SendTapped(view); };
                else if (selectable != null && selectable.SelectionMode == SelectionMode.Single)
                    tap = () => selectable.SelectedItem = data;
                else if (selectable != null && selectable.SelectionMode == SelectionMode.Multiple)
                    tap = () =>
                    {
                        var now = selectable.SelectedItems.ToList();
                        if (!now.Remove(data))
                            now.Add(data);
                        selectable.UpdateSelectedItems(now);
                    };
                Add(items, layer, itemsView.GetType().Name + " item", name, Short(view == null ? data?.ToString() : Summary(view)), selected ? "selected" : null, view ?? data,
                    tap: itemsView.IsEnabled ? tap : null);
                if (view != null)
                {
                    var inner = new HashSet<Element>(seen) { view };
                    foreach (var child in view.LogicalChildren.ToList())
                        Walk(child, sb, items, layer, inner, inTappable: true);
                }
            }
            if (shown > 50)
                sb.AppendLine("    ... " + (source.Count - 50) + " more items");
        }

        static string DescribeDialog(object dialog) => dialog switch
        {
            AlertArguments a => "-- alert" + Quote(a.Title, " ") + Quote(a.Message, " ") + (a.Accept != null ? " [" + a.Accept + "]" : string.Empty) + (a.Cancel != null ? " [" + a.Cancel + "]" : string.Empty),
            ActionSheetArguments s => "-- action sheet" + Quote(s.Title, " ") + string.Concat((s.Buttons ?? Enumerable.Empty<string>()).Select(b => " [" + b + "]"))
                + (s.Destruction != null ? " [" + s.Destruction + "]" : string.Empty) + (s.Cancel != null ? " [" + s.Cancel + "]" : string.Empty),
            PromptArguments p => "-- prompt" + Quote(p.Title, " ") + Quote(p.Message, " ") + " field \"" + (p.InitialValue ?? string.Empty) + "\""
                + (string.IsNullOrEmpty(p.Placeholder) ? string.Empty : " placeholder \"" + p.Placeholder + "\"") + " [" + p.Accept + "] [" + p.Cancel + "]",
            _ => string.Empty,
        };

        // ---------------------------------------------------------------- names and texts

        string NameOf(object element)
        {
            if (element is Element e)
            {
                if (!string.IsNullOrEmpty(e.StyleId))
                    return e.StyleId;
                if (_names.Count == 0)
                    CollectNames();
                if (_names.TryGetValue(e, out var name))
                    return name;
                if (!string.IsNullOrEmpty(e.AutomationId))
                    return e.AutomationId;
            }
            return null;
        }

        void CollectNames()
        {
            _names[new object()] = null;
            var app = Application.Current;
            var roots = new List<Element>();
            if (app?.MainPage != null)
            {
                roots.Add(app.MainPage);
                roots.AddRange(app.MainPage.Navigation.ModalStack);
            }
            roots.AddRange(PopupNavigation.Instance.PopupStack);
            foreach (var root in roots)
            {
                foreach (var element in new[] { root }.Concat(root.Descendants()))
                {
                    if (NameScope.GetNameScope(element) is NameScope scope && NamesField?.GetValue(scope) is IDictionary<string, object> names)
                    {
                        foreach (var pair in names)
                        {
                            if (pair.Value != null && !_names.ContainsKey(pair.Value))
                                _names[pair.Value] = pair.Key;
                        }
                    }
                }
            }
        }

        static string LabelText(Label label) =>
            label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;

        static string CellText(Cell cell) => cell switch
        {
            TextCell text => Join(text.Text, text.Detail),
            EntryCell entry => Join(entry.Label, entry.Text),
            SwitchCell sw => Join(sw.Text, sw.On ? "on" : "off"),
            ViewCell view => Summary(view.View),
            _ => cell?.BindingContext?.ToString(),
        };

        /// <summary>The texts a view shows, in order (labels, buttons, entries).</summary>
        static string Summary(Element element)
        {
            var texts = new List<string>();
            void Collect(Element e)
            {
                if (e == null || (e is VisualElement v && !v.IsVisible))
                    return;
                switch (e)
                {
                    case Label l: texts.Add(LabelText(l)); break;
                    case Button b: texts.Add(b.Text); break;
                    case Entry en: texts.Add(en.Text); break;
                    default:
                        foreach (var c in e.LogicalChildren)
                            Collect(c);
                        break;
                }
            }
            Collect(element);
            return string.Join(" | ", texts.Where(t => !string.IsNullOrWhiteSpace(t)));
        }

        static string SourceName(ImageSource source) => source switch
        {
            FileImageSource file => file.File,
            UriImageSource uri => uri.Uri?.ToString(),
            FontImageSource font => font.Glyph,
            null => null,
            _ => source.GetType().Name,
        };

        static string Short(string text)
        {
            if (text == null)
                return null;
            text = text.Replace("\r", string.Empty).Replace("\n", "⏎");
            // The screen never shows more than 100 characters of a text: a longer one keeps its
            // first 99 and gets an ellipsis, so a 150-character label shows 99 characters and "…".
            // Line breaks show as ⏎.
            return text.Length > 100 ? text.Substring(0, 99) + "…" : text;
        }

        static string Quote(string text, string prefix) => string.IsNullOrEmpty(text) ? string.Empty : prefix + "\"" + Short(text) + "\"";

        static string Join(params string[] parts) => string.Join(", ", parts.Where(p => !string.IsNullOrEmpty(p)));

        // ---------------------------------------------------------------- commands

        /// <summary>
        /// Runs one command line (show, tap, type, pick, answer, back, home, open, network, scan, sign, camera, file,
        /// location) and returns what the screen shows then, or why the command could not be done.
        /// </summary>
        public string Execute(string line)
        {
            line = (line ?? string.Empty).Trim();
            var space = line.IndexOf(' ');
            var verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
            string error = null;
            switch (verb)
            {
                case "":
                case "show":
                    return Show();
                case "tap":
                    error = Tap(rest);
                    break;
                case "type":
                    error = SplitTarget(rest, out var typeTarget, out var text) ? Type(typeTarget, text) : "type N|name text";
                    break;
                case "pick":
                    error = SplitTarget(rest, out var pickTarget, out var option) ? Pick(pickTarget, option) : "pick N|name item";
                    break;
                case "answer":
                    error = Answer(rest);
                    break;
                case "back":
                    error = Back();
                    break;
                case "home":
                    error = Home();
                    break;
                case "open":
                    error = OpenApp();
                    break;
                case "network":
                    error = rest == "on" || rest == "off" ? SetNetwork(rest == "on") : "network on|off";
                    break;
                case "scan":
                    error = Scan(rest);
                    break;
                case "sign":
                    error = Sign(rest);
                    break;
                case "camera":
                case "file":
                    if (!File.Exists(rest))
                        error = "no file \"" + rest + "\"";
                    else if (verb == "camera")
                        _photo = Path.GetFullPath(rest);
                    else
                        _file = Path.GetFullPath(rest);
                    break;
                case "location":
                    var fix = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (fix.Length == 2 && double.TryParse(fix[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                        && double.TryParse(fix[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude))
                        Xamarin.Essentials.Geolocation.LastKnownLocation = new Xamarin.Essentials.Location(latitude, longitude);
                    else
                        error = "location LAT LON";
                    break;
                default:
                    return "commands: show | tap N|name|text | type N|name text | pick N|name item | answer button|text | back | home | open"
                        + " | network on|off | scan text|FILE.png | sign N | camera FILE | file FILE | location LAT LON | quit" + Environment.NewLine;
            }
            if (error != null)
                return error + Environment.NewLine;
            Settle(TimeSpan.FromSeconds(10));
            return Show();
        }

        static bool SplitTarget(string rest, out string target, out string value)
        {
            var space = rest.IndexOf(' ');
            target = space < 0 ? rest : rest.Substring(0, space);
            value = space < 0 ? string.Empty : rest.Substring(space + 1);
            return target.Length > 0;
        }

        /// <summary>Taps a button, image button, tap gesture, toolbar, flyout or tab item, list or collection item, swipe item, switch, check box. Null when done, else why not.</summary>
        public string Tap(string target) => MainLoop.Invoke(() =>
        {
            var blocked = Blocked();
            if (blocked != null)
                return blocked;
            Render();
            var item = Find(target, i => i.Tap != null || i.Covered, "tap");
            if (item.error != null)
                return item.error;
            if (item.found.Covered)
            {
                // A touch on an item under a popup does not reach that item. It goes to the
                // topmost popup's background, whatever the item is.
                PopupNavigation.Instance.PopupStack.LastOrDefault()?.SendBackgroundClick();
                return null;
            }
            item.found.Tap();
            return null;
        });

        /// <summary>Types text into an entry, editor, search bar, date/time picker, slider or stepper.</summary>
        public string Type(string target, string text) => MainLoop.Invoke(() =>
        {
            var blocked = Blocked();
            if (blocked != null)
                return blocked;
            Render();
            var item = Find(target, i => i.Type != null, "type into");
            if (item.error != null)
                return item.error;
            if (item.found.Covered)
                return item.found.Number + " is under a popup";
            try
            {
                item.found.Type(text);
            }
            catch (FormatException e)
            {
                return e.Message;
            }
            return null;
        });

        /// <summary>Picks an item of a picker (by its text or 1-based number), or a list/collection row by its text.</summary>
        public string Pick(string target, string option) => MainLoop.Invoke(() =>
        {
            var blocked = Blocked();
            if (blocked != null)
                return blocked;
            Render();
            var item = Find(target, i => i.Pick != null, "pick from");
            if (item.error != null)
                return item.error;
            if (item.found.Covered)
                return item.found.Number + " is under a popup";
            try
            {
                item.found.Pick(option);
            }
            catch (ArgumentException e)
            {
                return e.Message;
            }
            return null;
        });

        /// <summary>The scanner on screen sees a code: this text, or the one ZXing.Net reads in this picture file.</summary>
        public string Scan(string code) => MainLoop.Invoke(() =>
        {
            if (code.Length == 0)
                return "scan text|FILE.png";
            if (File.Exists(code))
                return ZXingScannerView.Decode(code) == null ? "no code in \"" + code + "\"" : ZXingScannerView.ScanImage(code) ? null : "no scanner is scanning";
            return ZXingScannerView.Scan(code) ? null : "no scanner is scanning";
        });

        /// <summary>A finger draws a stroke across the signature pad.</summary>
        public string Sign(string target) => MainLoop.Invoke(() =>
        {
            var blocked = Blocked();
            if (blocked != null)
                return blocked;
            Render();
            var item = Find(target, i => i.Element is SignaturePadView, "sign on");
            if (item.error != null)
                return item.error;
            if (item.found.Covered)
                return item.found.Number + " is under a popup";
            ((SignaturePadView)item.found.Element).AddStroke(new[] { new Point(10, 40), new Point(60, 10), new Point(120, 50) });
            return null;
        });

        /// <summary>Answers the alert, action sheet or prompt on top with a button (or, for a prompt, the text typed and OK).</summary>
        public string Answer(string answer)
        {
            if (_away)
                return "the app is in the background: open it";
            var native = AlertDialog.Showing;
            var dialog = Dialog;
            if (dialog == null && native == null)
                return "nothing to answer";
            if (dialog == null)
                return MainLoop.Invoke(() => native.Click(answer)) ? null : "the dialog has no button \"" + answer + "\"";
            bool Is(string button) => button != null && string.Equals(button, answer, StringComparison.OrdinalIgnoreCase);
            switch (dialog)
            {
                case AlertArguments alert:
                    if (Is(alert.Accept)) { Close(alert); alert.SetResult(true); return null; }
                    if (Is(alert.Cancel)) { Close(alert); alert.SetResult(false); return null; }
                    return "the alert has no button \"" + answer + "\"";
                case ActionSheetArguments sheet:
                    var buttons = (sheet.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { sheet.Destruction, sheet.Cancel }).Where(b => b != null).ToList();
                    var chosen = buttons.FirstOrDefault(Is);
                    if (chosen == null && int.TryParse(answer, out var n) && n >= 1 && n <= buttons.Count)
                        chosen = buttons[n - 1];
                    if (chosen == null)
                        return "the action sheet has no button \"" + answer + "\"";
                    Close(sheet);
                    sheet.SetResult(chosen);
                    return null;
                case PromptArguments prompt:
                    Close(prompt);
                    if (Is(prompt.Cancel))
                        prompt.SetResult(null);
                    else if (Is(prompt.Accept))
                        prompt.SetResult(prompt.InitialValue ?? string.Empty);
                    else
                        prompt.SetResult(prompt.MaxLength > 0 && answer.Length > prompt.MaxLength ? answer.Substring(0, prompt.MaxLength) : answer);
                    return null;
            }
            return "nothing to answer";
        }

        /// <summary>The hardware back button: an open dialog is dismissed, else the activity gets it.</summary>
        public string Back()
        {
            if (_away)
                return "the app is in the background: open it";
            var dialog = Dialog;
            switch (dialog)
            {
                case AlertArguments alert:
                    Close(alert);
                    alert.SetResult(false);
                    return null;
                case ActionSheetArguments sheet:
                    Close(sheet);
                    sheet.SetResult(sheet.Cancel);
                    return null;
                case PromptArguments prompt:
                    Close(prompt);
                    prompt.SetResult(null);
                    return null;
            }
            if (_activity.IsFinishing)
                return "the app has closed";
            MainLoop.Invoke(_activity.OnBackPressed);
            return null;
        }

        /// <summary>The home button: the app goes to the background (OnPause, OnStop: the app sleeps).</summary>
        public string Home() => MainLoop.Invoke(() =>
        {
            if (_activity.IsFinishing)
                return "the app has closed";
            if (_away)
                return "the app is in the background already";
            _away = true;
            _activity.PerformPause();
            _activity.PerformStop();
            return null;
        });

        /// <summary>The app's icon on the home screen: the app comes back (OnRestart, OnStart, OnResume: the app resumes).</summary>
        public string OpenApp() => MainLoop.Invoke(() =>
        {
            if (_activity.IsFinishing)
                return "the app has closed";
            if (!_away)
                return "the app is open already";
            _away = false;
            _activity.PerformRestart();
            _activity.PerformStart();
            _activity.PerformResume();
            return null;
        });

        /// <summary>The phone's network on or off, as airplane mode turns it: network access, the connectivity callbacks and connections follow.</summary>
        public string SetNetwork(bool on)
        {
            Xamarin.Essentials.Connectivity.AirplaneMode = !on;
            ((Android.Net.ConnectivityManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.ConnectivityService)).SetAirplaneMode(!on);
            return null;
        }

        string Blocked()
        {
            if (_activity.IsFinishing)
                return "the app has closed";
            if (_away)
                return "the app is in the background: open it";
            if (Dialog != null || AlertDialog.Showing != null)
                return "a dialog is open: answer it";
            return null;
        }

        (ScreenItem found, string error) Find(string target, Func<ScreenItem, bool> can, string what)
        {
            if (string.IsNullOrWhiteSpace(target))
                return (null, "which item?");
            target = target.Trim();
            ScreenItem found;
            if (int.TryParse(target, out var number))
            {
                found = _items.FirstOrDefault(i => i.Number == number);
                if (found == null)
                    return (null, "no item " + number);
            }
            else
            {
                var top = _items.Count == 0 ? 0 : _items.Max(i => i.Layer);
                IEnumerable<ScreenItem> Ordered(IEnumerable<ScreenItem> all) => all.Where(can).OrderByDescending(i => i.Layer == top);
                found = Ordered(_items.Where(i => i.Name == target)).FirstOrDefault()
                    ?? Ordered(_items.Where(i => string.Equals(i.Name, target, StringComparison.OrdinalIgnoreCase))).FirstOrDefault()
                    ?? Ordered(_items.Where(i => string.Equals(i.Text, target, StringComparison.OrdinalIgnoreCase))).FirstOrDefault()
                    ?? Ordered(_items.Where(i => i.Text != null && i.Text.IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0)).FirstOrDefault()
                    ?? Ordered(_items.Where(i => string.Equals(i.Kind, target, StringComparison.OrdinalIgnoreCase))).FirstOrDefault();
                if (found == null)
                    return (null, "nothing to " + what + " called \"" + target + "\"");
            }
            if (!can(found))
                return (null, "cannot " + what + " " + found.Number + " (" + found.Kind + (found.State?.Contains("disabled") == true ? ", disabled" : string.Empty) + ")");
            return (found, null);
        }

        void TypeInto(InputView input, string text)
        {
            var controller = (IVisualElementController)input;
            // IsFocused is set through its bindable key so that it goes true before the text and
            // false after it, as focus and unfocus would on a phone. If the key was not found,
            // this step and the one after the text are skipped, and the field never shows focused.
            if (IsFocusedKey != null)
                controller.SetValueFromRenderer(IsFocusedKey, true);
            // The whole text goes in at once, set as the renderer would set it, rather than one
            // keystroke at a time as a keyboard does. Text handlers therefore see one change from
            // the old text to the new. Text beyond MaxLength is cut first, so "abcdef" with
            // MaxLength 4 becomes "abcd".
            if (input.MaxLength >= 0 && text.Length > input.MaxLength)
                text = text.Substring(0, input.MaxLength);
            switch (input)
            {
                case Entry entry:
                    controller.SetValueFromRenderer(Entry.TextProperty, text);
                    // Completed is raised after every type into an Entry, as if the keyboard's
                    // done key were pressed each time. On a phone it comes only from that key.
                    entry.SendCompleted();
                    break;
                case Editor editor:
                    controller.SetValueFromRenderer(Editor.TextProperty, text);
                    break;
                case SearchBar search:
                    controller.SetValueFromRenderer(SearchBar.TextProperty, text);
                    // The search button counts as pressed after every type into a SearchBar, so
                    // its search command runs each time, where a phone runs it only when the user
                    // presses the key.
                    search.OnSearchButtonPressed();
                    break;
            }
            if (IsFocusedKey != null)
                controller.SetValueFromRenderer(IsFocusedKey, false);
            if (input is Editor done)
                done.SendCompleted();
        }

        static void PickFrom(Picker picker, string option)
        {
            var index = picker.Items.IndexOf(option);
            // An option is matched first exactly, then ignoring case, then as a case-insensitive
            // part of an option's text, and only then as a 1-based number. With options "10" and
            // "2", "2" therefore picks "2" by its text, not the second option.
            if (index < 0)
                index = picker.Items.ToList().FindIndex(i => string.Equals(i, option, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
                index = picker.Items.ToList().FindIndex(i => i != null && i.IndexOf(option, StringComparison.OrdinalIgnoreCase) >= 0);
            if (index < 0 && int.TryParse(option, out var n) && n >= 1 && n <= picker.Items.Count)
                index = n - 1;
            if (index < 0)
                throw new ArgumentException("no option \"" + option + "\"");
            picker.SelectedIndex = index;
        }

        void NavigateBack(Page leaf)
        {
            var behavior = Shell.GetBackButtonBehavior(leaf);
            if (behavior?.Command != null)
            {
                if (behavior.Command.CanExecute(behavior.CommandParameter))
                    behavior.Command.Execute(behavior.CommandParameter);
                return;
            }
            leaf.Navigation.PopAsync();
        }

        // ---------------------------------------------------------------- waiting

        /// <summary>Waits for the app to settle: the main loop idle and the screen unchanged for half a second (or the timeout).</summary>
        /// <summary>A flyout row as the phone handles a touch on it: a tap gesture on the row the shell's item template
        /// builds takes the touch (the app's own handler navigates); a row without one selects the item.</summary>
        static void TapFlyoutRow(Shell shell, Element element)
        {
            var template = element is MenuItem ? Shell.GetMenuItemTemplate(element) ?? shell.MenuItemTemplate : Shell.GetItemTemplate(element) ?? shell.ItemTemplate;
            if (template != null && !(template is DataTemplateSelector) && template.CreateContent() is View row)
            {
                var taps = row.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                if (taps.Count > 0)
                {
                    row.BindingContext = element;
                    foreach (var t in taps) t.SendTapped(row);
                    return;
                }
            }
            ((IShellController)shell).OnFlyoutItemSelected(element);
        }

        public void Settle(TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            string last = null;
            var stableSince = DateTime.UtcNow;
            while (DateTime.UtcNow < end)
            {
                // Settled means two renders more than half a second apart give the same text. A
                // screen whose text keeps changing makes this wait the whole timeout, 10 s from
                // Execute and Launch by default.
                MainLoop.WaitIdle(end - DateTime.UtcNow);
                var now = Show();
                if (now != last)
                {
                    last = now;
                    stableSince = DateTime.UtcNow;
                }
                else if (DateTime.UtcNow - stableSince > TimeSpan.FromMilliseconds(500))
                {
                    return;
                }
                Thread.Sleep(100);
            }
        }

        /// <summary>Waits until the screen's text satisfies the condition (true), or the timeout passes (false).</summary>
        public bool WaitFor(Func<string, bool> condition, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (true)
            {
                MainLoop.WaitIdle(TimeSpan.FromSeconds(1));
                if (condition(Show()))
                    return true;
                if (DateTime.UtcNow > end)
                    return false;
                Thread.Sleep(100);
            }
        }

        /// <summary>Waits until the screen shows the text.</summary>
        public bool WaitForText(string text, TimeSpan timeout) => WaitFor(s => s.Contains(text), timeout);
    }
}
