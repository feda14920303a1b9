using System.Windows.Controls;

namespace Csbehere.Modules.WeekSchedCats
{
    [WeekSchedCatsModuleInfo]
    public partial class WeekSchedCatsV : UserControl
    {
        public WeekSchedCatsV()
        {
            InitializeComponent();
            DataContext = new WeekSchedCatsVM(maingrid);
        }
    }
}
