/*
 * Lets XAML assign a whole InputBindingCollection to a UIElement. Each change of the attached
 * value clears the element's own InputBindings and copies in the entries of the new collection.
 */
using System.Windows;
using System.Windows.Input;

namespace Csbehere.AttachedProperties {
	public class InputBindings {
		public static readonly DependencyProperty InputBindingsProperty =
				DependencyProperty.RegisterAttached("InputBindings", typeof(InputBindingCollection), typeof(InputBindings),
					new FrameworkPropertyMetadata(new InputBindingCollection(), (sender, e) => {
						var uie = (UIElement)sender;
						// Clearing first means bindings added to the element any other way are
						// dropped on every assignment.
						uie.InputBindings.Clear();
						uie.InputBindings.AddRange((InputBindingCollection)e.NewValue);
					}));

		public static InputBindingCollection GetInputBindings(UIElement element) {
			return (InputBindingCollection)element.GetValue(InputBindingsProperty);
		}

		public static void SetInputBindings(UIElement element, InputBindingCollection inputBindings) {
			element.SetValue(InputBindingsProperty, inputBindings);
		}
	}
}
