using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Lantavex.UI.Generic
{
    /// <summary>
    /// An item shown with a check box: checked while the item is in InnerSet; checking adds it there, unchecking
    /// removes it, and either marks the row changed.
    /// </summary>
    public class ItemAndChecked<T> : INotifyPropertyChanged
    {
        public ItemAndChecked() { }

        public ItemAndChecked(T item, ICollection<T> innerSet)
        {
            Item = item;
            InnerSet = innerSet;
        }

        public T Item { get; set; }

        public ICollection<T> InnerSet { get; set; }

        public bool Checked
        {
            get => InnerSet.Contains(Item);
            set
            {
                if (value == Checked)
                    return;
                if (value)
                    InnerSet.Add(Item);
                else
                    InnerSet.Remove(Item);
                ChangedFlag = true;
                RaisePropertyChanged(nameof(Checked));
            }
        }

        public bool ChangedFlag { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    public class ItemsAndChecked<T> : List<ItemAndChecked<T>>
    {
        public ItemsAndChecked(IEnumerable<ItemAndChecked<T>> items) : base(items) { }

        public ItemsAndChecked(IEnumerable<T> all, ICollection<T> innerSet) : base(all.Select(i => new ItemAndChecked<T>(i, innerSet))) { }

        /// <summary>
        /// True while some row changed; setting it sets every row's flag.
        /// </summary>
        public bool ItemChangedFlag
        {
            get => this.Any(i => i.ChangedFlag);
            set => ForEach(i => i.ChangedFlag = value);
        }
    }
}
