/*
 * Table view model for key categories, built on TableVMBaseNew with PersonKeyCatV and
 * PersonKeyCatVM as the detail pair. FillItems reads the default category id from the single
 * globals row and loads the categories sorted by name. Deletion is blocked while that default is
 * selected. SetAsDefault writes a new default to the globals row and then calls RefreshData, so
 * the displayed default id is read back from the database.
 */
using Lantavex.UI.Desktop;
using CommunityToolkit.Mvvm.Input;
using CSBeHereEFModel;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Csbehere.Modules.PersonKeyCats
{
    class PersonKeyCatsVM : TableVMBaseNew<personkeycat, SimpleEntityFactory<personkeycat>, PersonKeyCatV, PersonKeyCatVM, CanDeleteResult>
    {
        public PersonKeyCatsVM(DataGrid maingrid) : base(maingrid)
        {
        }

        int defaultPersonKeyCatId;
        public int DefaultPersonKeyCatId
        {
            get => defaultPersonKeyCatId;
            set => SetProperty(ref defaultPersonKeyCatId, value);
        }

        protected override void FillItems()
        {
            using(var ctx = new CsbehereDbContext())
            {
                // Single throws unless the globals table has exactly one row.
                DefaultPersonKeyCatId = ctx.csbehereglobals.Single().defaultpersonkeycatid;
                Items = new ObservableCollection<personkeycat>(from z in ctx.personkeycats orderby z.name select z);
            }
        }

        protected override string GenericTitle => "Kategorie klíčů";

        /// <summary>
        /// With default id 3, selecting ids 2 and 3 blocks deletion, while selecting only 2 leaves
        /// the decision to the base check.
        /// </summary>
        internal override bool CanDelete => 
            base.CanDelete 
            && SelectedItemsTyped.All(pkc => pkc.personkeycatid != DefaultPersonKeyCatId);

        protected override CanDeleteResult DeleteWarning()
            => new CanDeleteResult(MessageBox.Show($"Vážně odstranit kategorii {string.Join(", ", SelectedItemsTyped.Select(i => i.name))}?",
                "Odstranění kategorií", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes);

        void SetAsDefault(personkeycat pkc)
        {
            using (var ctx = new CsbehereDbContext())
            {
                ctx.csbehereglobals.Single().defaultpersonkeycatid = pkc.personkeycatid;
                ctx.SaveChanges();
            }
            RefreshData();
        }

        public RelayCommand<personkeycat> SetAsDefaultCommand => new RelayCommand<personkeycat>(SetAsDefault);
    }
}
