using Lantavex.Base;
using Csbehere.Modules.Vacations;
using Csbehere.SpecificControls;
using CSBeHereEFModel;
using MilaLio.Data;
using MilaLio.Modules;
using System;
using System.Linq;
using System.Windows;

namespace Csbehere.Data.Other
{
    /// <summary>
    /// One presence of a person as far as it lies in one day of a grid row.
    /// </summary>
    public abstract class PersonDayPresence
    {
        protected PersonDayPresence(Interval day)
        {
            Day = day;
        }

        public Interval Day { get; }

        public PersonPresence PersonPresence { get; set; }

        public Interval IntervalInDay => PersonPresence.Interval.Intersect(Day);

        /// <summary>
        /// The rounded time in the day less the pauses in it, whatever the activity's presence mode.
        /// </summary>
        public TimeSpan NetLength => (PersonPresence.RoundedInterval ?? PersonPresence.Interval).Intersect(Day).Length
            - (PersonPresence.Pauses?.Sum(p => p.Intersect(Day).Length) ?? TimeSpan.Zero);

        public TimeSpan NetIncludedLength => PersonPresence.RoundedInterval == null ? TimeSpan.Zero : PersonPresence.GetNetIncludedLengthInInterval(Day);

        /// <summary>
        /// The time that is only registered (sickness...), not counted as worked.
        /// </summary>
        public TimeSpan NetRegisteredLength => PersonPresence.RoundedInterval == null ? TimeSpan.Zero : PersonPresence.GetNetProcessedLengthInInterval(Day) - NetIncludedLength;

        public abstract void Edit();
    }

    public class PersonDayPassPresence : PersonDayPresence
    {
        public PersonDayPassPresence(Interval day) : base(day) { }

        public WeakAction PassPresenceAddedOrChanged { private get; set; }

        public bool IsRightOpen => PersonPresence.IsOpen;

        public override void Edit()
        {
            if (PersonPresence.Presence == null || !PersonPresence.Presence.basepresence.CanEditNote)
                return;
            var vm = new EditPresenceDialogVM(PersonPresence.Presence.basepresence);
            if (!vm.CanEdit)
            {
                MessageBox.Show("Nemáte oprávnění k úpravám prezence.");
                return;
            }
            if (new EditPresenceDialog { DataContext = vm }.ShowDialog() != true)
                return;
            try
            {
                vm.Save();
            }
            catch (PresenceAlreadyAuthorizedException)
            {
                MessageBox.Show("Požadovaná úprava by pozměnila už autorizovanou prezenci.", "Úprava zamítnuta");
                return;
            }
            PassPresenceAddedOrChanged?.Invoke();
        }
    }

    public class PersonDayBlockPresence : PersonDayPresence
    {
        public PersonDayBlockPresence(Interval day) : base(day) { }

        public WeakAction VacationAddedOrChanged { private get; set; }

        /// <summary>
        /// Only a vacation can be edited; a public holiday has none.
        /// </summary>
        public override void Edit()
        {
            if (PersonPresence.Vacation == null)
                return;
            var ctx = new CsbehereDbContext();
            var vacVm = new VacationVM(ctx.vacations.Find(PersonPresence.Vacation.vacationid), ctx);
            if (vacVm.ShowEditDialog() && vacVm.SaveChangesAndCheckOverlap())
                VacationAddedOrChanged?.Invoke();
        }
    }
}
