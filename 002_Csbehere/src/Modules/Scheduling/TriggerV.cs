/*
 * Code-behind for the trigger editor view. It only loads the XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using Lantavex.UI.Desktop;
using Csbehere.Modules.Scheduling.Quartz;

namespace Csbehere.Modules.Scheduling
{
    /// <summary>
    /// Interakční logika pro TriggerV.xaml
    /// </summary>
    public partial class TriggerV : UserControl
    {
        public TriggerV()
        {
            InitializeComponent();
        }
    }
}
