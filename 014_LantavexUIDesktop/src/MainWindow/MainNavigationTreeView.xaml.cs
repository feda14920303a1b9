/*
 * Hosts a navigation tree whose model arrives through a bindable dependency property, and passes
 * its expand-all and collapse-all menu clicks to that model.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lantavex.UI.Desktop.MainWindow
{
    /// <summary>
    /// Interaction logic for MainNavigationTreeView.xaml
    /// </summary>
    public partial class MainNavigationTreeView : UserControl
    {
        /// <summary>
        /// Stored in the dependency property system, so XAML bindings can supply it; with no
        /// registered default it stays null until set.
        /// </summary>
        public TreeViewModel ModulesTreeModel
        {
            get { return (TreeViewModel)GetValue(ModulesTreeModelProperty); }
            set { SetValue(ModulesTreeModelProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ModulesTreeModel.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ModulesTreeModelProperty =
            DependencyProperty.Register("ModulesTreeModel", typeof(TreeViewModel), typeof(MainNavigationTreeView));

        public MainNavigationTreeView()
        {
            InitializeComponent();
        }

        private void MIExpandAll_Click(object sender, RoutedEventArgs e)
        {
            // Requires ModulesTreeModel to be set first, since it is used directly.
            this.ModulesTreeModel.ExpandAll();
        }

        private void MICollapseAll_Click(object sender, RoutedEventArgs e)
        {
            this.ModulesTreeModel.CollapseAll();
        }
    }
}
