/*
 * Modal window for editing one personduty record. The static Edit helper builds a PersonDutyEditVM
 * from the schedule, template and activity lists, assigns the record, and shows the window as a
 * dialog.
 */
#region

using Lantavex.UI.Generic;
using CSBeHereEFModel;
using System.Collections.Generic;
using System.Windows;

#endregion

namespace Csbehere.Modules.PersonDutyEdit;

public partial class PersonDutyEditV : Window
{
    public PersonDutyEditV()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Edits are written straight into pd while the dialog is open, so the caller decides from the
    /// returned dialog result what to do with them.
    /// </summary>
    public static bool? Edit(personduty pd, IEnumerable<weekschedule> weekschedules,
        IEnumerable<advancedschedule> advancedschedules, IEnumerable<persondutytemplate> persondutytemplates, IEnumerable<activity> activitiesforxforms, IEnumerable<activity> fundedactivities)
    {
        // pd is set in the initializer, after the constructor has stored fundedactivities, because
        // the pd setter builds its fund rows from that list.
        var vm = new PersonDutyEditVM(weekschedules, advancedschedules, persondutytemplates, activitiesforxforms, fundedactivities) { pd = pd };
        var child = new PersonDutyEditV { DataContext = vm };
        return child.ShowDialog();
    }
}
