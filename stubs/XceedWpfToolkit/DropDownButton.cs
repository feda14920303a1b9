// Stands in for Xceed.Wpf.Toolkit.DropDownButton of Extended.Wpf.Toolkit (not served): a toggle button that opens
// its drop-down content in a popup below itself.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Xceed.Wpf.Toolkit
{
    public class DropDownButton : ToggleButton
    {
        public static readonly DependencyProperty DropDownContentProperty =
            DependencyProperty.Register(nameof(DropDownContent), typeof(object), typeof(DropDownButton));

        readonly Popup popup;

        public DropDownButton()
        {
            var content = new ContentControl();
            content.SetBinding(ContentProperty, new Binding(nameof(DropDownContent)) { Source = this });
            popup = new Popup { PlacementTarget = this, Placement = PlacementMode.Bottom, StaysOpen = false, Child = content };
            popup.SetBinding(Popup.IsOpenProperty, new Binding(nameof(IsChecked)) { Source = this, Mode = BindingMode.TwoWay });
        }

        public object DropDownContent
        {
            get => GetValue(DropDownContentProperty);
            set => SetValue(DropDownContentProperty, value);
        }

        /// <summary>
        /// A plain property over IsChecked in this stub, so XAML cannot bind or style it, unlike
        /// the toolkit, where IsOpen is a dependency property.
        /// </summary>
        public bool IsOpen
        {
            get => IsChecked == true;
            set => IsChecked = value;
        }
    }
}
