/*
 * Table view model for week schedule categories that uses WeekSchedCatV and WeekSchedCatVM as its
 * item view and item view model. FillItems replaces Items with every category sorted by name.
 * DeleteWarning asks the user to confirm removing the selected rows.
 */
using System;
using System.Linq;
using CSBeHereEFModel;
using Lantavex.Base;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using Csbehere.Modules.WeekSchedCats;

namespace Csbehere.Modules.WeekSchedCats
{
    class WeekSchedCatsVM : TableVMBaseNew<weekschedcategory, SimpleEntityFactory<weekschedcategory>, WeekSchedCatV, WeekSchedCatVM, CanDeleteResult>
    {
        public WeekSchedCatsVM(DataGrid maingrid) : base(maingrid)
        {
        }

        protected override void FillItems()
        {
            using (CsbehereDbContext context = new CsbehereDbContext())
            {
                // ToList runs the query before the context is disposed at the end of the using
                // block.
                Items = new ObservableCollection<weekschedcategory>(context.weekschedcategories.OrderBy(z=>z.name).ToList());
            }
        }

        protected override string GenericTitle
        {
            get
            {
                return "Kategorie rozvrhů";
            }
        }
        
        protected override CanDeleteResult DeleteWarning()
        {
            // All selected names go into one comma-joined prompt, and the CanDeleteResult gets
            // true only when the user clicks Yes.
            return new CanDeleteResult(MessageBox.Show(string.Format("Vážně odstranit kategorii {0}?", String.Join(", ", SelectedItemsTyped.Select(i => i.name))), "Odstranění kategorií", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes);
           
        }
    }
}
