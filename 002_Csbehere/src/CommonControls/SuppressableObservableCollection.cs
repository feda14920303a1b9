using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Csbehere.CommonControls
{
    /// <summary>
    /// An observable collection whose change events can be held back while many items change and then raised once,
    /// as a reset (views take no ranges).
    /// </summary>
    public class SuppressableObservableCollection<T> : ObservableCollection<T>
    {
        private bool suppressed;

        public SuppressableObservableCollection() { }

        public SuppressableObservableCollection(IEnumerable<T> items) : base(items) { }

        /// <summary>
        /// The action names the kind of the changes to come; they are announced by FireChangedEvents.
        /// </summary>
        public void SuppressChangedEvents(NotifyCollectionChangedAction action) => suppressed = true;

        public void FireChangedEvents()
        {
            suppressed = false;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!suppressed)
                base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (!suppressed)
                base.OnPropertyChanged(e);
        }

        public void Remove(Func<T, bool> predicate)
        {
            var removed = this.Where(predicate).ToList();
            if (!removed.Any())
                return;
            SuppressChangedEvents(NotifyCollectionChangedAction.Remove);
            foreach (var item in removed)
                Remove(item);
            FireChangedEvents();
        }
    }
}
