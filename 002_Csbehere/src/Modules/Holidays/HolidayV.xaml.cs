using Lantavex.UI.Desktop;

namespace Csbehere.Modules.Holidays
{
    /// <summary>
    /// Interaction logic for HolidayV.xaml
    /// </summary>
    public partial class HolidayV : UserControlBase
    {
        public HolidayV()
        {
            InitializeComponent();
        }
    }
}
