/*
 * Detail form for one key category, used as the item view type by PersonKeyCatsVM. Its constructor
 * only loads the XAML.
 */
using Lantavex.UI.Desktop;
using CSBeHereEFModel;
using System.Windows;
using System.Windows.Controls;

namespace Csbehere.Modules.PersonKeyCats
{
    /// <summary>
    /// Konfigurační tabulka pro kategorii klíčů
    /// </summary>
    public partial class PersonKeyCatV : UserControlBase
    {
        public PersonKeyCatV()
        {
            InitializeComponent();
        }
    }
}
