/*
 * Binding converter that returns the ContextButtons of a value implementing IHasContextButtons.
 * Any other value, including null, gives null, and converting back throws.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace Lantavex.UI.Desktop.MainWindow
{
	public class ContextButtonsConverter : System.Windows.Data.IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is IHasContextButtons iHas) return iHas.ContextButtons;
			return null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
