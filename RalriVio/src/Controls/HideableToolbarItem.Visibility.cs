/*
 * A toolbar item that shows or hides itself by inserting itself into, or removing itself from, its
 * FormParent page's ToolbarItems. Xamarin.Forms ToolbarItem has no visibility flag of its own.
 * Each change to the bindable IsVisible updates that list, placing the item by Priority, and then
 * raises IsVisibleChanged. Nothing changes on the toolbar until FormParent is set, so the
 * constructor reapplies the current value after a short delay.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RalriVio.Controls
{
    public class HideableToolbarItem : ToolbarItem
    {
        /// <summary>
        /// This is the page whose ToolbarItems list is edited. While it is null, visibility changes
        /// leave every toolbar untouched.
        /// </summary>
        public ContentPage FormParent { get; set; }


        public HideableToolbarItem()
        {
            InitVisibility();
        }

        /// <summary>
        /// The constructor runs before an object initializer can set FormParent or IsVisible.
        /// Waiting 100 ms and then applying the current value lets those assignments land first.
        /// </summary>
        private async void InitVisibility()
        {
            await Task.Delay(100);
            OnIsVisibleChanged(this, false, IsVisible);
        }

        public bool IsVisible
        {
            get
            {
                return (bool)GetValue(IsVisibleProperty);
            }
            set
            {
                SetValue(IsVisibleProperty, value);
            }
        }


        /// <summary>
        /// A bindable version of the IsVisible property for this toolbar item.
        /// </summary>
        public static readonly BindableProperty IsVisibleProperty =
            BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(HideableToolbarItem), false,
                BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
                {
                    // IsVisibleChanged fires even when the toolbar is left as it was, for example
                    // when FormParent is null or for an iOS secondary item.
                    OnIsVisibleChanged(bindable, (bool)oldValue, (bool)newValue);
                    ((HideableToolbarItem)bindable).IsVisibleChanged?.Invoke(bindable, new EventArgs());
                });

        public event EventHandler<EventArgs> IsVisibleChanged;

        /// <summary>
        /// A callback called when the bindable version changes.
        /// </summary>
        /// <param name="bindable">Bindable.</param>
        /// <param name="oldvalue">Oldvalue.</param>
        /// <param name="newvalue">Newvalue.</param>
        private static void OnIsVisibleChanged(BindableObject bindable, bool oldvalue, bool newvalue)
        {
            var item = bindable as HideableToolbarItem;
            if (item?.FormParent == null)
                return;

            // On iOS, secondary items are never added or removed here, so they stay as the page
            // declared them.
            if (Xamarin.Forms.Device.RuntimePlatform == "iOS" && item.Order == ToolbarItemOrder.Secondary)
            {
                return;
            }

            var items = item.FormParent.ToolbarItems;
            // The Contains checks prevent a duplicate insert and a removal of an item that is not
            // present.
            if (newvalue && !items.Contains(item))
            {
                var index = FindIndexByPriority(items, item.Priority);
                items.Insert(index, item);
            }
            else if (!newvalue && items.Contains(item))
            {
                items.Remove(item);
            }
        }

        /// <summary>
        /// Finds where this toolbar item has to go in the list of toolbar items.
        /// </summary>
        /// <returns>The index by priority.</returns>
        /// <param name="items">Items.</param>
        /// <param name="priority">Priority.</param>
        private static int FindIndexByPriority(IList<ToolbarItem> items, int priority)
        {
            // Returns the index of the first item with a strictly higher priority, or the list's
            // count if there is none. Equal priorities therefore go after existing ones. For
            // example, with priorities [0, 1, 3], inserting priority 1 returns index 2.
            int i = 0;
            foreach (var item in items)
            {
                if (item.Priority > priority)
                {
                    return i;
                }
                i ++;
            }
            return i;
        }
    }
}
