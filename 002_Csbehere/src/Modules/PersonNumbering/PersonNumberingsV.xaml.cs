/*
 * View for the person-numbering table, marked as the PersonNumberings module and as the shower for
 * persidset items. Its view model is built after InitializeComponent creates maingrid.
 */
using System.Windows.Controls;
using CSBeHereEFModel;
using Csbehere.Utils;

namespace Csbehere.Modules.PersonNumbering
{
    /// <summary>
    /// Konfigurace číslování osob
    /// </summary>
    [PersonNumberingsModuleInfo]
    [ItemShower(typeof(persidset))]
    public partial class PersonNumberingsV : UserControl
    {
        public PersonNumberingsV()
        {
            this.InitializeComponent();
            this.DataContext = new PersonNumberingsVM(this.maingrid);
        }
    }
}
