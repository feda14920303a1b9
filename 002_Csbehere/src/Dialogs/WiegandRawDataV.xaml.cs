/*
 * A window with no code of its own beyond loading its XAML.
 */
using System.Windows;

namespace Csbehere.Dialogs
{
    public partial class WiegandRawDataV : Window
    {
        public WiegandRawDataV()
        {
            InitializeComponent();
        }
    }
}
