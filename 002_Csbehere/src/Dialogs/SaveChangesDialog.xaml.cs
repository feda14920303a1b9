/*
 * Shows the titles of the tabs that can be saved and of those that can't, and hands the user's
 * choice back from ShowDialogWResult as a MessageBoxResult.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Csbehere.Dialogs
{
    /// <summary>
    /// Asks whether the open tabs' changes are saved (Yes), dropped (No) or the closing is cancelled (Cancel).
    /// </summary>
    public partial class SaveChangesDialog : Window
    {
        /// <summary>
        /// Starts as Cancel, so closing the window any way other than Yes or No reports a cancelled
        /// closing.
        /// </summary>
        MessageBoxResult result = MessageBoxResult.Cancel;

        public SaveChangesDialog(IEnumerable<string> savableTitles, IEnumerable<string> notSavableTitles)
        {
            // The lists are filled before InitializeComponent so the XAML bindings find them when
            // the window loads.
            SavableTitles = savableTitles.ToList();
            NotSavableTitles = notSavableTitles.ToList();
            InitializeComponent();
        }

        public List<string> SavableTitles { get; }

        public List<string> NotSavableTitles { get; }

        public MessageBoxResult ShowDialogWResult()
        {
            ShowDialog();
            return result;
        }

        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            result = MessageBoxResult.Yes;
            DialogResult = true;
        }

        private void No_Click(object sender, RoutedEventArgs e)
        {
            result = MessageBoxResult.No;
            DialogResult = true;
        }
    }
}
