using System.Windows.Controls;

namespace Csbehere.SpecificControls
{
    /// <summary>
    /// The view of a PresenceGridVM (its DataContext).
    /// </summary>
    public partial class PresenceGridV : UserControl
    {
        public PresenceGridV()
        {
            InitializeComponent();
        }
    }
}
