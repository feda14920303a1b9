/*
 * Dialog window whose OK button closes it with a true result only when its view model validates.
 */
using System.Windows;

namespace Csbehere.Dialogs.EnterPersonKey
{
    /// <summary>
    /// Interaction logic for EnterPersonKey.xaml
    /// </summary>
    public partial class EnterPersonKey : Window
    {
        public EnterPersonKey()
        {
            InitializeComponent();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // The cast throws unless DataContext is an EnterPersonKeyVM, and a failed validation
            // leaves the dialog open.
            if (((EnterPersonKeyVM)DataContext).Validate())
                DialogResult = true;
        }
    }
}
