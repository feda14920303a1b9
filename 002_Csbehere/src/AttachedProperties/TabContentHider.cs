/*
 * Keeps a TabControl from leaving a collapsed or disabled tab selected. Turning TabItemHiding on
 * for a TabItem subscribes it to its visibility, enabled and Loaded events, and turning it off
 * removes the same handlers. Each event runs UpdateSelection. If the item is selected but
 * collapsed or disabled, that method selects the first tab that is neither.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Csbehere.AttachedProperties
{
	public class TabContentHider
	{
		public static readonly DependencyProperty TabItemHidingProperty = DependencyProperty.RegisterAttached(
			"TabItemHiding",
			typeof(bool),
			typeof(TabContentHider),
			new PropertyMetadata(TabHidingChanged));

		private static void TabItem_VisibleOrEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			UpdateSelection(sender);
		}
		private static void TabItem_Loaded(object sender, RoutedEventArgs e)
		{
			UpdateSelection(sender);
		}
		private static void UpdateSelection(object sender)
		{
			var item = (TabItem)sender;
			// Requires the item's logical parent to be a TabControl whose Items are all TabItems,
			// as the casts need.
			var tabControl = (TabControl)item.Parent;
			if (item.IsSelected) {
				// Only Collapsed counts as hidden here; a tab with Visibility.Hidden stays
				// selectable.
				if (item.Visibility == Visibility.Collapsed || item.IsEnabled == false) {
					// When no tab qualifies, FirstOrDefault yields null and the selection is
					// cleared.
					tabControl.SelectedItem = tabControl.Items.Cast<TabItem>().FirstOrDefault(ti2 => ti2.Visibility != Visibility.Collapsed && ti2.IsEnabled);
				}
			}
		}

		private static void TabHidingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is TabItem item) {
				if ((bool)e.NewValue) {
					item.IsVisibleChanged += TabItem_VisibleOrEnabledChanged;
					item.IsEnabledChanged += TabItem_VisibleOrEnabledChanged;
					item.Loaded += TabItem_Loaded;
				}
				else {
					item.IsVisibleChanged -= TabItem_VisibleOrEnabledChanged;
					item.IsEnabledChanged -= TabItem_VisibleOrEnabledChanged;
					item.Loaded -= TabItem_Loaded;
				}
			}
		}
		public static bool GetTabItemHiding(DependencyObject obj) {
			return (bool)obj.GetValue(TabItemHidingProperty);
		}

		public static void SetTabItemHiding(DependencyObject obj, bool value) {
			obj.SetValue(TabItemHidingProperty, value);
		}

	}
}
