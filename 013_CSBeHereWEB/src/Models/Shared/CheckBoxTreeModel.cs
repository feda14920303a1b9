/*
 * Models a tree of checkboxes where leaf items carry integer values and a flat Checked list holds
 * the ticked values. A parent's state is derived from its children. It is checked when all
 * children are checked, and indeterminate when not all are checked but at least one is checked or
 * indeterminate. Top-level items and subitems are handed out sorted by Label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace CSBeHereWEB.Models.Shared
{
    public class CheckBoxTreeModel
    {
        public List<CheckBoxTreeItem> Items { get; }

        public string Name { get; }

        public List<int> Checked { get; set; }

        public CheckBoxTreeModel(List<CheckBoxTreeItem> items, List<int> _checked, string name)
        {
            Name = name;
            // Sorts the top-level items once here, into a new list.
            Items = items.OrderBy(x => x.Label).ToList();
            Checked = _checked;
        }

        /// <summary>
        /// Recursive. A node with subitems ignores its own Value, a leaf with a null Value is never
        /// checked, and Checked must be non-null once a valued leaf is reached.
        /// </summary>
        public bool IsChecked(CheckBoxTreeItem item)
        {
            var subitems = item.GetSubitems();

            if (subitems != null && subitems.Count > 0)
            {
                return subitems.All(x => IsChecked(x));
            }

            if (item.Value != null)
            {
                return Checked.Contains(item.Value.Value);
            }

            return false;
        }

        public bool IsIndeterminate(CheckBoxTreeItem item)
        {
            var subitems = item.GetSubitems();

            if (subitems == null || subitems.Count == 0)
            {
                return false;
            }

            // For example, children [checked, unchecked] make the parent indeterminate, while all
            // children unchecked make it false.
            return !subitems.All(x => IsChecked(x)) && subitems.Any(x => IsChecked(x) || IsIndeterminate(x));
        }
    }

    public class CheckBoxTreeItem
    {
        private List<CheckBoxTreeItem> subitems;

        public string Label { get; }
        public int? Value { get; }
        public int? InnerValue { get; }

        public CheckBoxTreeItem(string label, int? value, int? innerValue, List<CheckBoxTreeItem> subitems)
        {
            Label = label;
            Value = value;
            this.subitems = subitems;
            InnerValue = innerValue;
        }

        /// <summary>
        /// Builds a group node with no Value, so its checked state comes only from its children.
        /// </summary>
        public CheckBoxTreeItem(string label, int innerValue, List<CheckBoxTreeItem> subitems) : this(label, null, innerValue, subitems)
        {
            
        }

        public CheckBoxTreeItem(string label, int value) : this(label, value, null, null)
        {

        }


        public void AddSubitem(CheckBoxTreeItem item)
        {
            if (subitems == null)
            {
                subitems = new List<CheckBoxTreeItem>();
            }

            subitems.Add(item);
        }

        /// <summary>
        /// Returns a freshly sorted copy on each call, so adding to the returned list does not
        /// change the item. Null means no children were ever given; an empty list is treated like
        /// null by the model.
        /// </summary>
        public List<CheckBoxTreeItem> GetSubitems()
        {
            if (subitems != null)
            {
                return subitems.OrderBy(x => x.Label).ToList();
            }

            return null;
        }
    }
}
