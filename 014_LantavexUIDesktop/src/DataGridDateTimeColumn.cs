/*
 * A data grid column that shows its bound value in a TextBlock and edits it in a DatePicker bound
 * to the same Binding, where pressing Enter commits the edit. When no date is selected, the
 * calendar opens on today.
 */
using System.Windows.Controls;

namespace Lantavex.UI.Desktop
{
    public class DataGridDateTimeColumn : DataGridBoundColumn
    {
        protected override System.Windows.FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            System.Windows.Controls.TextBlock textBlock = new System.Windows.Controls.TextBlock();
            textBlock.SetBinding(System.Windows.Controls.TextBlock.TextProperty, Binding);
            return textBlock;
        }

        protected override System.Windows.FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            System.Windows.Controls.DatePicker datePicker = new System.Windows.Controls.DatePicker();
            // The tunneling preview event reaches this handler before the DatePicker's inner
            // controls get the key.
            datePicker.PreviewKeyDown += Control_PreviewKeyDown;
            datePicker.SetBinding(System.Windows.Controls.DatePicker.SelectedDateProperty, Binding);
            // DisplayDate follows the selected date one way, so the calendar opens on the bound date's month.
            datePicker.SetBinding(System.Windows.Controls.DatePicker.DisplayDateProperty, new System.Windows.Data.Binding("SelectedDate") { Source = datePicker, Mode = System.Windows.Data.BindingMode.OneWay, TargetNullValue = System.DateTime.Today });
            return datePicker;
        }

        private void Control_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                // Commits through the owning grid, ending the edit so the picked date is written
                // back through the binding.
                DataGridOwner.CommitEdit();
            }
        }
    }
}
