/*
 * Declares attached dependency properties that let XAML tab or document elements carry a title
 * string, active and selected flags, and a close command. Each property is a static registration
 * field plus a static Get/Set pair that XAML uses to read and write the value on any
 * DependencyObject. The change callbacks wired to the title and selected flags have empty bodies,
 * so setting any of these only stores the value for bindings and triggers to read.
 */
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lantavex.UI.Desktop
{
    public static class AttachedProperties
    {
        // Property name
        public static readonly DependencyProperty TabTitleProperty =
            DependencyProperty.RegisterAttached("TabTitle", typeof(string), typeof(AttachedProperties), new PropertyMetadata(TabTitleChanged));

        /// <summary>
        /// Returns null when no title has been set, because the registration gives no default
        /// value.
        /// </summary>
        public static string GetTabTitle(DependencyObject obj)
        {
            return (string)obj.GetValue(TabTitleProperty);
        }

        public static void SetTabTitle(DependencyObject obj, string value)
        {
            obj.SetValue(TabTitleProperty, value);
        }

        private static void TabTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public static readonly DependencyProperty IsActiveDocumentProperty =
            DependencyProperty.RegisterAttached("IsActiveDocument", typeof(bool), typeof(AttachedProperties));

        /// <summary>
        /// The cast is safe on an unset element because WPF gives a bool property with no explicit
        /// default the value false, which also holds for IsSelectedDocument.
        /// </summary>
        public static bool GetIsActiveDocument(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsActiveDocumentProperty);
        }

        public static void SetIsActiveDocument(DependencyObject obj, bool value)
        {
            obj.SetValue(IsActiveDocumentProperty, value);
        }

        // Property name
        public static readonly DependencyProperty IsSelectedDocumentProperty =
            DependencyProperty.RegisterAttached("IsSelectedDocument", typeof(bool), typeof(AttachedProperties), new PropertyMetadata(IsSelectedDocumentChanged));

        public static bool GetIsSelectedDocument(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsSelectedDocumentProperty);
        }

        public static void SetIsSelectedDocument(DependencyObject obj, bool value)
        {
            obj.SetValue(IsSelectedDocumentProperty, value);
        }

        private static void IsSelectedDocumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }



        public static readonly DependencyProperty CloseTabCommandProperty =
            DependencyProperty.RegisterAttached("CloseTabCommand", typeof(ICommand), typeof(AttachedProperties));

        /// <summary>
        /// Returns null until a command has been set on the element.
        /// </summary>
        public static ICommand GetCloseTabCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(CloseTabCommandProperty);
        }

        public static void SetCloseTabCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(CloseTabCommandProperty, value);
        }

    }
}
