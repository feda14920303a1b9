using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Lantavex.UI.Generic
{
    /// <summary>
    /// Makes a button react to a touch at once: while press-and-hold (right-click emulation) is on, WPF passes a touch on
    /// as a mouse press only when the finger lifts or moves, so a held repeat button would not repeat.
    /// </summary>
    public class FastClickBehavior : Behavior<ButtonBase>
    {
        protected override void OnAttached() => Stylus.SetIsPressAndHoldEnabled(AssociatedObject, false);
    }
}
