/*
 * View for the key-category table, marked as the PersonKeyCats module and as the shower for
 * personkeycat items. Its view model is built around the view's own grid.
 */
using Csbehere.Utils;
using CSBeHereEFModel;
using System.Windows.Controls;
using Z.EntityFramework.Plus;

namespace Csbehere.Modules.PersonKeyCats
{
    /// <summary>
    /// Konfigurace kategorií přístupových klíčů.
    /// </summary>
    [PersonKeyCatsModuleInfo]
    [ItemShower(typeof(personkeycat))]
    public partial class PersonKeyCatsV : UserControl
    {
        public PersonKeyCatsV()
        {
            this.InitializeComponent();
            // maingrid exists only after InitializeComponent has run, so the view model is created
            // after that call.
            this.DataContext = new PersonKeyCatsVM(this.maingrid);
        }
    }
}
