/*
 * Setting IsFocused to true moves keyboard focus to the element, immediately if it is loaded and
 * otherwise on its Loaded event. It then resets the property to false, so a later true is seen as
 * a change again.
 */
using System.Windows;

namespace Csbehere.AttachedProperties {
	public static class FocusExtension {
		public static readonly DependencyProperty IsFocusedProperty = DependencyProperty.RegisterAttached(
			"IsFocused", typeof(bool), typeof(FocusExtension),
			new UIPropertyMetadata(false, OnIsFocusedPropertyChanged));

		public static bool GetIsFocused(DependencyObject obj) {
			return (bool)obj.GetValue(IsFocusedProperty);
		}

		public static void SetIsFocused(DependencyObject obj, bool value) {
			obj.SetValue(IsFocusedProperty, value);
		}

		private static void OnIsFocusedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			if ((bool)e.NewValue) {
				var uie = (FrameworkElement)d;
				if (uie.IsLoaded) {
					uie.Focus();
					// SetCurrentValue resets the value without replacing a binding on the
					// property.
					uie.SetCurrentValue(IsFocusedProperty, false);
				}
				else {
					uie.Loaded += Uie_Loaded;
				}
			}
		}
		private static void Uie_Loaded(object sender, RoutedEventArgs e) {
			var uie = (FrameworkElement)sender;
			// Unsubscribes first, so focus is applied on this one load only.
			uie.Loaded -= Uie_Loaded;
			uie.Focus();
			uie.SetCurrentValue(IsFocusedProperty, false);
		}
	}
}
