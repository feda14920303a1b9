/*
 * A check box tree whose check marks live only in the control's CheckedItems collection, not in
 * the nodes. A leaf asks the tree whether its item, compared by key, is in the collection. A
 * structure node derives its state from the leaves below it. Setting a node routes its leaves'
 * items through SetItemsChecked, which changes the collection under one reset event.
 * CheckedItemsChanged and CheckedItemsCollectionChanged then call RefreshChecks, so every node
 * collected by Init raises IsChecked again. A subclass's CreateTree must call Init, or no node is
 * refreshed.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lantavex.Entity;

namespace Csbehere.CommonControls
{
    /// <summary>
    /// A node of a check box tree. A node is checked when all leaves below it are, unchecked when none is,
    /// else undetermined (null); checking it checks all its leaves.
    /// </summary>
    public abstract class TreeNodeAnc : INotifyPropertyChanged
    {
        private bool isExpanded;
        public bool IsExpanded
        {
            get => isExpanded;
            set
            {
                isExpanded = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsExpanded)));
            }
        }

        public abstract bool? IsChecked { get; set; }

        /// <summary>
        /// Only leaf nodes, at any depth; a TreeNode contributes its children's leaves.
        /// </summary>
        internal abstract IEnumerable<TreeNodeAnc> Leaves();

        /// <summary>
        /// The node itself plus, for a TreeNode, all its descendants. Init flattens this so
        /// RefreshChecks reaches intermediate nodes too.
        /// </summary>
        internal virtual IEnumerable<TreeNodeAnc> Nodes() => new[] { this };

        /// <summary>
        /// Only LeafNode&lt;T&gt; overrides this, so TreeNode can reach the typed tree through its
        /// first leaf.
        /// </summary>
        internal virtual void CheckLeaves(IEnumerable<TreeNodeAnc> leaves, bool value) { }

        /// <summary>
        /// Nodes store no check state, so this is the only way bound check boxes learn that the
        /// collection changed.
        /// </summary>
        internal void RaiseChecked() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked)));

        public event PropertyChangedEventHandler PropertyChanged;
    }

    public class TreeNode : TreeNodeAnc
    {
        public IEnumerable<TreeNodeAnc> children { get; set; } = new List<TreeNodeAnc>();

        internal override IEnumerable<TreeNodeAnc> Leaves() => children.SelectMany(c => c.Leaves());

        internal override IEnumerable<TreeNodeAnc> Nodes() => base.Nodes().Concat(children.SelectMany(c => c.Nodes()));

        public override bool? IsChecked
        {
            get
            {
                // Take(2) stops once two different states are seen. Example: leaves true, true,
                // false give [true, false], so the result is null. All true gives [true]. No
                // leaves gives false.
                var states = Leaves().Select(l => l.IsChecked).Distinct().Take(2).ToList();
                return states.Count == 0 ? false : states.Count == 1 ? states[0] : null;
            }
            set
            {
                // A three-state box can pass null when cycling; there is nothing to apply.
                if (value == null)
                    return;
                var leaves = Leaves().ToList();
                // An empty subtree has no first leaf, so nothing changes.
                leaves.FirstOrDefault()?.CheckLeaves(leaves, value.Value);
            }
        }
    }

    public class LeafNode<T> : TreeNodeAnc where T : class, IKeyEquatable<T>
    {
        public T data { get; set; }

        public CheckBoxTree<T> tree { get; set; }

        internal override IEnumerable<TreeNodeAnc> Leaves() => new[] { this };

        public override bool? IsChecked
        {
            // Read from the tree each time by key, so an equal-keyed copy in CheckedItems counts
            // as checked.
            get => tree.IsItemChecked(data);
            // null maps to false, which removes the item.
            set => tree.SetItemsChecked(new[] { data }, value == true);
        }

        /// <summary>
        /// Every leaf under a node must be a LeafNode&lt;T&gt;; Cast throws on any other type.
        /// </summary>
        internal override void CheckLeaves(IEnumerable<TreeNodeAnc> leaves, bool value)
            => tree.SetItemsChecked(leaves.Cast<LeafNode<T>>().Select(l => l.data), value);
    }

    /// <summary>
    /// A tree of items under structure nodes, whose checked leaves are the items in CheckedItems. CreateTree builds the
    /// nodes and hands them to Init.
    /// </summary>
    public abstract class CheckBoxTree<T> : UserControl where T : class, IKeyEquatable<T>
    {
        public SuppressableObservableCollection<T> CheckedItems
        {
            get => (SuppressableObservableCollection<T>)GetValue(CheckedItemsProperty);
            set => SetValue(CheckedItemsProperty, value);
        }
        public static readonly DependencyProperty CheckedItemsProperty =
            DependencyProperty.Register("CheckedItems", typeof(SuppressableObservableCollection<T>), typeof(CheckBoxTree<T>),
                new PropertyMetadata(null, CheckedItemsChanged));

        /// <summary>
        /// Moves the subscription to the new collection, then refreshes, since every state derives
        /// from it.
        /// </summary>
        private static void CheckedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (CheckBoxTree<T>)d;
            if (e.OldValue is INotifyCollectionChanged o)
                o.CollectionChanged -= c.CheckedItemsCollectionChanged;
            if (e.NewValue is INotifyCollectionChanged n)
                n.CollectionChanged += c.CheckedItemsCollectionChanged;
            c.RefreshChecks();
        }

        private void CheckedItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => RefreshChecks();

        protected List<LeafNode<T>> leaves = new List<LeafNode<T>>();

        private List<TreeNodeAnc> nodes = new List<TreeNodeAnc>();

        protected abstract void CreateTree();

        protected void Init(IEnumerable<TreeNodeAnc> roots, IEnumerable<LeafNode<T>> aleaves, TreeView tree)
        {
            var rootlist = roots.ToList();
            leaves = aleaves.ToList();
            nodes = rootlist.SelectMany(r => r.Nodes()).ToList();
            tree.ItemsSource = rootlist;
        }

        /// <summary>
        /// null matches only null; otherwise KeyEquals decides, not reference identity.
        /// </summary>
        private static bool Same(T a, T b) => a == null ? b == null : b != null && a.KeyEquals(b);

        internal bool IsItemChecked(T item) => CheckedItems != null && CheckedItems.Any(ci => Same(ci, item));

        internal void SetItemsChecked(IEnumerable<T> items, bool value)
        {
            if (CheckedItems == null)
                return;
            // Skips items already in the wanted state, so adding never duplicates, and an empty
            // change raises no event.
            var changed = items.Where(i => IsItemChecked(i) != value).ToList();
            if (!changed.Any())
                return;
            // One reset from FireChangedEvents triggers a single RefreshChecks instead of one per
            // item.
            CheckedItems.SuppressChangedEvents(value ? NotifyCollectionChangedAction.Add : NotifyCollectionChangedAction.Remove);
            foreach (var item in changed)
            {
                if (value)
                    CheckedItems.Add(item);
                else
                    foreach (var ci in CheckedItems.Where(ci => Same(ci, item)).ToList())
                        CheckedItems.Remove(ci);
            }
            CheckedItems.FireChangedEvents();
        }

        private void RefreshChecks()
        {
            foreach (var n in nodes)
                n.RaiseChecked();
        }
    }
}
