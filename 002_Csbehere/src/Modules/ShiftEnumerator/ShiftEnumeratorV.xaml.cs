/*
 * Defines the shift enumerator module's view. The attribute class passes a module key, tree
 * position, label and access level to ModuleInfoAttribute, and the view builds its own
 * ShiftEnumeratorVM as its data context.
 */
using System.Windows.Controls;
using Lantavex.UI.Desktop;
using Csbehere.Properties;
using CSBeHereEFModel;

namespace Csbehere.Modules.ShiftEnumerator
{
    /// <summary>
    ///   <para>Interaction logic for ShiftEnumeratorV.xaml</para>
    /// </summary>
    internal class ShiftEnumeratorModuleInfo
        : ModuleInfoAttribute
    {

        public ShiftEnumeratorModuleInfo()
            : base(
                  "ShiftEnumerator",
                  TreePositions.Vyhodnoceni.Prehledy,
                  Labels.VycetSmen,
                  AccessLevelNames.Simple)
        { }
    }

    [ShiftEnumeratorModuleInfo]
    public partial class ShiftEnumeratorV
        : UserControl
    {

        public ShiftEnumeratorV()
        {
            InitializeComponent();
            // Each view instance gets a new view model, so two open copies share no view model
            // state.
            DataContext = new ShiftEnumeratorVM();
        }
    }

}
