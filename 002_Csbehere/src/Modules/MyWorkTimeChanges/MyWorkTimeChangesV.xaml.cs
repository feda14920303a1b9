using System.Windows.Controls;

namespace Csbehere.Modules.MyWorkTimeChanges
{
    public partial class MyWorkTimeChangesV : UserControl
    {
        public MyWorkTimeChangesV()
        {
            InitializeComponent();
            DataContext = new MyWorkTimeChangesVM();
        }
    }
}
