/*
 * Gives every FrameworkElement child of a Panel the same margin. Setting the attached Margin hooks
 * the panel's Loaded event, and on load each child's Margin is overwritten with the panel's value.
 */
using System.Windows;
using System.Windows.Controls;

namespace Csbehere.AttachedProperties {
	public class MarginSetter {
		public static readonly DependencyProperty MarginProperty = DependencyProperty.RegisterAttached("Margin", typeof(Thickness), typeof(MarginSetter), new UIPropertyMetadata(new Thickness(), MarginChangedCallback));

		public static Thickness GetMargin(DependencyObject obj) {
			return (Thickness)obj.GetValue(MarginProperty);
		}

		public static void SetMargin(DependencyObject obj, Thickness value) {
			obj.SetValue(MarginProperty, value);
		}

		/// <summary>
		/// The sender must be a Panel. The margin is applied on Loaded, so only the children
		/// present when the event fires are changed.
		/// </summary>
		public static void MarginChangedCallback(object sender, DependencyPropertyChangedEventArgs e) {
			((Panel)sender).Loaded += panel_Loaded;
		}

		private static void panel_Loaded(object sender, RoutedEventArgs e) {
			var panel = (Panel)sender;
			foreach (var child in panel.Children) {
				if (child is FrameworkElement element) {
					element.Margin = GetMargin(panel);
				}
			}
		}
	}
}
