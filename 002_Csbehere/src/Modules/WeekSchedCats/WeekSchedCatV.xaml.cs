/*
 * Code-behind for the WeekSchedCat item view, which WeekSchedCatsVM pairs with WeekSchedCatVM. The
 * constructor only loads the XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using CSBeHereEFModel;
using Lantavex.UI.Desktop;
using Lantavex.Base;
using CSGenericUI;
using Csbehere;
namespace Csbehere.Modules.WeekSchedCats
{
    /// <summary>
    /// Interaction logic for WeekSchedCatV.xaml
    /// </summary>
    public partial class WeekSchedCatV : UserControlBase
    {
        public WeekSchedCatV()
        {
            InitializeComponent();
        }
    }
}
