using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CSBeHereEFModel;
using Lantavex.UI.Desktop;
using MilaLio.Const;

namespace Csbehere.Modules.Persons
{
    class PersonsModuleInfo : ModuleInfoAttribute
    {
        public PersonsModuleInfo() : base(ModuleNames.PERSONS, TreePositions.BazovaData.Lide, "Osoby", AccessLevelNames.FullAndReadOnly) { }
    }

    [PersonsModuleInfo]
    [Utils.ItemShower(typeof(person))]
    public partial class PersonsV : UserControl
    {
        public PersonsV()
        {
            InitializeComponent();
            DataContext = new PersonsVM(maingridandstats.InnerGrid);
        }
    }

    /// <summary>
    /// The people whom the logged person sees.
    /// </summary>
    public class PersonsVM : TableVMBase<person, PersonV, PersonVM>
    {
        public PersonsVM(DataGrid maingrid) : base(maingrid) { }

        protected override string GenericTitle => "Osoby";

        protected override void FillItems()
        {
            using var ctx = new CsbehereDbContext();
            Items = new ObservableCollection<person>(ctx.GetVisiblePersons(App.LoggedPersonId)
                .Include(p => p.team).Include(p => p.persongroup)
                .OrderBy(p => p.lastname).ThenBy(p => p.firstname));
        }

        protected override bool DeleteWarning()
            => MessageBox.Show($"Opravdu odstranit osoby {string.Join(", ", SelectedItemsTyped.Select(p => p.firstnamelastname))}?", "Odstranění osob",
                MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes;
    }
}
