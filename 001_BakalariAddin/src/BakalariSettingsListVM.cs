/*
 * View-model for a table of settings records. The grid goes to the base class, FillItems loads the
 * settings sorted by name from a short-lived context, and DeleteWarning asks the user to confirm a
 * removal.
 */
using System.Data.Entity;
using System.Windows;
using System.Collections.ObjectModel;
using System.Linq;

using System.Windows.Controls;

using Csbehere.Modules;
using CSBeHereEFModel;


namespace BakalariAddin
{
    internal class BakalariSettingsListVM : TableVMBaseNew<BakalariSetting, 
        BakalariSettingsFactory, 
        BakalariIntegrationManagementV, 
        BakalariIntegrationManagementVM, 
        CanDeleteResult>
    {
        public BakalariSettingsListVM(DataGrid maingrid):base(maingrid)
        {
        }

        protected override void FillItems()
        {
            using (CsbehereDbContext helper = new CsbehereDbContext())
            {
                // These sets are loaded into the same context first, so related entities are
                // already tracked before the context is disposed.
                helper.persidsets.Load();
                helper.teams.Load();
                // The collection constructor runs the query here, while the context is still open.
                this.Items = new ObservableCollection<BakalariSetting>(helper.BakalariSettings.OrderBy(a => a.name));

            }
        }

        protected override string GenericTitle
        {
            get
            {
                return "Integrace systému Bakaláři";
            }
        }

        protected override CanDeleteResult DeleteWarning()
        {
            // Any answer other than Yes blocks the deletion.
            if (MessageBox.Show("Opravdu odstranit nastavení?", "Odstranit nastavení", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                return new CanDeleteResult(true);
            }
            else
            {
                return new CanDeleteResult(false);
            }
        }

    }
}
