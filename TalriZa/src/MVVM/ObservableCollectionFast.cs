/*
 * Makes Reset, AddRange and RemoveAll change the inner Items list directly, which raises no
 * per-item events, and then calls RaiseReset once. That one call announces Count, the indexer and
 * a Reset collection change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace TalriZa.MVVM
{
    /// <summary>
    /// An observable collection whose bulk changes raise one reset, not one event per item.
    /// </summary>
    public class ObservableCollectionFast<T> : ObservableCollection<T>
    {
        public ObservableCollectionFast()
        {
        }

        public ObservableCollectionFast(IEnumerable<T> items)
            : base(items)
        {
        }

        /// <summary>
        /// Replaces the whole content.
        /// </summary>
        public void Reset(IEnumerable<T> items)
        {
            // The items are copied before Clear because they may be a lazy query over this same
            // collection, which clearing would empty first.
            var list = items.ToList();
            Items.Clear();
            foreach (var item in list)
            {
                Items.Add(item);
            }
            RaiseReset();
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
            {
                Items.Add(item);
            }
            RaiseReset();
        }

        public void RemoveAll(Func<T, bool> predicate)
        {
            // The matches are copied first, since removing from Items while enumerating it would
            // throw.
            foreach (var item in Items.Where(predicate).ToList())
            {
                Items.Remove(item);
            }
            RaiseReset();
        }

        private void RaiseReset()
        {
            // Bindings to Count or the indexer listen for these property names, so the events must
            // be raised here.
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
