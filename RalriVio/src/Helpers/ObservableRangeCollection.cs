using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace RalriVio.Helpers
{
    /// <summary>
    /// An ObservableCollection that adds, removes or replaces many items with one change
    /// notification, so a bound list redraws once instead of once per item.
    /// </summary>
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        public ObservableRangeCollection()
        {
        }

        public ObservableRangeCollection(IEnumerable<T> collection) : base(collection)
        {
        }

        /// <summary>
        /// Adds the items at the end; the notification is one Add of all of them, or a Reset.
        /// </summary>
        public void AddRange(IEnumerable<T> collection, NotifyCollectionChangedAction notificationMode = NotifyCollectionChangedAction.Add)
        {
            if (collection == null)
                throw new ArgumentNullException(nameof(collection));
            CheckReentrancy();
            var added = collection.ToList();
            if (added.Count == 0)
                return;
            var startIndex = Count;
            foreach (var item in added)
                Items.Add(item);
            if (notificationMode == NotifyCollectionChangedAction.Reset)
            {
                RaiseReset();
                return;
            }
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, added, startIndex));
        }

        public void RemoveRange(IEnumerable<T> collection, NotifyCollectionChangedAction notificationMode = NotifyCollectionChangedAction.Reset)
        {
            if (collection == null)
                throw new ArgumentNullException(nameof(collection));
            CheckReentrancy();
            var removed = false;
            foreach (var item in collection.ToList())
                removed |= Items.Remove(item);
            if (removed)
                RaiseReset();
        }

        public void Replace(T item)
        {
            ReplaceRange(new[] { item });
        }

        /// <summary>
        /// Clears the collection and fills it with the given items.
        /// </summary>
        public void ReplaceRange(IEnumerable<T> collection)
        {
            if (collection == null)
                throw new ArgumentNullException(nameof(collection));
            CheckReentrancy();
            var items = collection.ToList();
            Items.Clear();
            foreach (var item in items)
                Items.Add(item);
            RaiseReset();
        }

        void RaiseReset()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
