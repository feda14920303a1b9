using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using CSBeHereEFModel;
using Lantavex.UI.Desktop;

namespace Csbehere.Modules.PresentPeople
{
    class PresentPeopleModuleInfo : ModuleInfoAttribute
    {
        public PresentPeopleModuleInfo() : base("PresentPeople", TreePositions.Vyhodnoceni.Prehledy, "Přítomné osoby", AccessLevelNames.Simple) { }
    }

    [PresentPeopleModuleInfo]
    public partial class PresentPeopleV : UserModule
    {
        public PresentPeopleV()
        {
            InitializeComponent();
            var vm = new PresentPeopleVM(maingrid);
            maingrid.Items.Filter = vm.FilterPeople;
            DataContext = vm;
        }
    }

    /// <summary>
    /// The present people for printing, by their person group.
    /// </summary>
    public class PresentPeopleRV : DockPanel
    {
        readonly DataGrid grid = new DataGrid { AutoGenerateColumns = false, IsReadOnly = true };

        public PresentPeopleRV()
        {
            grid.Columns.Add(new DataGridTextColumn { Header = "Příjmení", Binding = new Binding("lastname") });
            grid.Columns.Add(new DataGridTextColumn { Header = "Jméno", Binding = new Binding("firstname") });
            grid.Columns.Add(new DataGridTextColumn { Header = "Oblast", Binding = new Binding("area.name") });
            var print = new Button { Content = "Tisk", HorizontalAlignment = HorizontalAlignment.Left };
            print.Click += (_, __) =>
            {
                var dialog = new PrintDialog();
                if (dialog.ShowDialog() == true)
                    dialog.PrintVisual(grid, "Přítomné osoby");
            };
            SetDock(print, Dock.Top);
            Children.Add(print);
            Children.Add(grid);
        }

        public void SetPeople(IEnumerable<personstate> people)
        {
            var view = new ListCollectionView(people.OrderBy(ps => ps.person?.persongroup?.name).ThenBy(ps => ps.lastname).ToList());
            view.GroupDescriptions.Add(new PropertyGroupDescription("person.persongroup.name"));
            grid.ItemsSource = view;
        }
    }
}
