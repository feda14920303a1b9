/*
 * View for the access-key overview, registered as the PersonKeys module. It gives its PersonKeysVM
 * the sum grid's columns and installs the view model's person filter on the main grid.
 */
using Csbehere.Utils;
using Lantavex.UI.Desktop;

namespace Csbehere.Modules.PersonKeys
{
    /// <summary>
    /// Přehled přístupových klíčů.
    /// </summary>
    [PersonKeysModuleInfo]
    public partial class PersonKeysV : UserModule
    {
        public PersonKeysV()
        {
            this.InitializeComponent();
            var vm = new PersonKeysVM { SumColumns = sumgrid.Columns };
            maingrid.Items.Filter = vm.FilterPeople;
            this.DataContext = vm;
        }
    }
}
