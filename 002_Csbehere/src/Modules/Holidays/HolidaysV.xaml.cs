/*
 * Code-behind for the holidays module view; its DataContext is a HolidaysVM that drives the view's
 * maingrid.
 */
using Lantavex.UI.Desktop;
using System.Windows.Controls;

namespace Csbehere.Modules.Holidays
{
    /// <summary>
    /// Interaction logic for HolidaysV.xaml
    /// </summary>
    [HolidaysModuleInfo()]
    public partial class HolidaysV : UserControl
    {
        public HolidaysV()
        {
            InitializeComponent();
            DataContext = new HolidaysVM(this.maingrid);
        }
    }
}
