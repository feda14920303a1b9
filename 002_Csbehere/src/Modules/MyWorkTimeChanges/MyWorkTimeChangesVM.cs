using CSBeHereEFModel;
using Lantavex.Base;
using Lantavex.UI.Generic;
using MilaLio.Modules;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Windows;

namespace Csbehere.Modules.MyWorkTimeChanges
{
    /// <summary>
    /// The logged person's own presence changes, newest first; the newest can be cancelled.
    /// </summary>
    class MyWorkTimeChangesVM : VMBase
    {
        public MyWorkTimeChangesVM()
        {
            CancelLastCommand = new RelayCommand(CancelLast, () => App.LoggedPersonId.HasValue);
            Refresh();
        }

        public string TabTitle => "Změny prezence";

        public List<worktimechange> Changes { get; private set; }

        public RelayCommand CancelLastCommand { get; }

        private void Refresh()
        {
            using (var ctx = new CsbehereDbContext())
                Changes = ctx.worktimechanges.Include(w => w.activity).Include(w => w.area).Include(w => w.person1)
                    .Where(w => w.personid == App.LoggedPersonId).OrderByDescending(w => w.madeat).ToList();
            RaisePropertyChanged(nameof(Changes));
        }

        private void CancelLast()
        {
            using (var ctx = new CsbehereDbContext())
            {
                var last = ctx.worktimechanges.Include(w => w.person1).Where(w => w.personid == App.LoggedPersonId).OrderByDescending(w => w.madeat).FirstOrDefault();
                if (last == null)
                {
                    MessageBox.Show("Nebyla nalezena žádná změna pracovní doby.");
                    return;
                }
                if (MessageBox.Show($"Opravdu NEVRATNĚ smazat změnu prezence provedenou {last.madeat} uživatelem {last.person1?.firstnamelastname}?", "Potvrzení", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                    return;
                if (!MyWorkTimeChangesUtils.CancelLast(ctx, last, App.LoggedPersonId.Value, out var text, out var caption))
                    MessageBox.Show(text, caption);
            }
            Refresh();
        }
    }
}
