/*
 * Detail form for one persidset, used as the item view type by PersonNumberingsVM. Its constructor
 * only loads the XAML.
 */
using Lantavex.UI.Desktop;
using CSBeHereEFModel;
using System.Windows;
using System.Windows.Controls;

namespace Csbehere.Modules.PersonNumbering
{
    /// <summary>
    /// Konfigurační tabulka pro číslování osob.
    /// </summary>
    public partial class PersonNumberingV : UserControlBase
    {
        public PersonNumberingV()
        {
            this.InitializeComponent();
        }
    }
}
