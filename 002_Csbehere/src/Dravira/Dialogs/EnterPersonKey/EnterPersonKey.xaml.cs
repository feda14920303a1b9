using System.Windows;

namespace Dravira.Dialogs.EnterPersonKey
{
    /// <summary>
    /// Interaction logic for EnterPersonKey.xaml
    /// </summary>
    public partial class EnterPersonKey : Window
    {
        public EnterPersonKey()
        {
            // Loads the XAML markup; named elements exist only after this call.
            InitializeComponent();
        }
    }
}
