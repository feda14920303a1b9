// Stands in for AvalonDock.DockingManager of Dirkster.AvalonDock (not served): shows the anchorables of its layout
// side by side and the documents of each document pane as tabs of a plain TabControl, with a close button per tab.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using AvalonDock.Layout;

namespace AvalonDock
{
    public class DocumentClosingEventArgs : EventArgs
    {
        public DocumentClosingEventArgs(LayoutDocument document)
        {
            Document = document;
        }

        public LayoutDocument Document { get; }

        public bool Cancel { get; set; }
    }

    public class DocumentClosedEventArgs : EventArgs
    {
        public DocumentClosedEventArgs(LayoutDocument document)
        {
            Document = document;
        }

        public LayoutDocument Document { get; }
    }

    [ContentProperty(nameof(Layout))]
    public class DockingManager : ContentControl
    {
        readonly Dictionary<LayoutDocumentPane, TabControl> tabControls = new Dictionary<LayoutDocumentPane, TabControl>();
        LayoutRoot layout;

        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;

        public event EventHandler<DocumentClosedEventArgs> DocumentClosed;

        public LayoutRoot Layout
        {
            get => layout;
            set
            {
                layout = value;
                layout.Manager = this;
                tabControls.Clear();
                // This stub builds a fixed grid of panes each time Layout is assigned, with no
                // splitters, floating windows, dragging or auto-hide. AvalonDock instead lets the
                // user resize, float and redock its panes.
                Content = layout.RootPanel == null ? null : BuildPanel(layout.RootPanel);
            }
        }

        internal LayoutDocument LastFocusedDocument { get; private set; }

        UIElement BuildPanel(LayoutPanel panel)
        {
            var grid = new Grid();
            int i = 0;
            foreach (var child in panel.Children)
            {
                UIElement view;
                GridLength size = new GridLength(1, GridUnitType.Star);
                switch (child)
                {
                    case LayoutPanel p:
                        view = BuildPanel(p);
                        break;
                    case LayoutAnchorablePane ap:
                        var stack = new DockPanel();
                        foreach (var a in ap.Children)
                            stack.Children.Add(new ContentControl { Content = a.Content });
                        view = stack;
                        size = ap.DockWidth;
                        break;
                    case LayoutDocumentPane dp:
                        var tabs = new TabControl();
                        tabs.SelectionChanged += (s, e) =>
                        {
                            if (e.OriginalSource == tabs && tabs.SelectedItem is TabItem ti)
                                ((LayoutDocument)ti.Tag).IsActive = true;
                        };
                        tabControls[dp] = tabs;
                        foreach (var d in dp.Children)
                            tabs.Items.Add(CreateTab(d));
                        view = tabs;
                        break;
                    default:
                        continue;
                }
                if (panel.Orientation == Orientation.Horizontal)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = size });
                    Grid.SetColumn(view, i);
                }
                else
                {
                    grid.RowDefinitions.Add(new RowDefinition { Height = size });
                    Grid.SetRow(view, i);
                }
                grid.Children.Add(view);
                i++;
            }
            return grid;
        }

        TabItem CreateTab(LayoutDocument document)
        {
            var title = new TextBlock();
            if (document.Title != null)
                title.Text = document.Title;
            else
                title.SetBinding(TextBlock.TextProperty, new Binding("Title") { Source = document.Content });
            var close = new Button { Content = "×", Margin = new Thickness(4, 0, 0, 0), Padding = new Thickness(2, 0, 2, 0), Visibility = document.CanClose ? Visibility.Visible : Visibility.Collapsed };
            close.Click += (s, e) => document.Close();
            var header = new StackPanel { Orientation = Orientation.Horizontal };
            header.Children.Add(title);
            header.Children.Add(close);
            return new TabItem { Header = header, Content = document.Content, Tag = document };
        }

        TabItem FindTab(LayoutDocument document)
        {
            return tabControls.Values.SelectMany(t => t.Items.OfType<TabItem>()).FirstOrDefault(ti => ti.Tag == document);
        }

        internal void LayoutChanged(LayoutElement group, NotifyCollectionChangedEventArgs e)
        {
            if (!(group is LayoutDocumentPane pane) || !tabControls.TryGetValue(pane, out var tabs))
                return;
            if (e.OldItems != null)
                foreach (LayoutDocument d in e.OldItems)
                {
                    var tab = FindTab(d);
                    if (tab != null)
                        tabs.Items.Remove(tab);
                    if (LastFocusedDocument == d)
                        LastFocusedDocument = null;
                }
            if (e.NewItems != null)
                foreach (LayoutDocument d in e.NewItems)
                    tabs.Items.Add(CreateTab(d));
        }

        internal void Select(LayoutDocument document)
        {
            var tab = FindTab(document);
            if (tab != null)
                tab.IsSelected = true;
        }

        internal void Activate(LayoutDocument document)
        {
            var previous = LastFocusedDocument;
            LastFocusedDocument = document;
            Select(document);
            if (previous != null && previous != document)
                previous.IsActive = false;
        }

        internal void Close(LayoutDocument document)
        {
            var closing = new DocumentClosingEventArgs(document);
            DocumentClosing?.Invoke(this, closing);
            if (closing.Cancel)
                return;
            var wasActive = document.IsActive;
            (document.Parent as LayoutDocumentPane)?.Children.Remove(document);
            document.IsActive = false;
            if (wasActive)
            {
                var next = Layout.Descendents().OfType<LayoutDocument>().LastOrDefault();
                if (next != null)
                    next.IsActive = true;
            }
            DocumentClosed?.Invoke(this, new DocumentClosedEventArgs(document));
        }
    }
}
