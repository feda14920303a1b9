/*
 * Table view model for persidset records. FillItems loads all of them sorted by name.
 * PersonNumberingV and PersonNumberingVM serve as the detail pair, and deletion first asks the
 * user to confirm.
 */
using Lantavex.UI.Desktop;
using CSBeHereEFModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Csbehere.Modules.PersonNumbering
{
    class PersonNumberingsVM : TableVMBaseNew<persidset, SimpleEntityFactory<persidset>, PersonNumberingV, PersonNumberingVM, CanDeleteResult>
    {
        public PersonNumberingsVM(DataGrid maingrid)
            : base(maingrid)
        {
        }

        protected override void FillItems()
        {
            using (var ctx = new CsbehereDbContext())
            {
                // The ObservableCollection copies the query results inside the using block, before
                // the context is disposed.
                Items = new System.Collections.ObjectModel.ObservableCollection<persidset>(from z in ctx.persidsets orderby z.name select z);
            }
        }

        protected override string GenericTitle => "Číslování osob";

        /// <summary>
        /// The prompt lists every selected name joined by commas. CanDeleteResult is built with
        /// true only when the user answers Yes.
        /// </summary>
        protected override CanDeleteResult DeleteWarning() 
            => new CanDeleteResult(MessageBox.Show($"Vážně odstranit číslování {string.Join(", ", SelectedItemsTyped.Select(i => i.name))}?",
                "Odstranění číslování", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes);
    }
}
