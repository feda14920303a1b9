/*
 * Builds the control's XAML-defined visuals, then binds them to its own newly created LorreroVM
 * view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvvaTra {
    [LorreroModuleInfo]
    public partial class LorreroV : UserControl {
        public LorreroV() {
            InitializeComponent();
            base.DataContext = new LorreroVM();
        }
    }
}
