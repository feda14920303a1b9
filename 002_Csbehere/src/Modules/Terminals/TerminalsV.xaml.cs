using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CSBeHereEFModel;
using Lantavex.UI.Desktop;

namespace Csbehere.Modules.Terminals
{
    class TerminalsModuleInfo : ModuleInfoAttribute
    {
        public TerminalsModuleInfo() : base("Terminals", TreePositions.BazovaData.Prostredi, "Terminály", AccessLevelNames.FullAndReadOnly) { }
    }

    [TerminalsModuleInfo]
    public partial class TerminalsV : UserControl
    {
        public TerminalsV()
        {
            InitializeComponent();
            DataContext = new TerminalsVM(maingrid);
        }
    }

    class TerminalsVM : TableVMBase<terminal, TerminalV, TerminalVM>
    {
        public TerminalsVM(DataGrid maingrid) : base(maingrid) { }

        protected override string GenericTitle => "Terminály";

        protected override void FillItems()
        {
            using var ctx = new CsbehereDbContext();
            Items = new ObservableCollection<terminal>(ctx.terminals.Include(t => t.terminal_buttons).OrderBy(t => t.name));
        }

        protected override bool DeleteWarning()
            => MessageBox.Show($"Opravdu odstranit terminály {string.Join(", ", SelectedItemsTyped.Select(t => t.name))}?", "Odstranění terminálů",
                MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes;
    }
}
