using System.Windows.Controls;
using System.Windows.Interactivity;

namespace Lantavex.UI.Generic
{
    /// <summary>
    /// Selects the whole text of a text box when it gets the keyboard focus; a click into it then does not put the
    /// caret in place of the selection.
    /// </summary>
    public class AutoSelectFocusedTextBoxBehavior : Behavior<TextBox>
    {
        protected override void OnAttached()
        {
            AssociatedObject.GotKeyboardFocus += (s, e) => AssociatedObject.SelectAll();
            AssociatedObject.PreviewMouseLeftButtonDown += (s, e) =>
            {
                if (!AssociatedObject.IsKeyboardFocusWithin)
                {
                    AssociatedObject.Focus();
                    e.Handled = true;
                }
            };
        }
    }
}
