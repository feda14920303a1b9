using System;
using System.Collections.Generic;
using System.Linq;
using CSBeHereEFModel;
using Lantavex.Base;
using Lantavex.UI.Generic;

namespace Csbehere.Modules.Vacations
{
    /// <summary>
    /// A person's vacations (block presence) in the caller's context: added, edited and removed through the vacation
    /// dialog, saved with that context.
    /// </summary>
    public class VacationEditVM : VMBase
    {
        readonly person person;
        readonly CsbehereDbContext ctx;

        public VacationEditVM(person person, CsbehereDbContext ctx, bool readOnly)
        {
            this.person = person;
            this.ctx = ctx;
            ReadOnly = readOnly;
            AddCommand = new RelayCommand(() =>
            {
                if (new VacationVM(ctx, person, DateTime.Today, DateTime.Today).ShowAddDialog(out _))
                    Changed();
            }, () => !ReadOnly);
            EditCommand = new RelayCommand<vacation>(v =>
            {
                if (new VacationVM(v, ctx).ShowEditDialog())
                    Changed();
            }, v => v != null && !ReadOnly);
            DeleteCommand = new RelayCommand<vacation>(v =>
            {
                ctx.vacations.Remove(v);
                Changed();
            }, v => v != null && !ReadOnly);
        }

        public bool ReadOnly { get; }

        public IEnumerable<vacation> Vacations => person.personduties.SelectMany(pd => pd.vacations)
            .Where(v => ctx.Entry(v).State != System.Data.Entity.EntityState.Deleted)
            .OrderByDescending(v => v.datefrom).ToList();

        public bool ItemChangedFlag { get; set; }

        public RelayCommand AddCommand { get; }
        public RelayCommand<vacation> EditCommand { get; }
        public RelayCommand<vacation> DeleteCommand { get; }

        private void Changed()
        {
            ItemChangedFlag = true;
            RaisePropertyChanged(nameof(Vacations));
        }
    }
}
