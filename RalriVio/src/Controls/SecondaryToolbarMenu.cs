/*
 * Adds an overflow toolbar button that, when tapped, opens a popup listing the texts of the
 * visible items in SecondaryItems, sorted by Priority; picking a row runs that item's command.
 * Assigning SecondaryItems calls Initialize, which builds the list and popup page and subscribes
 * to each item's IsVisibleChanged so the list is rebuilt through UpdateVisible whenever an item is
 * shown or hidden. Until a list is assigned, popupPage and listView are null, so tapping does
 * nothing and UpdateVisible returns early.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace RalriVio.Controls
{
    public class SecondaryToolbarMenu : HideableToolbarItem
    {
        public static readonly BindableProperty SecondaryItemsProperty = BindableProperty.Create("SecondaryItems",
                typeof(List<HideableToolbarItem>),
                typeof(SecondaryToolbarMenu),
                null,
                BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                (bindable as SecondaryToolbarMenu).Initialize(newValue as List<HideableToolbarItem>)
                );

        public List<HideableToolbarItem> SecondaryItems
        {
            get { return (List<HideableToolbarItem>)GetValue(SecondaryItemsProperty); }
            set { SetValue(SecondaryItemsProperty, value); }
        }

        PopupPage popupPage;
        ListView listView;

        int lvRowHeight = 40;

        public SecondaryToolbarMenu() : base()
        {
            // The button starts visible only on iOS and hidden on every other platform.
            IsVisible = Device.RuntimePlatform == Device.iOS;
            Order = ToolbarItemOrder.Secondary;
            IconImageSource = ImageSource.FromFile("more.png");
            Priority = 10;

            Command = new Command(() => ToolClicked());
        }

        private async void ToolClicked()
        {
            // Nothing to show until SecondaryItems has been assigned and Initialize has built the
            // page.
            if (popupPage == null)
                return;
            await PopupNavigation.Instance.PushAsync(popupPage, true);
        }
        

        private void Initialize(List<HideableToolbarItem> items)
        {
            if (items == null)
                return;

            items.ForEach(i =>
            {
                // Toggling any item's visibility rebuilds the rows, so the popup always reflects
                // the current IsVisible state.
                i.IsVisibleChanged += (sd, er) =>
                {
                    UpdateVisible();
                };
            });


            listView = new ListView
            {
                BackgroundColor = Color.Black,
                WidthRequest = 200,
                RowHeight = lvRowHeight,
                SeparatorVisibility = SeparatorVisibility.None,
                ItemTemplate = new DataTemplate(() =>
                {
                    Label label = new Label
                    {
                        TextColor = Color.White,
                        FontSize = 18,
                        VerticalOptions = LayoutOptions.Center,
                        Margin = 12,
                    };

                    label.SetBinding(Label.TextProperty, ".");

                    return new ViewCell { View = new StackLayout { Children = { label } } };
                })
            };

            listView.ItemSelected += ListView_ItemSelected;

            //iOS에서는 InAbsoluteLayout이 정상적으로 동작되지 않기 때문에 Frame으로 한번 감싸주었다
            var frame = new Frame
            {
                Content = new StackLayout { Children = { listView } },
                Padding = new Thickness(0, 15, 0, 15),
                BackgroundColor = Color.Transparent
            };
            // Width and height of -1 let the frame size itself to its content, while the
            // proportional position pins it near the top-right corner.
            AbsoluteLayout.SetLayoutBounds(frame, new Rectangle(0.99, 0.02, -1, -1));
            AbsoluteLayout.SetLayoutFlags(frame, AbsoluteLayoutFlags.PositionProportional);

            var absLayout = new AbsoluteLayout
            {
                Children = { frame },
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                WidthRequest = frame.Width,
                HeightRequest = frame.Height
            };

            popupPage = new PopupPage { Content = absLayout, CloseWhenBackgroundIsClicked = true };

            // Fills the rows right away so the first open already shows the current items.
            UpdateVisible();

        }


        async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // A null selection arrives when the handler itself clears SelectedItem below, and is
            // ignored.
            if (e.SelectedItem == null || SecondaryItems == null)
                return;

            // Rows hold only texts, so the item is matched back by Text; if two items share a
            // text, the first in SecondaryItems wins.
            var item = SecondaryItems.Find(s => s.Text?.ToString() == e.SelectedItem.ToString());
            var command = item?.Command;
            // With no command the popup stays open and the row stays selected.
            if (command == null)
                return;

            command.Execute(item.CommandParameter);
            await PopupNavigation.Instance.PopAsync();
            // Clearing the selection lets the same row be picked again, since ItemSelected fires
            // only when the selection changes.
            listView.SelectedItem = null;
        }

        private void UpdateVisible()
        {
            if (listView == null)
                return;

            // Hidden items are dropped and the rest sorted by Priority; a null list gives an empty
            // array rather than failing.
            var items = SecondaryItems?.FindAll(t => t.IsVisible).OrderBy(t => t.Priority)
                .Select(i => i.Text).ToArray() ?? new string[] { };

            listView.ItemsSource = items;
            // Sizes the list to its rows, e.g. 3 visible items × 40 gives a height of 120.
            listView.HeightRequest = lvRowHeight * items.Length;
        }
    }
}
