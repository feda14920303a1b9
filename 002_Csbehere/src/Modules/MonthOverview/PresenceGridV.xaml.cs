using System.Windows.Controls;

namespace Csbehere.Modules.MonthOverview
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
