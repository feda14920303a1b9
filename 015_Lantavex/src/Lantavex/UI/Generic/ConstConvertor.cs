using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Lantavex.UI.Generic
{
    /// <summary>
    /// A converter, written in place in XAML, that gives ConstValue whatever the bound value is.
    /// </summary>
    public class ConstConvertor : MarkupExtension, IValueConverter
    {
        public object ConstValue { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider) => this;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => ConstValue;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }
}
