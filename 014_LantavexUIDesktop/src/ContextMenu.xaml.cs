/*
 * A WPF user control that exposes two ButtonData collections and a boolean flag as dependency
 * properties, so markup or a view model can bind the menu's contents and state. The click handler
 * inverts the flag, and any binding on FavouritesToggle sees the change.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Lantavex.UI.Desktop
{
    public partial class ContextMenu : UserControl
    {
        public ContextMenu()
        {
            // Loads the control's XAML markup, which has to happen before any named element in it
            // is used.
            InitializeComponent();
        }

        // ========== Dependency Properties ==========
        public static readonly DependencyProperty ModuleActionsProperty =
            DependencyProperty.Register(
                nameof(ModuleActions),
                typeof(IEnumerable<ButtonData>),
                typeof(ContextMenu));

        /// <summary>
        /// Registered without metadata, so it stays null until a binding or caller assigns a
        /// collection.
        /// </summary>
        public static readonly DependencyProperty FavouritesProperty =
            DependencyProperty.Register(
                nameof(Favourites),
                typeof(IEnumerable<ButtonData>),
                typeof(ContextMenu));

        public static readonly DependencyProperty FavouritesToggleProperty =
            DependencyProperty.Register(
                nameof(FavouritesToggle),
                typeof(bool),
                typeof(ContextMenu));

        // ========== Bindable Properties ==========
        public IEnumerable<ButtonData> ModuleActions
        {
            get => (IEnumerable<ButtonData>)GetValue(ModuleActionsProperty);
            set => SetValue(ModuleActionsProperty, value);
        }

        public IEnumerable<ButtonData> Favourites
        {
            get => (IEnumerable<ButtonData>)GetValue(FavouritesProperty);
            set => SetValue(FavouritesProperty, value);
        }

        public bool FavouritesToggle
        {
            // With no metadata given, WPF uses the type's default, so this reads false until set.
            get => (bool)GetValue(FavouritesToggleProperty);
            set => SetValue(FavouritesToggleProperty, value);
        }

        // ========== Event Handlers ==========
        private void FavouritesToggle_Click(object sender, RoutedEventArgs e)
        {
            // Assigning through the property goes through SetValue, so bindings are notified of
            // each flip.
            FavouritesToggle = !FavouritesToggle;
        }
    }
}
