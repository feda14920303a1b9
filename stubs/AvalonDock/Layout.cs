// Stands in for AvalonDock.Layout of Dirkster.AvalonDock (not served): the layout model that a DockingManager shows.
// Only the elements and members the desktop client uses: a root with one panel of anchorable panes and document panes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace AvalonDock.Layout
{
    public abstract class LayoutElement : DependencyObject
    {
        public LayoutElement Parent { get; internal set; }

        internal virtual IEnumerable<LayoutElement> ChildElements => Enumerable.Empty<LayoutElement>();

        internal LayoutRoot Root
        {
            get
            {
                LayoutElement e = this;
                while (e.Parent != null)
                    e = e.Parent;
                return e as LayoutRoot;
            }
        }
    }

    public abstract class LayoutGroup<T> : LayoutElement where T : LayoutElement
    {
        protected LayoutGroup()
        {
            Children.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null)
                    foreach (LayoutElement child in e.NewItems)
                        child.Parent = this;
                if (e.OldItems != null)
                    foreach (LayoutElement child in e.OldItems)
                        child.Parent = null;
                Root?.Manager?.LayoutChanged(this, e);
            };
        }

        public ObservableCollection<T> Children { get; } = new ObservableCollection<T>();

        internal override IEnumerable<LayoutElement> ChildElements => Children;
    }

    [ContentProperty(nameof(RootPanel))]
    public class LayoutRoot : LayoutElement
    {
        LayoutPanel rootPanel;

        public LayoutPanel RootPanel
        {
            get => rootPanel;
            set
            {
                rootPanel = value;
                if (value != null)
                    value.Parent = this;
            }
        }

        internal DockingManager Manager { get; set; }

        internal override IEnumerable<LayoutElement> ChildElements => rootPanel == null ? Enumerable.Empty<LayoutElement>() : new[] { rootPanel };
    }

    [ContentProperty(nameof(Children))]
    public class LayoutPanel : LayoutGroup<LayoutElement>
    {
        public Orientation Orientation { get; set; }
    }

    [ContentProperty(nameof(Children))]
    public class LayoutAnchorablePane : LayoutGroup<LayoutAnchorable>
    {
        public GridLength DockWidth { get; set; } = new GridLength(1, GridUnitType.Star);
    }

    [ContentProperty(nameof(Children))]
    public class LayoutDocumentPane : LayoutGroup<LayoutDocument>
    {
    }

    [ContentProperty(nameof(Content))]
    public abstract class LayoutContent : LayoutElement
    {
        public object Content { get; set; }

        public string Title { get; set; }

        public bool CanClose { get; set; } = true;
    }

    public class LayoutAnchorable : LayoutContent
    {
        /// <summary>
        /// Nothing in this stub reads CanHide, while in AvalonDock it decides whether the
        /// anchorable offers a hide command.
        /// </summary>
        public bool CanHide { get; set; } = true;
    }

    public class LayoutDocument : LayoutContent
    {
        bool isActive;
        bool isSelected;

        public event EventHandler IsActiveChanged;

        public bool IsActive
        {
            get => isActive;
            set
            {
                if (isActive == value)
                    return;
                isActive = value;
                if (value)
                    Root?.Manager?.Activate(this);
                IsActiveChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                isSelected = value;
                if (value)
                    Root?.Manager?.Select(this);
            }
        }

        /// <summary>
        /// True for the document that was made active last, while it is open.
        /// </summary>
        public bool IsLastFocusedDocument => Root?.Manager?.LastFocusedDocument == this;

        /// <summary>
        /// Closes the document unless a DocumentClosing handler cancels.
        /// </summary>
        public void Close()
        {
            var manager = Root?.Manager;
            if (manager != null)
                manager.Close(this);
            else
                (Parent as LayoutDocumentPane)?.Children.Remove(this);
        }
    }

    public static class Extensions
    {
        public static IEnumerable<LayoutElement> Descendents(this LayoutElement element)
        {
            foreach (var child in element.ChildElements)
            {
                yield return child;
                foreach (var descendent in child.Descendents())
                    yield return descendent;
            }
        }
    }
}
