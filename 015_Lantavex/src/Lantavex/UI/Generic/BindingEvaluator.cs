using System.Windows;
using System.Windows.Data;

namespace Lantavex.UI.Generic
{
    /// <summary>
    /// Evaluates a binding outside the visual tree: the binding targets this object's Target property.
    /// </summary>
    public class BindingEvaluator : DependencyObject
    {
        public static readonly DependencyProperty TargetProperty =
            DependencyProperty.Register(nameof(Target), typeof(object), typeof(BindingEvaluator));

        public object Target => GetValue(TargetProperty);

        public BindingEvaluator(BindingBase binding)
        {
            BindingOperations.SetBinding(this, TargetProperty, binding);
        }

        /// <summary>
        /// A copy of a column's binding that reads from the given source (a data source provider is read through its Data)
        /// instead of the row; a column without a binding falls back to its sort member path. Null when neither gives a
        /// path binding.
        /// </summary>
        public static BindingBase ConvertBinding(BindingBase b, object source, string sortMemberPath)
        {
            if (b is Binding binding && binding.Path != null)
                return new Binding
                {
                    Path = binding.Path,
                    Source = source,
                    Mode = BindingMode.OneWay,
                    Converter = binding.Converter,
                    ConverterParameter = binding.ConverterParameter,
                    ConverterCulture = binding.ConverterCulture,
                    StringFormat = binding.StringFormat,
                    TargetNullValue = binding.TargetNullValue,
                    FallbackValue = binding.FallbackValue,
                };
            if (b == null && !string.IsNullOrEmpty(sortMemberPath))
                return new Binding(sortMemberPath) { Source = source, Mode = BindingMode.OneWay };
            return null;
        }
    }
}
