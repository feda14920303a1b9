/*
 * Converts a binding value to a WPF Visibility: true gives Visible, and false, null or any
 * non-bool value gives Collapsed. A bool parameter of true inverts the test first.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace Installer.Converters
{
    class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool? b = value as bool?;

            // A null b stays null when inverted, so a non-bool value never becomes visible.
            if ((parameter as bool?).GetValueOrDefault() == true)
                b = b == null ? b : !b;

            if (b == true)
                return Visibility.Visible;
            else
                return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
